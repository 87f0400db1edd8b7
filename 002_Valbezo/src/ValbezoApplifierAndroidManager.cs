/*
 * Receives the Applifier plugin's string messages and turns them into the one-shot C# callbacks
 * the driver stored in its static fields. Each callback is cleared before its call.
 */
using UnityEngine;

public class ValbezoApplifierAndroidManager : MonoBehaviour
{
	/// <summary>
	/// The driver sets these static fields; the plug-in's messages to this component read them.
	/// Each callback serves one answer only.
	/// </summary>
	public static Valbezo.ApplifierAndroid _driver;
	public static System.Action<bool> _callbackCacheOffer;
	public static System.Action<bool> _callbackShowOffer;
	public static System.Action<Valbezo.OfferData> _currentOfferwallCoinsReceived;

	public void OnCacheOffer(string status)
	{
		ValbezoDebug.Log("[Ads] Applifier.OnCacheOffer(" + status + ")");
		if (_callbackCacheOffer != null)
		{
			// The field is cleared before the call, so the callback can register a new one for the
			// next request without it being wiped. A repeated message then finds nothing to call.
			System.Action<bool> callback = _callbackCacheOffer;
			_callbackCacheOffer = null;
			// Only the exact text "success" counts as true; any other status, empty included,
			// gives false.
			callback(status == "success");
		}
	}

	public void OnShowOffer(string status)
	{
		ValbezoDebug.Log("[Ads] Applifier.OnShowOffer(" + status + ")");
		if (_callbackShowOffer != null)
		{
			System.Action<bool> callback = _callbackShowOffer;
			_callbackShowOffer = null;
			callback(status == "success");
		}
	}

	/// <summary>
	/// Expects "SDK/amount"; the SDK part becomes the OfferData context.
	/// </summary>
	public void OnOfferwallCoinsReceived(string sSDKAndAmount)
	{
		ValbezoDebug.Log("[Ads] Applifier.OnOfferwallCoinsReceived(" + sSDKAndAmount + ")");
		int amount = 0;
		// For example, "abc/25" gives context "abc" and amount 25. Text with no slash keeps amount
		// 0 and becomes the whole context. An amount that is not a number also stays 0.
		string[] parts = sSDKAndAmount.Split('/');
		if (parts.Length > 1)
		{
			int.TryParse(parts[1], out amount);
		}
		if (_currentOfferwallCoinsReceived != null)
		{
			System.Action<Valbezo.OfferData> callback = _currentOfferwallCoinsReceived;
			_currentOfferwallCoinsReceived = null;
			callback(new Valbezo.OfferData(amount, string.Empty, _driver, parts[0]));
		}
		else
		{
			// Coins that arrive while nobody listens are only logged; they are not kept for a
			// later listener.
			ValbezoDebug.LogError("[Ads] Applifier.OnOfferwallCoinsReceived: no listener");
		}
	}

	public void OnOfferwallCoinsError(string sError)
	{
		ValbezoDebug.Log("[Ads] Applifier.OnOfferwallCoinsError(" + sError + ")");
		if (_currentOfferwallCoinsReceived != null)
		{
			System.Action<Valbezo.OfferData> callback = _currentOfferwallCoinsReceived;
			_currentOfferwallCoinsReceived = null;
			callback(new Valbezo.OfferData(0, sError, _driver, string.Empty));
		}
	}
}
