/*
 * Store driver over the billing hub plug-in (Java singleton com.valbezo.billinghub.BillingHubPlugin),
 * which pays through the carrier or the store. It has no restore. The answer to a payment comes
 * back as the message OnPurchaseResult to the ValbezoShopAndroidManager object.
 */
using UnityEngine;
using System;

namespace Valbezo
{
	public class ShopDriverAndroidBillingHub : ShopDriver
	{
		private const string _pluginClassName = "com.valbezo.billinghub.BillingHubPlugin";

		private AndroidJavaObject _plugin;
		private ValbezoShopAndroidManager _manager;

		/// <summary>
		/// Binds the plug-in and tells it where to answer. False when the plug-in is missing.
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
				ValbezoDebug.LogError("[ShopDriverAndroidBillingHub] No billing plug-in: " + e.Message);
				_plugin = null;
				return false;
			}

			_manager = ValbezoShopAndroidManager.GetOrCreate();

			ValbezoDebug.Log("[ShopDriverAndroidBillingHub] JNI call init");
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
			ValbezoDebug.Log("[ShopDriverAndroidBillingHub] JNI call pay " + inAppName);
			_plugin.Call("pay", inAppName);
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

		/// <summary>
		/// The hub keeps no purchase history: a restore finishes at once with nothing restored.
		/// </summary>
		public void RestoreItems(Action<string> callBackOneItem, Action callBackFinished)
		{
			if (callBackFinished != null)
			{
				callBackFinished();
			}
		}

		public bool CanRestoreItems
		{
			get { return false; }
		}
	}
}
