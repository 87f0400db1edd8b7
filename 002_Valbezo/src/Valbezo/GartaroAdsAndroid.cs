/*
 * Interstitial and offer-wall provider for the in-house ads plugin. The constructor fetches the
 * plugin singleton and creates the persistent "ValbezoGartaroAdsAndroidManager" object whose static
 * fields hold the pending callbacks; the plugin answers through that object. The offer wall reports
 * its end when the game resumes, and the coins come back through a separate check.
 */
using System;
using UnityEngine;

namespace Valbezo
{
	/// <summary>
	/// Create only one instance: the constructor makes a new manager object each time and points
	/// the manager's static driver at the newest instance, so the pending callbacks of an earlier
	/// instance would be answered through the later one.
	/// </summary>
	public class GartaroAdsAndroid : IAdsInterstialProvider, IAdsOfferProvider
	{
		/// <summary>
		/// Each JNI method checks this for null first; cache, show and availability calls then
		/// answer false at once, while Initialize, OnBackPressed and SpendCoins do nothing.
		/// </summary>
		private AndroidJavaObject _javaInstance;
		private GameObject _gameObject;
		private static string _gameObjectName = "ValbezoGartaroAdsAndroidManager";

		public GartaroAdsAndroid()
		{
			using (var pluginClass = new AndroidJavaClass("com.valbezo.ads.AdsPlugin"))
			{
				_javaInstance = pluginClass.CallStatic<AndroidJavaObject>("instance");
			}

			_gameObject = new GameObject(_gameObjectName);
			_gameObject.AddComponent<ValbezoGartaroAdsAndroidManager>();
			GameObject.DontDestroyOnLoad(_gameObject);
			ValbezoGartaroAdsAndroidManager._driver = this;
		}

		public void Initialize()
		{
			if (_javaInstance != null)
			{
				_javaInstance.Call("initialize");
			}
		}

		#region Interstitial
		public void CacheInterstitial(string sLocation, Action<bool> completionAction)
		{
			// Stored before the JNI call so the manager can find it when the plugin answers; there
			// is one pending slot, so a second cache request replaces the first callback.
			ValbezoGartaroAdsAndroidManager._callbackCacheInterstitial = completionAction;

			if (_javaInstance != null)
			{
				ValbezoDebug.Log("[GartaroAds] JNI call cacheInterstitial");
				_javaInstance.Call("cacheInterstitial", sLocation);
			}
			else
			{
				ValbezoDebug.LogWarning("[GartaroAdsAndroid] Java instance not found");
				// Cleared before calling back false so that no later plugin message can run this
				// callback a second time.
				ValbezoGartaroAdsAndroidManager._callbackCacheInterstitial = null;
				if (completionAction != null) completionAction(false);
			}
		}

		public bool IsInterstitialCached(string sLocation)
		{
			if (_javaInstance != null)
			{
				ValbezoDebug.Log("[GartaroAds] JNI call isInterstitialCached");
				return _javaInstance.Call<bool>("isInterstitialCached", sLocation);
			}
			return false;
		}

		public void ShowInterstitial(string sLocation, Action<bool> completionAction)
		{
			// One pending show callback, stored before the call for the same reason as the cache
			// one.
			ValbezoGartaroAdsAndroidManager._callbackShowInterstitial = completionAction;

			if (_javaInstance != null)
			{
				ValbezoDebug.Log("[GartaroAds] JNI call showInterstitial");
				_javaInstance.Call("showInterstitial", sLocation);
			}
			else
			{
				ValbezoDebug.LogWarning("[GartaroAdsAndroid] Java instance not found");
				ValbezoGartaroAdsAndroidManager._callbackShowInterstitial = null;
				if (completionAction != null) completionAction(false);
			}
		}

		public void OnBackPressed()
		{
			if (_javaInstance != null)
			{
				ValbezoDebug.Log("[GartaroAds] JNI call onBackPressed");
				_javaInstance.Call("onBackPressed");
			}
		}
		#endregion

		#region Offerwall
		/// <summary>
		/// The completion runs with true when the game resumes from the offer wall.
		/// </summary>
		public void ShowOfferwall(Action<bool> completionAction)
		{
			if (_javaInstance != null)
			{
				ValbezoDebug.Log("[GartaroAds] JNI call showOfferwall");
				// Unlike the interstitial calls, nothing is stored when there is no Java instance;
				// the completion is just called with false.
				ValbezoGartaroAdsAndroidManager._callbackToCheckCoins = completionAction;
				_javaInstance.Call("showOfferwall");
			}
			else if (completionAction != null)
			{
				completionAction(false);
			}
		}

		public void ShowOffer(Action<bool> completionAction)
		{
			// The offer provider's show is the offer wall itself.
			ShowOfferwall(completionAction);
		}

		public void CheckOfferwallCoins(Action<OfferData> completionAction)
		{
			if (_javaInstance != null)
			{
				ValbezoDebug.Log("[GartaroAds] JNI call checkOfferwallCoins");
				// Stored before asking, so the manager can hand the plugin's coin answer to this
				// caller.
				ValbezoGartaroAdsAndroidManager._currentOfferwallCoinsReceived = completionAction;
				_javaInstance.Call("checkOfferwallCoins");
			}
			else if (completionAction != null)
			{
				// Without the plugin the caller still gets an answer, built with zero and the text
				// "not initialized".
				completionAction(new OfferData(0, "not initialized", this, string.Empty));
			}
		}

		public void SpendCoins(string context, int amount)
		{
			if (_javaInstance != null)
			{
				ValbezoDebug.Log("[GartaroAds] JNI call spendCoins");
				// Both values travel as one string joined by a slash: context "shop" and amount 50
				// are sent as "shop/50".
				_javaInstance.Call("spendCoins", context + "/" + amount);
			}
		}

		public bool IsOfferAvailable()
		{
			if (_javaInstance != null)
			{
				ValbezoDebug.Log("[GartaroAds] JNI call isOfferAvailable");
				return _javaInstance.Call<bool>("isOfferAvailable");
			}
			return false;
		}

		/// <summary>
		/// Answers true at once, even when the Java instance is missing.
		/// </summary>
		public void CacheOffer(Action<bool> completionAction)
		{
			// The offer wall needs no caching.
			if (completionAction != null) completionAction(true);
		}

		/// <summary>
		/// Only the wall type is reported, matching the offer wall this provider shows.
		/// </summary>
		public ERewardedAdsType GetFeatures()
		{
			return ERewardedAdsType.E_REWARDED_ADS_TYPE_WALL;
		}
		#endregion
	}
}
