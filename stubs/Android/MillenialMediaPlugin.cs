/*
 * Stand-in for the phone's Java plug-in com.valbezo.millenialmedia.MillenialMediaPlugin (MillenialMedia
 * interstitials): cacheInterstitial answers "success" to OnCacheInterstitial of
 * ValbezoMillenialMediaAndroidManager at once; a shown interstitial stays on screen for one frame,
 * then closes and answers "success" to OnShowInterstitial.
 */
namespace StubsAndroid
{
	[JavaClass("com.valbezo.millenialmedia.MillenialMediaPlugin")]
	public class MillenialMediaPlugin
	{
		const string Receiver = "ValbezoMillenialMediaAndroidManager";
		static readonly MillenialMediaPlugin s_instance = new MillenialMediaPlugin();

		public static MillenialMediaPlugin instance()
		{
			return s_instance;
		}

		public bool InterstitialCached { get; private set; }

		public void initialize()
		{
			PluginLog.Call("MillenialMedia", "initialize");
		}

		public void cacheInterstitial(string location)
		{
			PluginLog.Call("MillenialMedia", "cacheInterstitial", location);
			InterstitialCached = true;
			Unity.SendMessage(Receiver, "OnCacheInterstitial", "success");
		}

		public bool isInterstitialCached(string location)
		{
			PluginLog.Call("MillenialMedia", "isInterstitialCached", location);
			return InterstitialCached;
		}

		public void showInterstitial(string location)
		{
			PluginLog.Call("MillenialMedia", "showInterstitial", location);
			InterstitialCached = false;
			AdPlugin.ReplyNextFrame(Receiver, "OnShowInterstitial", "success");
		}
	}
}
