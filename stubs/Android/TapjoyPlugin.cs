/*
 * Stand-in for the phone's Java plug-in com.valbezo.tapjoy.TapjoyPlugin (Tapjoy offer wall):
 * the offer wall leaves the game for one frame and earns the coins of GAME_AD_COINS; the coin check answers
 * "Tapjoy/<coins>" to ValbezoTapjoyAndroidManager; spendCoins("context/amount") lowers the coins.
 */
namespace StubsAndroid
{
	[JavaClass("com.valbezo.tapjoy.TapjoyPlugin")]
	public class TapjoyPlugin
	{
		const string Receiver = "ValbezoTapjoyAndroidManager";
		static readonly TapjoyPlugin s_instance = new TapjoyPlugin();

		public static TapjoyPlugin instance()
		{
			return s_instance;
		}

		/// <summary>Coins earned and not yet spent.</summary>
		public int Coins { get; set; }

		public void initialize()
		{
			PluginLog.Call("Tapjoy", "initialize");
		}

		public void showOfferwall()
		{
			PluginLog.Call("Tapjoy", "showOfferwall");
			AdPlugin.LeaveAndResumeNextFrame(Receiver, () => Coins += AdPlugin.EarnedCoins);
		}

		public void checkOfferwallCoins()
		{
			PluginLog.Call("Tapjoy", "checkOfferwallCoins");
			Unity.SendMessage(Receiver, "OnOfferwallCoinsReceived", "Tapjoy/" + Coins);
		}

		public void spendCoins(string contextAndAmount)
		{
			PluginLog.Call("Tapjoy", "spendCoins", contextAndAmount);
			Coins = AdPlugin.Spend(Coins, contextAndAmount);
		}

		public bool isOfferAvailable()
		{
			PluginLog.Call("Tapjoy", "isOfferAvailable");
			return true;
		}
	}
}
