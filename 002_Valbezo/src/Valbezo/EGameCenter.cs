/*
 * Game center back ends a build may select, plus None and a debug one.
 */
namespace Valbezo
{
    public enum EGameCenter
    {
        None,
        AppleGameCenter,
        GoogleGameServices,
        AmazonGameCircle,
        XboxWindowsPhone,
        XboxWindowsStore,
        XboxConsole,
        DebugGameCenter,
        Scoreloop
    }
}
