/*
 * Rewarded ad kinds: offer video is 1, wall is 2, and ANY is 3, which equals 1 | 2.
 */
namespace Valbezo
{
    public enum ERewardedAdsType
    {
        E_REWARDED_ADS_TYPE_OFFER_VIDEO = 1,
        E_REWARDED_ADS_TYPE_WALL = 2,
        E_REWARDED_ADS_TYPE_ANY = 3
    }
}
