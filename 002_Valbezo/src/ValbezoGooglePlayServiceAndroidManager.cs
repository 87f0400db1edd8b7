/*
 * A MonoBehaviour that receives the Google Play Games plug-in's string messages (a status such as
 * "success" or "errorNotSignedIn") and turns them into the one-shot C# callbacks the driver stored
 * in its static fields. Each callback is cleared before it is called, so a non-null callback means
 * a request is running.
 */
using System;
using UnityEngine;
using Valbezo;

public class ValbezoGooglePlayServiceAndroidManager : MonoBehaviour
{
	public static UserGameCenterGooglePlayServiceAndroid _driver;
	public static Action<EUserGameCenterResult> _callbackOnSignIn = null;
	public static Action<EUserGameCenterResult> _callbackOnSubmitRanking = null;

	/// <summary>
	/// Called by name from the Java plugin when a sign-in ends.
	/// </summary>
	public void OnSignIn(string status)
	{
		ValbezoDebug.Log("[ValbezoGooglePlayServiceAndroidManager] OnSignIn(" + status + ")");
		Action<EUserGameCenterResult> callback = _callbackOnSignIn;
		_callbackOnSignIn = null;
		if (callback != null)
		{
			callback(StatusToResult(status));
		}
	}

	/// <summary>
	/// Called by name from the Java plugin when a score submission ends.
	/// </summary>
	public void OnSubmitRanking(string status)
	{
		ValbezoDebug.Log("[ValbezoGooglePlayServiceAndroidManager] OnSubmitRanking(" + status + ")");
		Action<EUserGameCenterResult> callback = _callbackOnSubmitRanking;
		_callbackOnSubmitRanking = null;
		if (callback != null)
		{
			callback(StatusToResult(status));
		}
	}

	/// <summary>
	/// Called by name from the Java plugin with "status/requestId" when a ranking page is ready.
	/// </summary>
	public void OnReadRanking(string response)
	{
		if (_driver != null)
		{
			_driver.OnReadRanking(response);
		}
	}

	private static EUserGameCenterResult StatusToResult(string status)
	{
		switch (status)
		{
			case "success":
				return EUserGameCenterResult.Success;
			case "errorNotSignedIn":
				return EUserGameCenterResult.ErrorNotSignedIn;
			case "errorNoNetworkConnection":
				return EUserGameCenterResult.ErrorNoNetworkConnection;
			case "errorInvalidLeaderboardId":
				return EUserGameCenterResult.ErrorInvalidArgs;
			default:
				return EUserGameCenterResult.ErrorUnknown;
		}
	}
}
