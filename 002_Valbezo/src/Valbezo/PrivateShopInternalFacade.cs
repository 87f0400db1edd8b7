using UnityEngine;
using System;

namespace Valbezo
{
	/// <summary>
	/// This class allows to manage our in-game shop, and transaction bewteen in-game currencies
	/// and in-store currencies, thru the platform's native shop interface.
	/// </summary>
	/// <remarks>
	/// Due to historical reasons and also the fact that Shop.cs is a COMPLETE mess, most internal shop mechanisms will be here,
	/// while public methods will be kept in Shop.cs.
	/// This facade should ONLY be manipulated by Shop.cs, other classes are not allowed to touch it directly.
	/// </remarks>
	class PrivateShopInternalFacade
	{
		/// <summary>
		/// Raised once per purchase attempt with the game in-app name, never the driver name,
		/// including immediate failures reported from BuyItem itself.
		/// </summary>
		public event System.Action<string, Shop.EPurchaseResult> PurchaseCompletedInternal;
		public static event System.Action RestoreNonConsumablesHasFinishedInternal;
		private static PrivateShopInternalFacade _instance = null;
		
		//Internal shop driver, allows interfacing with platform's native ingame shop
		private ShopDriver _driver;
		
		/// <summary>
		/// Fixed at construction: true only when one of the three drivers was chosen; Init failing
		/// does not clear it.
		/// </summary>
		private bool _enabled;
		/// <summary>
		/// Guards against overlapping purchases; set in BuyItem and cleared in OnPurchaseCompleted
		/// or when the driver refuses the purchase.
		/// </summary>
		private bool _buying;
		
		/// <summary>
		/// Maps driver in-app names back to game names so driver callbacks can be resolved; filled
		/// lazily by GetRealInAppName, first mapping wins.
		/// </summary>
		private System.Collections.Generic.Dictionary<string, string> _driverInAppNameToGameInAppName = 
			new System.Collections.Generic.Dictionary<string, string>();
		
		#region Singleton

		private PrivateShopInternalFacade()
		{
			//Check the build setting we are using and instantiate the right shop driver
			_driver = null;
			
			// Order matters: the debug fake shop overrides any enabled platform plugin, and the
			// billing hub wins over Google Play if both are enabled. With none, the driver stays
			// null and the shop is disabled.
			if(BuildConfigVariables.Instance.GetVariableAsBool("valbezo.shop.useDebugFakeShop") == true)
			{
				ValbezoDebug.Log("[Shop] Will use DebugFakeShopDriver");
				_driver = new DebugFakeShopDriver();
			}
			else if(PlatformBridge.Instance.IsPluginEnabled("valbezo.billinghub"))
			{
				ValbezoDebug.Log("[Shop] Will use BillingHubShop");
				_driver = new ShopDriverAndroidBillingHub();
			}
			else if(PlatformBridge.Instance.IsPluginEnabled("valbezo.googleinappbilling"))
			{
				ValbezoDebug.Log("[Shop] Will use ShopDriverAndroidGooglePlay");
				_driver = new ShopDriverAndroidGooglePlay();
			}

			_enabled = _driver != null;
			_buying = false;
		}
		
		/// <summary>
		/// Grant access to facade for Shop.cs
		/// </summary>
		public static PrivateShopInternalFacade Instance
		{
			get
			{
				if (_instance==null)
				{
					// Lazy creation is not locked, so the first access should come from the main
					// thread.
					_instance = new PrivateShopInternalFacade();
				}

				return _instance;
			}
		}
		#endregion

		public bool Init()
		{
			// The restore callback is handed over at initialisation too, so the driver may report
			// restored items without an explicit RestoreItems call.
			return (_driver != null) && _driver.Initialize(OnRestoreItem);
		}

		/// <summary>
		/// Tells whether we are currently buying
		/// </summary>
		
		public bool Buying
		{
			get { return _buying; }
		}

		public bool Enabled
		{
			get { return _enabled; }
		}

		/// <summary>
		/// Return real in-app name as it was specified in the local config, 
		/// or the game in-app name if no local config for such item exists
		/// </summary>
		
