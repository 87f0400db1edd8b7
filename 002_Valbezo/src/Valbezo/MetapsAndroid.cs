/*
 * An offer provider for an offer-wall plugin. The constructor fetches the plugin singleton and
 * creates a persistent manager object whose static fields hold the pending callbacks. The show and
 * check methods store the caller's callback there before calling into Java, so results come back
 * later through the manager's message handlers. Caching needs no native work and reports success
 * at once.
 */
using System;
using UnityEngine;

namespace Valbezo
{
	public class MetapsAndroid : IAdsOfferProvider
	{
		private AndroidJavaObject _javaInstance;
		private GameObject _gameObject;
		private static string _gameObjectName = "ValbezoMetapsAndroidManager";
		
		public MetapsAndroid()
		{
			using (var pluginClass = new AndroidJavaClass("com.valbezo.metaps.MetapsPlugin"))
			{
				_javaInstance = pluginClass.CallStatic<AndroidJavaObject>("instance");
			}
			
			_gameObject = new GameObject(_gameObjectName);
			_gameObject.AddComponent<ValbezoMetapsAndroidManager>();
			GameObject.DontDestroyOnLoad(_gameObject);
			ValbezoMetapsAndroidManager._driver = this;
		}
		
		public void Initialize()
		{
			if (_javaInstance != null)
			{
				_javaInstance.Call("initialize");
			}
		}
		
		/// <summary>
		/// Shares one callback slot with ShowOffer, so a second show before the first result
		/// arrives replaces the stored callback. With no plugin instance the callback is never
		/// invoked.
		/// </summary>
		public void ShowOfferwall(Action<bool> completionAction)
		{
			if (_javaInstance != null)
			{
				ValbezoDebug.Log("[Metaps] JNI call ShowOfferwall");
				ValbezoMetapsAndroidManager._callbackShowOffer = completionAction;
				_javaInstance.Call("showOfferwall");
			}
		}
		
		public void ShowOffer(Action<bool> completionAction)
		{	
			if (_javaInstance != null)
			{
				ValbezoDebug.Log("[Metaps] JNI call ShowOffer");
				ValbezoMetapsAndroidManager._callbackShowOffer = completionAction;
				_javaInstance.Call("showOffer");
			}
		}
		
		/// <summary>
		/// The result comes back through the manager's OnOfferwallCoinsReceived, which parses the
		/// native message into OfferData.
		/// </summary>
		public void CheckOfferwallCoins(Action<OfferData> completionAction)
		{
			if (_javaInstance != null)
			{
				ValbezoDebug.Log("[Metaps] JNI call CheckOfferwallCoins");
				ValbezoMetapsAndroidManager._currentOfferwallCoinsReceived = completionAction;
				_javaInstance.Call("checkOfferwallCoins");
			}
		}
		
		public void SpendCoins( string context, int amount)
		{
			if (_javaInstance != null)
			{
				ValbezoDebug.Log("[Metaps] JNI call SpendCoins");
			}
		}
		
		public bool IsOfferAvailable()
		{
			if (_javaInstance != null)
			{
				ValbezoDebug.Log("[Metaps] JNI call IsOfferAvailable");
				return _javaInstance.Call<bool>("isOfferAvailable");
			}
			return false;
		}
		
		/// <summary>
		/// No native call is made: a non-null callback always gets true immediately.
		/// </summary>
		public void CacheOffer(Action<bool> completionAction)
		{
			if (completionAction != null)
				completionAction(true);
		}

		public ERewardedAdsType GetFeatures()
		{
			// Reports the offer-wall feature type, unlike the other provider's offer-video type.
			return ERewardedAdsType.E_REWARDED_ADS_TYPE_WALL;
		}
	}
}
