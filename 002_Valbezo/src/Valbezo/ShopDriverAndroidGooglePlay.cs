/*
 * Store driver over the Google Play in-app billing plug-in (Java singleton
 * com.valbezo.googleinappbilling.BillingGooglePlayPlugin). Calls go out through JNI; the answers
 * come back as messages to the ValbezoShopAndroidManager object: OnPurchaseResult,
 * OnItemRestored, OnRestoreFinished.
 */
using UnityEngine;
using System;

namespace Valbezo
{
	public class ShopDriverAndroidGooglePlay : ShopDriver
	{
		private const string _pluginClassName = "com.valbezo.googleinappbilling.BillingGooglePlayPlugin";

		private AndroidJavaObject _plugin;
		private ValbezoShopAndroidManager _manager;

		/// <summary>
		/// Binds the plug-in and tells it where to answer. Items the store reports as owned come
		/// back through callBackOneItem. False when the plug-in is missing.
		/// </summary>
		public bool Initialize(Action<string> callBackOneItem)
		{
			try
			{
				using (AndroidJavaClass pluginClass = new AndroidJavaClass(_pluginClassName))
				{
					_plugin = pluginClass.CallStatic<AndroidJavaObject>("instance");
				}
			}
			catch (Exception e)
			{
				ValbezoDebug.LogError("[ShopDriverAndroidGooglePlay] No billing plug-in: " + e.Message);
				_plugin = null;
				return false;
			}

			_manager = ValbezoShopAndroidManager.GetOrCreate();
			_manager.onItemRestored = callBackOneItem;

			ValbezoDebug.Log("[ShopDriverAndroidGooglePlay] JNI call init");
			_plugin.Call("init", _manager.gameObject.name);
			return true;
		}

		public bool BuyItem(string inAppName, Action<string, Shop.EPurchaseResult> callBack)
		{
			if (_plugin == null)
			{
				return false;
			}

			_manager.onPurchaseResult = callBack;
			ValbezoDebug.Log("[ShopDriverAndroidGooglePlay] JNI call purchase " + inAppName);
			_plugin.Call("purchase", inAppName);
			return true;
		}

		public string GetItemPriceAsString(string inAppName)
		{
			if (_plugin == null)
			{
				return string.Empty;
			}
			return _plugin.Call<string>("getPrice", inAppName);
		}

		public void RestoreItems(Action<string> callBackOneItem, Action callBackFinished)
		{
			if (_plugin == null)
			{
				if (callBackFinished != null)
				{
					callBackFinished();
				}
				return;
			}

			_manager.onItemRestored = callBackOneItem;
			_manager.onRestoreFinished = callBackFinished;
			ValbezoDebug.Log("[ShopDriverAndroidGooglePlay] JNI call restorePurchases");
			_plugin.Call("restorePurchases");
		}

		public bool CanRestoreItems
		{
			get { return _plugin != null; }
		}
	}
}