		private string GetRealInAppName(string inAppName)
		{
			string _realInAppName;
			string keyName = "valbezo.shop.iap."+inAppName;

			if(BuildConfigVariables.Instance.ContainsVariable(keyName))
			{
				_realInAppName = BuildConfigVariables.Instance.GetVariable(keyName);
			}
			else
			{
				_realInAppName = inAppName;
			}

			//Check whether we already used that
			if(_driverInAppNameToGameInAppName.ContainsKey(_realInAppName) == false)
			{
				// A driver name shared by several game names keeps only the first game name seen,
				// so restores of that item resolve to it.
				_driverInAppNameToGameInAppName.Add(_realInAppName, inAppName);
			}
			
			return _realInAppName;
		}
		
		/// <summary>
		/// Return the real game in-app name, regardless of local config, based on the actual driver in-app name. 
		/// This basically works as the opposite to GetRealInAppName, which returns the driver in-app name based on the game one.
		/// </summary>
		
		private string GetGameInAppName(string driverInAppName)
		{
			if(_driverInAppNameToGameInAppName.ContainsKey(driverInAppName))
			{
				return _driverInAppNameToGameInAppName[driverInAppName];
			}
			else
			{
				return driverInAppName;
			}
		}
		
		/// <summary>
		/// Buys an in-storeapp or a game item to another item owned in-game,
		/// </summary>
		/// <param name='inAppName'>
		/// In app name.
		/// </param>
		
		public bool BuyItem(string inAppName)
		{
			// Called before the busy check so the reverse mapping exists before any driver
			// callback arrives.
			string realInAppName = GetRealInAppName(inAppName);
			
			if(_buying)
			{
				//Because we can't buy several in-store items at the same time
				OnPurchaseCompleted(inAppName, Shop.EPurchaseResult.FAILED);
				return false;
			}
			
			_buying = true;
			
			// The driver's reported name is ignored; the callback reports the game name captured
			// here.
			bool bBought = (_driver != null) && _driver.BuyItem(realInAppName, ((InAppNameResult, result) =>
			{
				OnPurchaseCompleted(inAppName, result);
			}));
			
			if(!bBought)
			{
				// Reports failure, which already clears _buying; the explicit reset below repeats
				// it.
				OnPurchaseCompleted(inAppName, Shop.EPurchaseResult.FAILED);
				_buying = false;
			}
			
			return bBought;
		}
		
		
		/// <summary>
		/// Restores the items so items with the RestoresPurchase flag can be restored.
		/// </summary>
		
		public bool RestoreItems()
		{
			if((_driver != null) && (_driver.CanRestoreItems))
			{
				_driver.RestoreItems(OnRestoreItem, OnRestoreCompleted);
				return true;
			}
			
			return false;
		}

		/// <summary>
		/// Tells whether inApps can be restored on device.
		/// </summary>
		public bool InAppsCanBeRestored
		{
			get { return (_driver != null) && (_driver.CanRestoreItems); }
		}
		
		/// <summary>
		/// Returns the real price of an item, the price some player will actually pay for buying
		/// the item
		/// </summary>
		/// <returns>
		/// A string containing the price, or empty string if hasn't been retrieved yet
		/// </returns>
		/// <param name='inAppName'>
		/// In app name.
		/// </param>
		
		public string GetItemPriceAsString(string inAppName)
		{
			if(_driver != null)
			{
				// Lookup also registers the reverse mapping as a side effect.
				inAppName = GetRealInAppName(inAppName);
				return _driver.GetItemPriceAsString(inAppName);
			}
			
			return String.Empty;
		}


		/// <summary>
		/// Called by _driver when the purchase has been completed
		/// </summary>
		
		private void OnPurchaseCompleted(string inAppName, Shop.EPurchaseResult eResult)
		{
			// Warns on every non-success result, except ALREADY_BOUGHT arriving when no purchase
			// is pending (e.g. delivered outside BuyItem), which is treated like success and only
			// checked against the shop config.
			if ((_buying || eResult != Shop.EPurchaseResult.ALREADY_BOUGHT) && 
			    (eResult != Shop.EPurchaseResult.SUCCESS))
			{
				ValbezoDebug.LogWarning("[Shop] Shop.cs OnPurchaseCompleted " + inAppName + " " + eResult);
			}
			else
			{
				//Find the game item endorsed with this purchase
				ShopEntry shopInApp = Shop.Instance.GetShopInApp(inAppName);
				if(shopInApp == null)
				{
					ValbezoDebug.LogError("[Shop] In-app " + inAppName + " does not exist!");
				}
			}

			// Always cleared, even on failure, so the next purchase can start.
			_buying = false;

			// Broadcast message
			if (PurchaseCompletedInternal != null)
			{
				PurchaseCompletedInternal(inAppName, eResult);
			}
		}
		
