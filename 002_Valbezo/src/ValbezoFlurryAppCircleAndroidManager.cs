/*
 * The persistent object of the Flurry offer provider: it runs the provider's web-service
 * coroutines and receives the plugin's string messages, turning them into the one-shot callbacks
 * the driver stored in its static fields. Each callback is cleared before its call.
 */
using UnityEngine;

public class ValbezoFlurryAppCircleAndroidManager : MonoBehaviour
{
	public static Valbezo.FlurryAppCircleAndroid _driver;
	public static System.Action<bool> _callbackShowOffer;
	public static System.Action<bool> _callbackCacheOffer;

	public void OnShowOffer(string status)
	{
		ValbezoDebug.Log("[Ads] FlurryAppCircle.OnShowOffer(" + status + ")");
		if (_callbackShowOffer != null)
		{
			System.Action<bool> callback = _callbackShowOffer;
			_callbackShowOffer = null;
			callback(status == "success");
		}
	}

	public void OnCacheOffer(string status)
	{
		ValbezoDebug.Log("[Ads] FlurryAppCircle.OnCacheOffer(" + status + ")");
		if (_callbackCacheOffer != null)
		{
			System.Action<bool> callback = _callbackCacheOffer;
			_callbackCacheOffer = null;
			callback(status == "success");
		}
	}
}
