/*
 * What the Android store drivers share: a billing plug-in reached by JNI (a Java singleton given by
 * its static "instance"), told at start which object answers (ValbezoShopAndroidManager), buying
 * through the plug-in call the driver names and reading prices from "getPrice". Logs carry the
 * driver's class name.
 */
using UnityEngine;
using System;

namespace Valbezo
{
	public abstract class ShopDriverAndroidPlugin
	{
		private readonly string _pluginClassName;
		private readonly string _purchaseCall;

		protected AndroidJavaObject _plugin;
		protected ValbezoShopAndroidManager _manager;

		protected ShopDriverAndroidPlugin(string pluginClassName, string purchaseCall)
		{
			_pluginClassName = pluginClassName;
			_purchaseCall = purchaseCall;
		}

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
				ValbezoDebug.LogError("[" + GetType().Name + "] No billing plug-in: " + e.Message);
				_plugin = null;
				return false;
			}

			_manager = ValbezoShopAndroidManager.GetOrCreate();
			OnManagerBound(callBackOneItem);

			ValbezoDebug.Log("[" + GetType().Name + "] JNI call init");
			_plugin.Call("init", _manager.gameObject.name);
			return true;
		}

		/// <summary>The manager is known and the plug-in not yet told: the driver may hook its answers.</summary>
		protected virtual void OnManagerBound(Action<string> callBackOneItem)
		{
		}

		public bool BuyItem(string inAppName, Action<string, Shop.EPurchaseResult> callBack)
		{
			if (_plugin == null)
			{
				return false;
			}

			_manager.onPurchaseResult = callBack;
			ValbezoDebug.Log("[" + GetType().Name + "] JNI call " + _purchaseCall + " " + inAppName);
			_plugin.Call(_purchaseCall, inAppName);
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
	}
}
