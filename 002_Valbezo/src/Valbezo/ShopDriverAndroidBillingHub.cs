/*
 * Store driver over the billing hub plug-in (Java singleton com.valbezo.billinghub.BillingHubPlugin),
 * which pays through the carrier or the store. It has no restore. The answer to a payment comes
 * back as the message OnPurchaseResult to the ValbezoShopAndroidManager object.
 */
using System;

namespace Valbezo
{
	public class ShopDriverAndroidBillingHub : ShopDriverAndroidPlugin, ShopDriver
	{
		public ShopDriverAndroidBillingHub() : base("com.valbezo.billinghub.BillingHubPlugin", "pay")
		{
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
