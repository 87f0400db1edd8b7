/*
 * Stand-in for the phone's Java plug-in com.valbezo.flurry.FlurryPlugin (Flurry offers): cacheOffer
 * answers "success" to OnCacheOffer of ValbezoFlurryAppCircleAndroidManager at once; an offer stays
 * on screen for one frame, then answers "success" to OnShowOffer. Its rewards come from the
 * offers web service the game asks itself (through WWW, at GAME_SERVER_URL), not from the plug-in.
 */
namespace StubsAndroid
{
	[JavaClass("com.valbezo.flurry.FlurryPlugin")]
	public class FlurryPlugin
	{
		const string Receiver = "ValbezoFlurryAppCircleAndroidManager";
		static readonly FlurryPlugin s_instance = new FlurryPlugin();

		public static FlurryPlugin instance()
		{
			return s_instance;
		}

		public string UserId { get; private set; }

		public void initialize(bool ageCriteriaMet)
		{
			PluginLog.Call("Flurry", "initialize", ageCriteriaMet);
		}

		public void initializeCookies(string userId)
		{
			PluginLog.Call("Flurry", "initializeCookies", userId);
			UserId = userId;
		}

		public void cacheOffer()
		{
			PluginLog.Call("Flurry", "cacheOffer");
			Unity.SendMessage(Receiver, "OnCacheOffer", "success");
		}

		public void showOffer(string location)
		{
			PluginLog.Call("Flurry", "showOffer", location);
			AdPlugin.ReplyNextFrame(Receiver, "OnShowOffer", "success");
		}

		public bool isOfferAvailable()
		{
			PluginLog.Call("Flurry", "isOfferAvailable");
			return true;
		}
	}
}
