/*
 * Direction for reading more ranking rows: up or down.
 */
namespace Valbezo
{
    public enum ERankingReaderDirection
    {
        Up,
        Down
    }
}
