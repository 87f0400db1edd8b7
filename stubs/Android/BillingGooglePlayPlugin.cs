/*
 * Stands in for the phone build's Google Play in-app billing plug-in, the Java class
 * com.valbezo.googleinappbilling.BillingGooglePlayPlugin (a singleton reached through the static
 * instance()). It is a store that never takes money: every purchase answers CANCEL and nothing is
 * given, and a restore restores nothing. Every product costs the same store price. It answers the
 * game as the phone does, with messages to the GameObject named in init():
 * OnPurchaseResult("<productId>|<result>"), OnItemRestored("<productId>") and
 * OnRestoreFinished("").
 * Test-only switch: Paid (nothing outside the tests sets it) makes purchases answer SUCCESS.
 */
namespace StubsAndroid
{
	[JavaClass("com.valbezo.googleinappbilling.BillingGooglePlayPlugin")]
	public class BillingGooglePlayPlugin
	{
		/// <summary>
		/// Set only by test code: the player pays and the purchase succeeds.
		/// </summary>
		public static bool Paid = false;

		public const string StorePrice = "$0.99";

		private static BillingGooglePlayPlugin _instance;
		private string _gameObjectName;

		public static BillingGooglePlayPlugin instance()
		{
			if (_instance == null)
			{
				_instance = new BillingGooglePlayPlugin();
			}
			return _instance;
		}

		public void init(string gameObjectName)
		{
			_gameObjectName = gameObjectName;
			PluginLog.Call("BillingGooglePlay", "init", gameObjectName);
		}

		public string getPrice(string productId)
		{
			return StorePrice;
		}

		public void purchase(string productId)
		{
			string result = Paid ? "SUCCESS" : "CANCEL";
			PluginLog.Call("BillingGooglePlay", "purchase", productId);
			Unity.SendMessage(_gameObjectName, "OnPurchaseResult", productId + "|" + result);
		}

		public void restorePurchases()
		{
			PluginLog.Call("BillingGooglePlay", "restorePurchases");
			Unity.SendMessage(_gameObjectName, "OnRestoreFinished", string.Empty);
		}
	}
}
