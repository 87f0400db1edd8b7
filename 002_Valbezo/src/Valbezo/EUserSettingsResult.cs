/*
 * Result of saving, loading or clearing user settings, including a conflict.
 */
namespace Valbezo
{
    public enum EUserSettingsResult
    {
        Success,
        FileNotExist,
        UnknowError,
        CantWriteFile,
        NotConnected,
        FeatureUnavailable,
        Conflicting
    }
}
