/*
 * Receives the Chartboost plugin's string messages and turns them into the one-shot C# callbacks
 * the driver stored in its static fields. Each callback is cleared after its first call.
 */
using UnityEngine;

public class ValbezoChartboostAndroidManager : MonoBehaviour
{
	public static Valbezo.ChartboostAndroid _driver;
	public static System.Action<bool> _callbackShowInterstitial;
	public static System.Action<bool> _callbackCacheInterstitial;

	private void OnShowInterstitial(string status)
	{
		ValbezoDebug.Log("[Ads] Chartboost.OnShowInterstitial returned: " + status);
		if (_callbackShowInterstitial != null)
		{
			// Cleared before the call, so the callback may start a new show.
			System.Action<bool> callback = _callbackShowInterstitial;
			_callbackShowInterstitial = null;
			callback(status == "success");
		}
	}

	private void OnCacheInterstitial(string status)
	{
		ValbezoDebug.Log("[Ads] Chartboost.OnCacheInterstitial returned: " + status);
		if (_callbackCacheInterstitial != null)
		{
			System.Action<bool> callback = _callbackCacheInterstitial;
			_callbackCacheInterstitial = null;
			callback(status == "success");
		}
	}
}
