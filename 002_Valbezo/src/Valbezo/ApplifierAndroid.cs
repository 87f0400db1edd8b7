/*
 * A rewarded-video provider for the Applifier plugin. The constructor fetches the plugin singleton
 * and creates a persistent manager object whose static fields hold the pending callbacks; the
 * plugin answers the cache, show and coin requests through that object.
 */
using System;
using UnityEngine;

namespace Valbezo
{
	/// <summary>
	/// Sends each rewarded-video request to the Java plugin and, when a result is expected, first
	/// stores the caller's completion in a static field of the manager object, where the plugin's
	/// later answer finds it. A second request of the same kind before that answer replaces the
	/// stored completion. When the plugin instance could not be fetched, the completion runs at
	/// once with a failure result. Initialize is not called by the constructor, so the caller must
	/// call it.
	/// </summary>
	public class ApplifierAndroid : IAdsOfferProvider
	{
		private AndroidJavaObject _javaInstance;
		private GameObject _gameObject;
		private static string _gameObjectName = "ValbezoApplifierAndroidManager";

		public ApplifierAndroid()
		{
			using (var pluginClass = new AndroidJavaClass("com.valbezo.applifier.ApplifierPlugin"))
			{
				_javaInstance = pluginClass.CallStatic<AndroidJavaObject>("instance");
			}

			_gameObject = new GameObject(_gameObjectName);
			_gameObject.AddComponent<ValbezoApplifierAndroidManager>();
			GameObject.DontDestroyOnLoad(_gameObject);
			// The manager's static driver field points to the provider built last.
			ValbezoApplifierAndroidManager._driver = this;
		}

		public void Initialize()
		{
			if (_javaInstance != null)
			{
				_javaInstance.Call("initialize");
			}
		}

		/// <summary>
		/// The plugin has no offer wall: its video is shown instead.
		/// </summary>
		public void ShowOfferwall(Action<bool> completionAction)
		{
			ShowOffer(completionAction);
		}

		public void ShowOffer(Action<bool> completionAction)
		{
			if (_javaInstance != null)
			{
				ValbezoDebug.Log("[Applifier] JNI call showOffer");
				// Stored before the call so that the plugin's answer can find it.
				ValbezoApplifierAndroidManager._callbackShowOffer = completionAction;
				_javaInstance.Call("showOffer");
			}
			else if (completionAction != null)
			{
				completionAction(false);
			}
		}

		public void CheckOfferwallCoins(Action<OfferData> completionAction)
		{
			if (_javaInstance != null)
			{
				ValbezoDebug.Log("[Applifier] JNI call checkOfferwallCoins");
				ValbezoApplifierAndroidManager._currentOfferwallCoinsReceived = completionAction;
				_javaInstance.Call("checkOfferwallCoins");
			}
			else if (completionAction != null)
			{
				// Without the plugin, the caller receives zero coins with the reason "not
				// initialized".
				completionAction(new OfferData(0, "not initialized", this, string.Empty));
			}
		}

		public void SpendCoins(string context, int amount)
		{
			if (_javaInstance != null)
			{
				ValbezoDebug.Log("[Applifier] JNI call spendCoins");
				// Context and amount are joined into one string: "shop" and 50 give "shop/50".
				_javaInstance.Call("spendCoins", context + "/" + amount);
			}
		}

		public bool IsOfferAvailable()
		{
			if (_javaInstance != null)
			{
				ValbezoDebug.Log("[Applifier] JNI call isOfferAvailable");
				// A synchronous JNI call; without the plugin, the answer is false.
				return _javaInstance.Call<bool>("isOfferAvailable");
			}
			return false;
		}

		public void CacheOffer(Action<bool> completionAction)
		{
			if (_javaInstance != null)
			{
				ValbezoDebug.Log("[Applifier] JNI call cacheOffer");
				ValbezoApplifierAndroidManager._callbackCacheOffer = completionAction;
				_javaInstance.Call("cacheOffer");
			}
			else if (completionAction != null)
			{
				completionAction(false);
			}
		}

		public ERewardedAdsType GetFeatures()
		{
			return ERewardedAdsType.E_REWARDED_ADS_TYPE_OFFER_VIDEO;
		}
	}
}
