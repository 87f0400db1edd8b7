/*
 * Receives string messages from the native Android ads plugin and turns them into the C# callbacks
 * held in its static fields. Each callback fires once and is then cleared, so a message that
 * arrives with no pending callback is ignored or logged. Coin messages become OfferData tied to
 * the static _driver, which SpendRewardCoins later uses to spend them.
 */
using System;
using UnityEngine;

using Valbezo;

public class ValbezoGartaroAdsAndroidManager : MonoBehaviour {
	public static  Valbezo.GartaroAdsAndroid _driver;
	public static Action<bool> _callbackShowInterstitial;
	public static Action<bool> _callbackCacheInterstitial;

    public static Action<bool> _callbackToCheckCoins;
    public static Action<OfferData> _currentOfferwallCoinsReceived;

    private void OnShowInterstitial(string status) {

        ValbezoDebug.Log("[Ads] GartaroAds.OnShowInterstitial returned: " + status);

        if (_callbackShowInterstitial != null)
        {
            // Only the exact status "success" counts as true; any other value is a failure.
            bool result = status == "success";
            _callbackShowInterstitial(result);
            _callbackShowInterstitial = null;
        }
    }

    private void OnCacheInterstitial(string status) {
        ValbezoDebug.Log("[Ads] GartaroAds.OnCacheInterstitial returned: " + status);

        if (_callbackCacheInterstitial != null)
        {
            bool result = status == "success";
            _callbackCacheInterstitial(result);
            _callbackCacheInterstitial = null;
        }
    }

    // Callback and error from the plugin
    public void OnOfferwallCoinsReceived(string sSDKAndAmount)
    {
        ValbezoDebug.Log("OnOfferwallCoinsReceived(" + sSDKAndAmount + ")");

        int amount = 0;

        // Expects "SDK/amount"; the SDK part becomes the OfferData context. If the amount does not
        // parse, TryParse leaves 0, and Ads drops zero results.
        string[] parts = sSDKAndAmount.Split('/');
        string sSDK = parts[0];
        int.TryParse(parts[1], out amount);

        if (_currentOfferwallCoinsReceived != null)
        {
            _currentOfferwallCoinsReceived(new OfferData(amount, "", _driver, sSDK));
            _currentOfferwallCoinsReceived = null;
        }
        else
        {
            ValbezoDebug.LogError("OnOfferwallCoinsReceived: no listener");
        }
    }

    public void OnOfferwallCoinsError(string sError)
    {
        ValbezoDebug.Log("OnOfferwallCoinsError(" + sError + ")");
        if (_currentOfferwallCoinsReceived != null)
        {
            _currentOfferwallCoinsReceived(new OfferData(0, sError, _driver, ""));
            _currentOfferwallCoinsReceived = null;
        }
    }

    /// <summary>
    /// When the app resumes, the pending coin-check callback fires once with true.
    /// </summary>
    void OnApplicationPause(bool bPause)
    {
        if (bPause == false && _callbackToCheckCoins != null)
        {
            _callbackToCheckCoins(true);
            _callbackToCheckCoins = null;
        }
    }
}
