/*
 * Stand-in for the phone's Java plug-in com.valbezo.brandboost.BrandBoostPlugin (BrandBoost
 * sponsored offers): an offer stays on screen for one frame, then answers
 * "BrandBoost/<coins of GAME_AD_COINS>" to OnOfferEnded of ValbezoBrandBoostAndroidManager.
 */
namespace StubsAndroid
{
	[JavaClass("com.valbezo.brandboost.BrandBoostPlugin")]
	public class BrandBoostPlugin
	{
		const string Receiver = "ValbezoBrandBoostAndroidManager";
		static readonly BrandBoostPlugin s_instance = new BrandBoostPlugin();

		public static BrandBoostPlugin instance()
		{
			return s_instance;
		}

		public void initialize()
		{
			PluginLog.Call("BrandBoost", "initialize");
		}

		public void showOffer()
		{
			PluginLog.Call("BrandBoost", "showOffer");
			AdPlugin.ReplyNextFrame(Receiver, "OnOfferEnded", "BrandBoost/" + AdPlugin.EarnedCoins);
		}

		public bool isOfferAvailable()
		{
			PluginLog.Call("BrandBoost", "isOfferAvailable");
			return true;
		}
	}
}
