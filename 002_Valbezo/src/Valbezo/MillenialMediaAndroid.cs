#if UNITY_ANDROID
using System;
using UnityEngine;
using Valbezo;

namespace Valbezo
{
		public class MillenialMediaAndroid : IAdsInterstialProvider
		{	
				private AndroidJavaObject	_javaInstance	= null;		
				
				private static String _gameObjectName="ValbezoMillenialMediaAndroidManager";
				private GameObject _gameObject;
				
			
				public MillenialMediaAndroid () 
				{
						using (AndroidJavaClass jc = new AndroidJavaClass("com.valbezo.millenialmedia.MillenialMediaPlugin"))
						{
								_javaInstance = jc.CallStatic<AndroidJavaObject> ("instance");
						}
						
						_gameObject=new GameObject(_gameObjectName);
						_gameObject.AddComponent<ValbezoMillenialMediaAndroidManager>();
						GameObject.DontDestroyOnLoad(_gameObject);
						
						ValbezoMillenialMediaAndroidManager._driver=this;
				}
				
				public void Initialize ()
				{
						if (_javaInstance != null) {
							_javaInstance.Call("initialize");
						}
				}
				
				public void CacheInterstitial (string sLocation, Action<bool> completionAction)
				{
						ValbezoMillenialMediaAndroidManager._callbackCacheInterstitial=completionAction;
						
						if (_javaInstance != null) {
										ValbezoDebug.Log ("[Mmedia] JNI call cacheInterstitial");
										_javaInstance.Call	("cacheInterstitial",sLocation);
						} else {
								ValbezoDebug.LogWarning ("[MillenialMediaAndroid] Java instance not found");
						}
				}
				
				public bool IsInterstitialCached (string sLocation)
				{
						ValbezoDebug.Log ("[MillenialMediaAndroid] IsInterstitialCached");
						if (_javaInstance != null) {
								ValbezoDebug.Log ("[Mmedia] JNI call isInterstitialCached");
								return _javaInstance.Call<bool>("isInterstitialCached",sLocation);
						}
						return false;						
				}				
				
				public void ShowInterstitial (string sLocation, Action<bool> completionAction)
				{
						ValbezoMillenialMediaAndroidManager._callbackShowInterstitial=completionAction;
						
						if (_javaInstance != null) {
									ValbezoDebug.Log ("[Mmedia] JNI call showInterstitial");
									_javaInstance.Call ("showInterstitial", sLocation);
						} else {
							ValbezoDebug.LogWarning ("[MillenialMediaAndroid] Java instance not found");
						}	
				}
				
				public void OnBackPressed ()
				{
						ValbezoDebug.LogWarning ("not implemented yet");
				}
  }
}
#endif
