/*
 * An interstitial provider for the Chartboost plugin. The constructor fetches the plugin singleton
 * and creates a persistent manager object whose static fields hold the pending callbacks; the
 * plugin answers the cache and show requests through that object.
 */
using System;
using UnityEngine;

namespace Valbezo
{
	public class ChartboostAndroid : IAdsInterstialProvider
	{
		private AndroidJavaObject _javaInstance;
		private GameObject _gameObject;
		private static string _gameObjectName = "ValbezoChartboostAndroidManager";

		public ChartboostAndroid()
		{
			using (var pluginClass = new AndroidJavaClass("com.valbezo.chartboost.ChartboostPlugin"))
			{
				_javaInstance = pluginClass.CallStatic<AndroidJavaObject>("instance");
			}

			_gameObject = new GameObject(_gameObjectName);
			_gameObject.AddComponent<ValbezoChartboostAndroidManager>();
			GameObject.DontDestroyOnLoad(_gameObject);
			ValbezoChartboostAndroidManager._driver = this;
		}

		public void Initialize()
		{
			if (_javaInstance != null)
			{
				_javaInstance.Call("initialize");
			}
		}

		public void CacheInterstitial(string sLocation, Action<bool> completionAction)
		{
			ValbezoChartboostAndroidManager._callbackCacheInterstitial = completionAction;

			if (_javaInstance != null)
			{
				ValbezoDebug.Log("[Chartboost] JNI call cacheInterstitial");
				_javaInstance.Call("cacheInterstitial", sLocation);
			}
			else
			{
				ValbezoDebug.LogWarning("[ChartboostAndroid] Java instance not found");
				ValbezoChartboostAndroidManager._callbackCacheInterstitial = null;
				if (completionAction != null) completionAction(false);
			}
		}

		public bool IsInterstitialCached(string sLocation)
		{
			if (_javaInstance != null)
			{
				ValbezoDebug.Log("[Chartboost] JNI call isInterstitialCached");
				return _javaInstance.Call<bool>("isInterstitialCached", sLocation);
			}
			return false;
		}

		public void ShowInterstitial(string sLocation, Action<bool> completionAction)
		{
			ValbezoChartboostAndroidManager._callbackShowInterstitial = completionAction;

			if (_javaInstance != null)
			{
				ValbezoDebug.Log("[Chartboost] JNI call showInterstitial");
				_javaInstance.Call("showInterstitial", sLocation);
			}
			else
			{
				ValbezoDebug.LogWarning("[ChartboostAndroid] Java instance not found");
				ValbezoChartboostAndroidManager._callbackShowInterstitial = null;
				if (completionAction != null) completionAction(false);
			}
		}

		/// <summary>
		/// The plugin closes a shown interstitial on back, which reports the show as ended.
		/// </summary>
		public void OnBackPressed()
		{
			if (_javaInstance != null)
			{
				ValbezoDebug.Log("[Chartboost] JNI call onBackPressed");
				_javaInstance.Call("onBackPressed");
			}
		}
	}
}
