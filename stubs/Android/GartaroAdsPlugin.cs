/*
 * Stand-in for the phone's Java plug-in com.valbezo.ads.AdsPlugin (the in-house ads): an interstitial
 * shown for one frame that answers "success" to OnShowInterstitial; an offer wall that leaves the
 * game for one frame and earns the coins of GAME_AD_COINS, a coin check answering "GartaroAds/<coins>"
 * to ValbezoGartaroAdsAndroidManager, and spendCoins("context/amount") lowering the coins.
 */
namespace StubsAndroid
{
	[JavaClass("com.valbezo.ads.AdsPlugin")]
	public class GartaroAdsPlugin
	{
		const string Receiver = "ValbezoGartaroAdsAndroidManager";
		static readonly GartaroAdsPlugin s_instance = new GartaroAdsPlugin();

		public static GartaroAdsPlugin instance()
		{
			return s_instance;
		}

		/// <summary>Coins earned and not yet spent.</summary>
		public int Coins { get; set; }

		public void initialize()
		{
			PluginLog.Call("GartaroAds", "initialize");
		}

		public void showOfferwall()
		{
			PluginLog.Call("GartaroAds", "showOfferwall");
			AdPlugin.LeaveAndResumeNextFrame(Receiver, () => Coins += AdPlugin.EarnedCoins);
		}

		public void checkOfferwallCoins()
		{
			PluginLog.Call("GartaroAds", "checkOfferwallCoins");
			Unity.SendMessage(Receiver, "OnOfferwallCoinsReceived", "GartaroAds/" + Coins);
		}

		public void spendCoins(string contextAndAmount)
		{
			PluginLog.Call("GartaroAds", "spendCoins", contextAndAmount);
			Coins = AdPlugin.Spend(Coins, contextAndAmount);
		}

		public bool isOfferAvailable()
		{
			PluginLog.Call("GartaroAds", "isOfferAvailable");
			return true;
		}

		#region Interstitial
		public bool InterstitialCached { get; private set; }

		public void cacheInterstitial(string location)
		{
			PluginLog.Call("GartaroAds", "cacheInterstitial", location);
			InterstitialCached = true;
			Unity.SendMessage(Receiver, "OnCacheInterstitial", "success");
		}

		public bool isInterstitialCached(string location)
		{
			PluginLog.Call("GartaroAds", "isInterstitialCached", location);
			return InterstitialCached;
		}

		/// <summary>The interstitial is on screen for one frame, then closes and reports success.</summary>
		public void showInterstitial(string location)
		{
			PluginLog.Call("GartaroAds", "showInterstitial", location);
			InterstitialCached = false;
			AdPlugin.ReplyNextFrame(Receiver, "OnShowInterstitial", "success");
		}

		public void onBackPressed()
		{
			PluginLog.Call("GartaroAds", "onBackPressed");
		}
		#endregion
	}
}
