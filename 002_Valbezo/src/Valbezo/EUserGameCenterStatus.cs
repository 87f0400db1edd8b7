/*
 * What a game center back end is doing: idle, reading or writing.
 */
namespace Valbezo
{
    public enum EUserGameCenterStatus
    {
        Idle,
        Reading,
        Writing
    }
}
