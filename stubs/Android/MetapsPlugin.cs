/*
 * Stand-in for the phone's Java plug-in com.valbezo.metaps.MetapsPlugin (Metaps offers): an offer
 * or offer wall stays on screen for one frame, earns the coins of GAME_AD_COINS and answers
 * "success" to OnShowOffer of ValbezoMetapsAndroidManager; the coin check answers "Metaps/<coins>"
 * to OnOfferwallCoinsReceived and hands the coins out once (the game never spends them).
 */
namespace StubsAndroid
{
	[JavaClass("com.valbezo.metaps.MetapsPlugin")]
	public class MetapsPlugin
	{
		const string Receiver = "ValbezoMetapsAndroidManager";
		static readonly MetapsPlugin s_instance = new MetapsPlugin();

		public static MetapsPlugin instance()
		{
			return s_instance;
		}

		/// <summary>Coins earned and not yet handed out.</summary>
		public int Coins { get; set; }

		public void initialize()
		{
			PluginLog.Call("Metaps", "initialize");
		}

		public void showOfferwall()
		{
			PluginLog.Call("Metaps", "showOfferwall");
			Show();
		}

		public void showOffer()
		{
			PluginLog.Call("Metaps", "showOffer");
			Show();
		}

		public void checkOfferwallCoins()
		{
			PluginLog.Call("Metaps", "checkOfferwallCoins");
			int coins = Coins;
			Coins = 0;
			Unity.SendMessage(Receiver, "OnOfferwallCoinsReceived", "Metaps/" + coins);
		}

		public bool isOfferAvailable()
		{
			PluginLog.Call("Metaps", "isOfferAvailable");
			return true;
		}

		void Show()
		{
			Coins += AdPlugin.EarnedCoins;
			AdPlugin.ReplyNextFrame(Receiver, "OnShowOffer", "success");
		}
	}
}
