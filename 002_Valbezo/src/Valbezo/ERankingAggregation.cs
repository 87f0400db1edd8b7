/*
 * How a submitted score combines with the stored one: Min, Max, Replace or Add.
 */
namespace Valbezo
{
    public enum ERankingAggregation
    {
        Min,
        Max,
        Replace,
        Add
    }
}
