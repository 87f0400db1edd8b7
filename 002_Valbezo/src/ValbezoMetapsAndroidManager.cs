/*
 * A MonoBehaviour that receives the native offer plugin's string messages and turns them into the
 * one-shot C# callbacks the driver stored in its static fields. Each callback is cleared after its
 * first call.
 */
using UnityEngine;

public class ValbezoMetapsAndroidManager : MonoBehaviour 
{
	public static Valbezo.MetapsAndroid _driver;
	public static System.Action<bool> _callbackCacheOffer = null;
	public static System.Action<bool> _callbackShowOffer = null;
	public static System.Action<Valbezo.OfferData> _currentOfferwallCoinsReceived  = null;
	
	public void OnCacheOffer(string status)
	{
		ValbezoDebug.Log("OnCacheOffer(" + status + ")");
		
		if (_callbackCacheOffer != null)
		{
			// Any status other than the exact text "success" is reported as false.
			bool success = (status == "success");
			_callbackCacheOffer(success);
			_callbackCacheOffer = null;
		}
	}
	
	public void OnShowOffer(string status)
	{
		ValbezoDebug.Log("OnShowOffer(" + status + ")");
		
		if (_callbackShowOffer != null)
		{
			bool success = (status == "success");
			_callbackShowOffer(success);
			_callbackShowOffer = null;
		}
	}
	
	public void OnOfferwallCoinsReceived(string sSDKAndAmount)
	{
		ValbezoDebug.Log("OnOfferwallCoinsReceived(" + sSDKAndAmount + ")");
		int iAmount = 0;
		// The message must look like "name/amount", for example "abc/120", which gives "abc" and
		// 120; without a slash, the index below throws.
		string[] sSDKAndAmountTokenize = sSDKAndAmount.Split('/');
		string sSDK = sSDKAndAmountTokenize[0];
		// A non-numeric amount leaves 0, which is still delivered to the listener.
		int.TryParse(sSDKAndAmountTokenize[1],out iAmount);
		if (_currentOfferwallCoinsReceived != null) 
		{
			// The name token fills OfferData's last slot, the place where the other provider puts
			// a reward id.
			_currentOfferwallCoinsReceived(new Valbezo.OfferData(iAmount,string.Empty, _driver, sSDK));
			_currentOfferwallCoinsReceived = null;
		} 
		else 
		{
			ValbezoDebug.LogError("OnOfferwallCoinsReceived: no listener");
		}
	}
}
