/*
 * Stand-in for the phone's Java plug-in com.valbezo.tokenads.TokenAdsPlugin (TokenAds offer wall):
 * the offer wall leaves the game for one frame and earns the coins of GAME_AD_COINS; the coin check answers
 * "TokenAds/<coins>" to ValbezoTokenAdsAndroidManager; spendCoins("context/amount") lowers the coins.
 */
namespace StubsAndroid
{
	[JavaClass("com.valbezo.tokenads.TokenAdsPlugin")]
	public class TokenAdsPlugin
	{
		const string Receiver = "ValbezoTokenAdsAndroidManager";
		static readonly TokenAdsPlugin s_instance = new TokenAdsPlugin();

		public static TokenAdsPlugin instance()
		{
			return s_instance;
		}

		/// <summary>Coins earned and not yet spent.</summary>
		public int Coins { get; set; }

		public void initialize()
		{
			PluginLog.Call("TokenAds", "initialize");
		}

		public void showOfferwall()
		{
			PluginLog.Call("TokenAds", "showOfferwall");
			AdPlugin.LeaveAndResumeNextFrame(Receiver, () => Coins += AdPlugin.EarnedCoins);
		}

		public void checkOfferwallCoins()
		{
			PluginLog.Call("TokenAds", "checkOfferwallCoins");
			Unity.SendMessage(Receiver, "OnOfferwallCoinsReceived", "TokenAds/" + Coins);
		}

		public void spendCoins(string contextAndAmount)
		{
			PluginLog.Call("TokenAds", "spendCoins", contextAndAmount);
			Coins = AdPlugin.Spend(Coins, contextAndAmount);
		}

		public bool isOfferAvailable()
		{
			PluginLog.Call("TokenAds", "isOfferAvailable");
			return true;
		}
	}
}
