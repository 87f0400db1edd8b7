/*
 * Store back end contract: initialize with a per-item callback, buy by in-app name with a result
 * callback, read price strings, and restore items where CanRestoreItems allows.
 */
using System;

namespace Valbezo
{
    public interface ShopDriver
    {
        bool Initialize(Action<string> callBackOneItem);

        bool BuyItem(string inAppName, Action<string, Shop.EPurchaseResult> callBack);
        string GetItemPriceAsString(string inAppName);
        void RestoreItems(Action<string> callBackOneItem, Action callBackFinished);

        bool CanRestoreItems { get; }
    }
}
