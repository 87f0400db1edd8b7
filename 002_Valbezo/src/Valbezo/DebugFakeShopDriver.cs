/*
 * The debug store, used when valbezo.shop.useDebugFakeShop is true: no plug-in, answers at once.
 * It does not hand out paid content for free: it answers like a store where the player cancels
 * (CANCEL), unless the test-only switch Paid is set, and a restore restores nothing.
 */
using System;

namespace Valbezo
{
	public class DebugFakeShopDriver : ShopDriver
	{
		/// <summary>
		/// Set only by test code: purchases answer SUCCESS.
		/// </summary>
		public static bool Paid = false;

		private const string _debugPrice = "0.99 (debug)";

		public bool Initialize(Action<string> callBackOneItem)
		{
			ValbezoDebug.Log("[DebugFakeShopDriver] Initialized.");
			return true;
		}

		public bool BuyItem(string inAppName, Action<string, Shop.EPurchaseResult> callBack)
		{
			Shop.EPurchaseResult result = Paid ? Shop.EPurchaseResult.SUCCESS : Shop.EPurchaseResult.CANCEL;
			ValbezoDebug.Log("[DebugFakeShopDriver] BuyItem " + inAppName + " -> " + result);
			if (callBack != null)
			{
				callBack(inAppName, result);
			}
			return true;
		}

		public string GetItemPriceAsString(string inAppName)
		{
			return _debugPrice;
		}

		public void RestoreItems(Action<string> callBackOneItem, Action callBackFinished)
		{
			ValbezoDebug.Log("[DebugFakeShopDriver] RestoreItems -> nothing to restore");
			if (callBackFinished != null)
			{
				callBackFinished();
			}
		}

		public bool CanRestoreItems
		{
			get { return true; }
		}
	}
}
