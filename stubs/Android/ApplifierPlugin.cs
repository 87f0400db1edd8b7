/*
 * Stand-in for the phone's Java plug-in com.valbezo.applifier.ApplifierPlugin (Applifier rewarded
 * videos): cacheOffer answers "success" to OnCacheOffer of ValbezoApplifierAndroidManager at once;
 * a video stays on screen for one frame, earns the coins of GAME_AD_COINS and answers "success" to
 * OnShowOffer; the coin check answers "Applifier/<coins>" to OnOfferwallCoinsReceived;
 * spendCoins("context/amount") lowers the coins.
 */
namespace StubsAndroid
{
	[JavaClass("com.valbezo.applifier.ApplifierPlugin")]
	public class ApplifierPlugin
	{
		const string Receiver = "ValbezoApplifierAndroidManager";
		static readonly ApplifierPlugin s_instance = new ApplifierPlugin();

		public static ApplifierPlugin instance()
		{
			return s_instance;
		}

		/// <summary>Coins earned and not yet spent.</summary>
		public int Coins { get; set; }

		public void initialize()
		{
			PluginLog.Call("Applifier", "initialize");
		}

		public void cacheOffer()
		{
			PluginLog.Call("Applifier", "cacheOffer");
			Unity.SendMessage(Receiver, "OnCacheOffer", "success");
		}

		public void showOffer()
		{
			PluginLog.Call("Applifier", "showOffer");
			Coins += AdPlugin.EarnedCoins;
			AdPlugin.ReplyNextFrame(Receiver, "OnShowOffer", "success");
		}

		public void checkOfferwallCoins()
		{
			PluginLog.Call("Applifier", "checkOfferwallCoins");
			Unity.SendMessage(Receiver, "OnOfferwallCoinsReceived", "Applifier/" + Coins);
		}

		public void spendCoins(string contextAndAmount)
		{
			PluginLog.Call("Applifier", "spendCoins", contextAndAmount);
			Coins = AdPlugin.Spend(Coins, contextAndAmount);
		}

		public bool isOfferAvailable()
		{
			PluginLog.Call("Applifier", "isOfferAvailable");
			return true;
		}
	}
}
