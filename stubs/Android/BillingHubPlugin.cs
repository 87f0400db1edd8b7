/*
 * Stands in for the phone build's billing hub plug-in (carrier and store billing behind one
 * interface), the Java class com.valbezo.billinghub.BillingHubPlugin (a singleton reached through
 * the static instance()). It never takes money: every payment answers CANCEL and nothing is
 * given; it has no restore. Every product costs the same price. It answers the game as the phone
 * does, with the message OnPurchaseResult("<productId>|<result>") to the GameObject named in
 * init().
 * Test-only switch: Paid (nothing outside the tests sets it) makes payments answer SUCCESS.
 */
namespace StubsAndroid
{
	[JavaClass("com.valbezo.billinghub.BillingHubPlugin")]
	public class BillingHubPlugin
	{
		/// <summary>
		/// Set only by test code: the player pays and the payment succeeds.
		/// </summary>
		public static bool Paid = false;

		public const string StorePrice = "0,99 €";

		private static BillingHubPlugin _instance;
		private string _gameObjectName;

		public static BillingHubPlugin instance()
		{
			if (_instance == null)
			{
				_instance = new BillingHubPlugin();
			}
			return _instance;
		}

		public void init(string gameObjectName)
		{
			_gameObjectName = gameObjectName;
			PluginLog.Call("BillingHub", "init", gameObjectName);
		}

		public string getPrice(string productId)
		{
			return StorePrice;
		}

		public void pay(string productId)
		{
			string result = Paid ? "SUCCESS" : "CANCEL";
			PluginLog.Call("BillingHub", "pay", productId);
			Unity.SendMessage(_gameObjectName, "OnPurchaseResult", productId + "|" + result);
		}
	}
}
