/*
 * Optional ranking reader features; the only member is GetMoreRows.
 */
namespace Valbezo
{
    public enum ERankingReaderFeatures
    {
        GetMoreRows
    }
}
