#if UNITY_ANDROID
using Valbezo;
using UnityEngine;

public class ValbezoMillenialMediaAndroidManager : MonoBehaviour
{
		public static System.Action<bool> _callbackShowInterstitial;
		public static System.Action<bool> _callbackCacheInterstitial;
		public static MillenialMediaAndroid _driver;		
		
		
		private void OnShowInterstitial(string status)
		{
				ValbezoDebug.Log ("[Ads] MillenialMedia.OnShowInterstitial returned: "+status);
				if( _callbackShowInterstitial != null)
				{
						bool bSun=status=="success";
						_callbackShowInterstitial(bSun);
						_callbackShowInterstitial=null;		
				}
		}
		private void OnCacheInterstitial(string status)
		{
				ValbezoDebug.Log ("[Ads] MillenialMedia.OnCacheInterstitial returned: "+status);
				if( _callbackCacheInterstitial != null)
				{
						bool bSun=status=="success";
						_callbackCacheInterstitial(bSun);
						_callbackCacheInterstitial=null;		
				}
		}
}
#endif
