/*
 * Result codes for game center calls. Every error lies between -100 and -90, None is 0, and
 * Success and WarningUsingCachedData are positive, so any value below zero is an error.
 */
namespace Valbezo
{
    public enum EUserGameCenterResult
    {
        ErrorNoNetworkConnection = -100,
        ErrorBusy = -99,
        ErrorTitleUpdateRequired = -98,
        ErrorNoResult = -97,
        ErrorAborted = -96,
        ErrorBlacklisted = -95,
        ErrorServerMaintenance = -94,
        ErrorNotSignedIn = -93,
        ErrorFeatureNotSupported = -92,
        ErrorInvalidArgs = -91,
        ErrorUnknown = -90,
        None = 0,
        Success = 1,
        WarningUsingCachedData = 2
    }
}
