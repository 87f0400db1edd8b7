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
						bool success=status=="success";
						_callbackShowInterstitial(success);
						_callbackShowInterstitial=null;		
				}
		}
		private void OnCacheInterstitial(string status)
		{
				ValbezoDebug.Log ("[Ads] MillenialMedia.OnCacheInterstitial returned: "+status);
				if( _callbackCacheInterstitial != null)
				{
						bool success=status=="success";
						_callbackCacheInterstitial(success);
						_callbackCacheInterstitial=null;		
				}
		}
}
#endif
