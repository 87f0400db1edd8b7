/*
 * Banner ad contract: initialize, show by location, hide, and report the banner height in pixels
 * or as a ratio.
 */
namespace Valbezo
{
    internal interface IAdsBannerProvider
    {
        void Initialize();
        void ShowBanner(string sLocation);
        void HideBanner();
        int GetBannerAdsHeightInPixels();
        float GetBannerAdsHeightInRatio();
    }
}
