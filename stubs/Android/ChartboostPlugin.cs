/*
 * Stand-in for the phone's Java plug-in com.valbezo.chartboost.ChartboostPlugin (Chartboost
 * interstitials): cacheInterstitial answers "success" to OnCacheInterstitial of
 * ValbezoChartboostAndroidManager at once; a shown interstitial stays on screen for one frame,
 * then closes and answers "success" to OnShowInterstitial.
 */
namespace StubsAndroid
{
	[JavaClass("com.valbezo.chartboost.ChartboostPlugin")]
	public class ChartboostPlugin
	{
		const string Receiver = "ValbezoChartboostAndroidManager";
		static readonly ChartboostPlugin s_instance = new ChartboostPlugin();

		public static ChartboostPlugin instance()
		{
			return s_instance;
		}

		public bool InterstitialCached { get; private set; }

		public void initialize()
		{
			PluginLog.Call("Chartboost", "initialize");
		}

		public void cacheInterstitial(string location)
		{
			PluginLog.Call("Chartboost", "cacheInterstitial", location);
			InterstitialCached = true;
			Unity.SendMessage(Receiver, "OnCacheInterstitial", "success");
		}

		public bool isInterstitialCached(string location)
		{
			PluginLog.Call("Chartboost", "isInterstitialCached", location);
			return InterstitialCached;
		}

		public void showInterstitial(string location)
		{
			PluginLog.Call("Chartboost", "showInterstitial", location);
			InterstitialCached = false;
			AdPlugin.ReplyNextFrame(Receiver, "OnShowInterstitial", "success");
		}

		public void onBackPressed()
		{
			PluginLog.Call("Chartboost", "onBackPressed");
		}
	}
}
