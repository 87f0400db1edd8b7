#if UNITY_ANDROID
using System;
using UnityEngine;
using Valbezo;

namespace Valbezo
{
	public class TokenAdsAndroid : IAdsOfferProvider
	{
		private static String _gameObjectName="ValbezoTokenAdsAndroidManager";
		private AndroidJavaObject	_javaInstance	= null;			
		private GameObject _gameObject;
			
		public TokenAdsAndroid () 
		{
				using (AndroidJavaClass jc = new AndroidJavaClass("com.valbezo.tokenads.TokenAdsPlugin"))
				{
						_javaInstance = jc.CallStatic<AndroidJavaObject> ("instance");
				}
				_gameObject=new GameObject(_gameObjectName);
				_gameObject.AddComponent<ValbezoTokenAdsAndroidManager>();
				GameObject.DontDestroyOnLoad(_gameObject);
				
				ValbezoTokenAdsAndroidManager._driver=this;
		}			

		public void Initialize ()
		{
				if (_javaInstance != null) {
				_javaInstance.Call("initialize");
				}
		}
		
		public void ShowOfferwall (Action<bool> completionAction)
		{
			if (_javaInstance != null) {
					ValbezoDebug.Log ("[Tapjoy] JNI call ShowOfferwall");
						
					ValbezoTokenAdsAndroidManager._callbackToCheckCoins=completionAction;
					_javaInstance.Call("showOfferwall");
		  }
		}
		
		
		public void ShowOffer (Action<bool> completionAction)
		{
				ShowOfferwall (completionAction);
		}
		
		public void CheckOfferwallCoins (Action<OfferData> completionAction)
		{
				if (_javaInstance != null) {
						ValbezoDebug.Log ("[Tapjoy] JNI call CheckOfferwallCoins");
						
						ValbezoTokenAdsAndroidManager._currentOfferwallCoinsReceived=completionAction;
						_javaInstance.Call("checkOfferwallCoins");
				}	
		}
		
		public void SpendCoins (string context, int amount)
		{
				if (_javaInstance != null) {
						ValbezoDebug.Log ("[Tapjoy] JNI call SpendCoins");
						_javaInstance.Call("spendCoins", context+"/"+amount);
				}		
		}		
		
		public bool IsOfferAvailable ()
		{
				if (_javaInstance != null) {
						ValbezoDebug.Log ("[Tapjoy] JNI call IsOfferAvailable");
						return _javaInstance.Call<bool> ("isOfferAvailable");
				}
				
				return false;
		}	
		
		public void CacheOffer (Action<bool> completionAction)
		{
				// Not necessary
				if( completionAction != null ) completionAction(true);
		}		
		
		public ERewardedAdsType GetFeatures ()
		{
				return ERewardedAdsType.E_REWARDED_ADS_TYPE_WALL;
		}
	}
}
#endif // (UNITY_ANDROID)
