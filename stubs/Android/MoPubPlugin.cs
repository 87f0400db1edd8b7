/*
 * Stand-in for the phone's Java plug-in com.valbezo.mopub.MoPubPlugin (MoPub interstitials and
 * banner): it sends no reply (the game's driver answers its own calls); it records whether an
 * interstitial is cached and whether the banner is shown, a banner of 50 pixels.
 */
using UnityEngine;

namespace StubsAndroid
{
	[JavaClass("com.valbezo.mopub.MoPubPlugin")]
	public class MoPubPlugin
	{
		const int BannerHeight = 50;
		static readonly MoPubPlugin s_instance = new MoPubPlugin();

		public static MoPubPlugin instance()
		{
			return s_instance;
		}

		public bool InterstitialCached { get; private set; }
		public bool BannerShown { get; private set; }
		public string BannerLocation { get; private set; }

		public void initialize()
		{
			PluginLog.Call("MoPub", "initialize");
		}

		public void cacheInterstitial(string location)
		{
			PluginLog.Call("MoPub", "cacheInterstitial", location);
			InterstitialCached = true;
		}

		public void showInterstitial(string location)
		{
			PluginLog.Call("MoPub", "showInterstitial", location);
			InterstitialCached = false;
		}

		public void showBanner(string location)
		{
			PluginLog.Call("MoPub", "showBanner", location);
			BannerShown = true;
			BannerLocation = location;
		}

		public void hideBanner()
		{
			PluginLog.Call("MoPub", "hideBanner");
			BannerShown = false;
		}

		public int getBannerAdsHeightInPixels()
		{
			return BannerHeight;
		}

		public float getBannerAdsHeightInRatio()
		{
			return Screen.height > 0 ? (float)BannerHeight / Screen.height : 0f;
		}
	}
}
