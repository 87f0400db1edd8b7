#if UNITY_ANDROID
using System;
using UnityEngine;
using Valbezo;

namespace Valbezo
{	
	public class MoPubAndroid : IAdsInterstialProvider, IAdsBannerProvider
	{	
		private AndroidJavaObject	_javaInstance	= null;		
		
		public MoPubAndroid () 
		{
				using (AndroidJavaClass jc = new AndroidJavaClass("com.valbezo.mopub.MoPubPlugin"))
				{
						_javaInstance = jc.CallStatic<AndroidJavaObject> ("instance");
				}
		}
		
		public void Initialize ()
		{
				if (_javaInstance != null) {
					_javaInstance.Call("initialize");
				}
		}
		
		public void CacheInterstitial (string sLocation, Action<bool> completionAction)
		{
			if( completionAction != null ) completionAction(true);

			if (_javaInstance != null) {
				ValbezoDebug.Log ("[Mopub] JNI call cacheInterstitial");
				_javaInstance.Call ("cacheInterstitial",sLocation);
			}
		}
		
		public bool IsInterstitialCached (string sLocation)
		{
				ValbezoDebug.LogWarning ("not implemented yet");
				return false;
		}
		
		public void ShowInterstitial (string sLocation, Action<bool> completionAction)
		{
				if( completionAction != null ) completionAction(true);
				if (_javaInstance != null) {
						ValbezoDebug.Log ("[Mopub] JNI call showInterstitial");
						_javaInstance.Call ("showInterstitial", sLocation);
				}
		}					
		
		public void OnBackPressed ()
		{
				ValbezoDebug.LogWarning ("not implemented yet");
		}
		
		public void ShowBanner (string sLocation)
		{
				if (_javaInstance != null) {
						ValbezoDebug.Log ("[Mopub] JNI call showBanner");
						_javaInstance.Call ("showBanner", sLocation);
				}
		}					

		public void HideBanner ()
		{
				if (_javaInstance != null) {
						ValbezoDebug.Log ("[Mopub] JNI call hideBanner");
						_javaInstance.Call ("hideBanner");
				}
		}

		public int GetBannerAdsHeightInPixels()
		{
				if (_javaInstance != null) {
						ValbezoDebug.Log ("[Mopub] JNI call getBannerAdsHeightInPixels");
						return _javaInstance.Call<int>("getBannerAdsHeightInPixels");
				}
				return 0;
		}
		
		public float GetBannerAdsHeightInRatio()
		{
				if (_javaInstance != null) {
						ValbezoDebug.Log ("[Mopub] JNI call getBannerAdsHeightInRatio");
						return _javaInstance.Call<float>("getBannerAdsHeightInRatio");
				}
				return 0.0f;			
		}		
  }
}
#endif // UNITY_ANDROID
