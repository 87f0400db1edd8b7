/*
 * Store driver over the Google Play in-app billing plug-in (Java singleton
 * com.valbezo.googleinappbilling.BillingGooglePlayPlugin). Calls go out through JNI; the answers
 * come back as messages to the ValbezoShopAndroidManager object: OnPurchaseResult,
 * OnItemRestored, OnRestoreFinished.
 */
using System;

namespace Valbezo
{
	public class ShopDriverAndroidGooglePlay : ShopDriverAndroidPlugin, ShopDriver
	{
		public ShopDriverAndroidGooglePlay() : base("com.valbezo.googleinappbilling.BillingGooglePlayPlugin", "purchase")
		{
		}

		/// <summary>
		/// Items the store reports as owned come back through callBackOneItem.
		/// </summary>
		protected override void OnManagerBound(Action<string> callBackOneItem)
		{
			_manager.onItemRestored = callBackOneItem;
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
