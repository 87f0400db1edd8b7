/*
 * Time span of a ranking read: day, week, month or all.
 */
namespace Valbezo
{
    public enum ERankingReaderSpanFilter
    {
        Day,
        Week,
        Month,
        All
    }
}
