/*
 * Drives the BrandBoost plugin's sponsored offer. It is no offer provider: Ads reaches it only
 * through ShowBrandBoostOffer and IsBrandBoostOfferAvailable. The plugin reports the end of the
 * offer through the persistent manager object, with a text that goes to the caller unchanged.
 */
using System;
using UnityEngine;

namespace Valbezo
{
	public class BrandBoostAndroid
	{
		private AndroidJavaObject _javaInstance;
		private GameObject _gameObject;
		private static string _gameObjectName = "ValbezoBrandBoostAndroidManager";

		public BrandBoostAndroid()
		{
			using (var pluginClass = new AndroidJavaClass("com.valbezo.brandboost.BrandBoostPlugin"))
			{
				_javaInstance = pluginClass.CallStatic<AndroidJavaObject>("instance");
			}

			_gameObject = new GameObject(_gameObjectName);
			_gameObject.AddComponent<ValbezoBrandBoostAndroidManager>();
			GameObject.DontDestroyOnLoad(_gameObject);

			if (_javaInstance != null)
			{
				_javaInstance.Call("initialize");
			}
		}

		/// <summary>
		/// Shows the offer; the completion gets the plugin's result text when the offer ends.
		/// </summary>
		public void ShowAndCheckOffer(Action<string> completionAction)
		{
			if (_javaInstance != null)
			{
				ValbezoDebug.Log("[BrandBoost] JNI call showOffer");
				ValbezoBrandBoostAndroidManager._callbackOfferEnded = completionAction;
				_javaInstance.Call("showOffer");
			}
		}

		public bool IsOfferAvailable()
		{
			if (_javaInstance != null)
			{
				ValbezoDebug.Log("[BrandBoost] JNI call isOfferAvailable");
				return _javaInstance.Call<bool>("isOfferAvailable");
			}
			return false;
		}
	}
}
