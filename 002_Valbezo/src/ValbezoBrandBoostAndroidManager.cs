/*
 * Receives the BrandBoost plugin's message at the end of an offer and hands its text to the
 * one-shot callback the driver stored.
 */
using UnityEngine;

public class ValbezoBrandBoostAndroidManager : MonoBehaviour
{
	public static System.Action<string> _callbackOfferEnded;

	public void OnOfferEnded(string result)
	{
		ValbezoDebug.Log("[Ads] BrandBoost.OnOfferEnded(" + result + ")");
		if (_callbackOfferEnded != null)
		{
			System.Action<string> callback = _callbackOfferEnded;
			_callbackOfferEnded = null;
			callback(result);
		}
	}
}
