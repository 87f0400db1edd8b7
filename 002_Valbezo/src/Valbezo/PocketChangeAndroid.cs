#if UNITY_ANDROID
using UnityEngine;

namespace Valbezo
{
	public class PocketChangeAndroid : PocketChangeDriver
	{
		static AndroidJavaObject _plugin = null;

		public PocketChangeAndroid ()
		{
		}

		static PocketChangeAndroid ()
		{
			using (AndroidJavaClass jc = new AndroidJavaClass("com.valbezo.pocketchange.PocketChangePlugin"))
			{
				_plugin = jc.CallStatic<AndroidJavaObject> ("instance");
			}
		}

		public void Initialize()
		{
		}

		public void OpenShop()
		{
			ValbezoDebug.Log("[PocketChange] JNI call openShop");
			_plugin.Call("openShop");
		}

		public bool HasReward()
		{
			ValbezoDebug.Log("[PocketChange] JNI call hasReward");
			return _plugin.Call<bool> ("hasReward");
		}

		public void DisplayReward()
		{
			ValbezoDebug.Log("[PocketChange] JNI call displayReward");
			_plugin.Call("displayReward");
		}

		public void RewardTokens(int amount)
		{
			ValbezoDebug.Log("[PocketChange] JNI call rewardTokens");
			_plugin.Call("rewardTokens", amount);
		}

        public void RewardTokens(string rewardId, int amount)
        {
            ValbezoDebug.Log("[PocketChange] JNI call rewardTokens");
            _plugin.Call("rewardTokens", rewardId, amount);
        }

        public void OnAppEventTriggered(string eventName)
        {
            ValbezoDebug.Log("[PocketChange] JNI call onAppEventTriggered");
            _plugin.Call("onAppEventTriggered", eventName);
        }

        public bool HasPurchasedProduct(string sku)
        {
            ValbezoDebug.Log("[PocketChange] JNI call hasPurchasedProduct");
            return _plugin.Call<bool>("hasPurchasedProduct", sku);
        }

        public int GetQuantityPurchasedForProduct(string sku)
        {
            ValbezoDebug.Log("[PocketChange] JNI call getQuantityPurchasedForProduct");
            return _plugin.Call<int>("getQuantityPurchasedForProduct", sku);
        }

        public void AcknowledgeProductTransactions(string[] transactionIds)
        {
            ValbezoDebug.Log("[PocketChange] JNI call acknowledgeProductTransactions");
            _plugin.Call("acknowledgeProductTransactions", transactionIds);
        }
	}
}
#endif // UNITY_ANDROID
