/*
 * Adapts IAdsBannerProvider to a native WinRT ad object that is created in Initialize; show and
 * hide requests pass straight to it.
 */
namespace Valbezo
{
    public class MicrosoftAdsWindowsStore : IAdsBannerProvider
    {
        private ValbezoWinRT.MicrosoftAds _driver;

        public MicrosoftAdsWindowsStore()
        {
        }

        public void Initialize()
        {
            _driver = new ValbezoWinRT.MicrosoftAds();
        }

        /// <summary>
        /// Initialize must run first, since _driver stays null until then for both this and
        /// HideBanner.
        /// </summary>
        public void ShowBanner(string location)
        {
            _driver.ShowBanner(location);
        }

        public void HideBanner()
        {
            _driver.HideBanner();
        }

        public int GetBannerAdsHeightInPixels()
        {
            return 0;
        }

        public float GetBannerAdsHeightInRatio()
        {
            return 0;
        }
    }
}
