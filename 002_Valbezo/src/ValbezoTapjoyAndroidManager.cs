#if UNITY_ANDROID
using Valbezo;
using UnityEngine;
using System;

public class ValbezoTapjoyAndroidManager : MonoBehaviour
{
	public static Action<bool>      _callbackToCheckCoins;
	public static Action<OfferData> _currentOfferwallCoinsReceived;
	public static TapjoyAndroid	_driver;
	
	public void OnOfferwallCoinsReceived(string sSDKAndAmount)
	{
		ValbezoDebug.Log ("OnOfferwallCoinsReceived("+sSDKAndAmount+")");
		int amount=0;
		string[] parts=sSDKAndAmount.Split ('/');
		string adsSDK=parts[0];
		int.TryParse(parts[1], out amount);
		if (_currentOfferwallCoinsReceived != null)
		{
			_currentOfferwallCoinsReceived (new OfferData(amount,string.Empty,_driver, adsSDK));
			_currentOfferwallCoinsReceived=null;
		} else
		{
				ValbezoDebug.LogError ("OnOfferwallCoinsReceived: no listener");
		}
	}
	
	public void OnOfferwallCoinsError(string sError)
	{
		ValbezoDebug.Log ("OnOfferwallCoinsError("+sError+")");
		if (_currentOfferwallCoinsReceived != null)
		{
			_currentOfferwallCoinsReceived (new OfferData(0, sError, _driver, string.Empty));
			_currentOfferwallCoinsReceived=null;				
		}
	}
	private void OnApplicationPause(bool bPause)
	{
			if (!bPause && _callbackToCheckCoins != null) {
				_callbackToCheckCoins (true);
				_callbackToCheckCoins=null;		
			}
	}
}
#endif
