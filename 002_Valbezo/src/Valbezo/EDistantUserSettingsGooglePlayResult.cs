/*
 * Result of a distant settings call: success, or which failure occurred.
 */
namespace Valbezo
{
    enum EDistantUserSettingsGooglePlayResult
    {
        Success,
        NoDriver,
        NotConnected,
        FeatureUnavailable,
        UnknownError
    }
}