		/// <summary>
		/// Called by _driver after a successful items restore
		/// </summary>
		
		private void OnRestoreItem(string DriverinAppName)
		{
			string gameInAppName = GetGameInAppName(DriverinAppName);
			ShopEntry shopInApp = Shop.Instance.GetShopInApp(gameInAppName);
			if(shopInApp != null)
			{
				// Each restored item grants exactly one unit, whatever quantity the entry normally
				// gives.
				shopInApp.Give(1);
			}
			else
			{
				//If the in-app doesn't exist, it means the config file doesn't define it, which is
				//bad news for us
				ValbezoDebug.LogError("[Shop] In-app " + gameInAppName + " does not exist!");
			}
		}

		private void OnRestoreCompleted()
		{
			// The restore is completed so broadcast the message
			if (RestoreNonConsumablesHasFinishedInternal != null)
			{
				RestoreNonConsumablesHasFinishedInternal();
			}
		}

		/// <summary>
		/// Get/set the quantity of items that the player owns for the currency
		/// </summary>
		
		public int CurrentMoney
		{
			get 
			{
				GameItem money = Shop.Instance.GetGameItem(Shop.Instance.MoneyName);
				if(money != null)
				{
					return money.OwnedCount;
				}  else {
					return 0;
				}
			}
			private set
			{
				GameItem money = Shop.Instance.GetGameItem(Shop.Instance.MoneyName);
				if(money != null)
				{
					// Implemented as a delta through Give so any side effects of Give also run;
					// e.g. owned 50, set 30 gives -20.
					money.Give(value - money.OwnedCount);
				}
			}
		}

		/// <summary>
		/// Gets the current amount of currency by index.
		/// </summary>
		/// <returns>The current money amount in the passed index.</returns>
		/// <param name="moneyIndex">Index of the currency</param>
		public int GetCurrentMoney(int moneyIndex)
		{
			GameItem money = Shop.Instance.GetGameItem(Shop.Instance.GetMoneyName(moneyIndex));
			if(money != null)
			{
				return money.OwnedCount;
			}  else {
				return 0;
			}
		}

		/// <summary>
		/// Sets the amount of the given index currency.
		/// </summary>
		/// <param name="moneyIndex">Currency index.</param>
		/// <param name="amount">Amount.</param>
		public void SetCurrentMoney(int moneyIndex, int amount)
		{
			GameItem money = Shop.Instance.GetGameItem(Shop.Instance.GetMoneyName(moneyIndex));
			if(money != null)
			{
				// Same delta approach as CurrentMoney; a missing currency item is silently
				// ignored.
				money.Give(amount - money.OwnedCount);
			}
		}

		/// <summary>
		/// Spends the money.
		/// </summary>
		/// <returns><c>true</c>, if money was spent, <c>false</c> otherwise.</returns>
		/// <param name="amount">Amount.</param>
		public bool SpendMoney(int amount)
		{
			// Negative amounts pass this check and increase the balance.
			if(CurrentMoney >= amount)
			{
				CurrentMoney -= amount;
				return true;
			} else {
				return false;
			}
		}

		/// <summary>
		/// Spends the money in the given index.
		/// </summary>
		/// <returns><c>true</c>, if money was spent, <c>false</c> otherwise.</returns>
		/// <param name="amount">Amount.</param>
		/// <param name="moneyIndex">Index of the currency.</param>
		public bool SpendMoney(int amount, int moneyIndex)
		{
			int currentMoney = GetCurrentMoney(moneyIndex);
			if(currentMoney >= amount)
			{
				// Uses the value read above, so with one currency item the new balance is exactly
				// currentMoney - amount.
				SetCurrentMoney(moneyIndex, (currentMoney - amount));
				return true;
			} else {
				return false;
			}
		}
	}
}
