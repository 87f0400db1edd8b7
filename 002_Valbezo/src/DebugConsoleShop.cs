/*
 * Provides debug-console commands for exercising the shop. Each command takes an object[] args and
 * reads args[0] where it needs an item id or an amount. Initialize subscribes OnPurchaseCompleted
 * to the facade's completion event, so purchase results reach the log. ShopBuy calls Initialize
 * first, so the result of the first purchase is already logged. OnDestroy removes that
 * subscription.
 */
using Valbezo;
using UnityEngine;
using System.Collections.Generic;

public class DebugConsoleShop : MonoBehaviour, IDebugConsoleModule
{
  public string NameAsCategory { get { return "Shop"; } }
  public bool RelevantAsCategory() { return true; }
  public List<string> GetCommands() { return new List<string>(); }

  private bool _isInitialize = false;
  public bool IsInitialize { 
    get { 
      return _isInitialize; 
    }
    private set {
      _isInitialize = value;
    }
  }

  /// <summary>
  /// The IsInitialize flag keeps the handler from being added twice, which would log each
  /// completion twice.
  /// </summary>
  public void Initialize()
  {
    if (!IsInitialize) {
      PrivateShopInternalFacade.Instance.PurchaseCompletedInternal += OnPurchaseCompleted;
      IsInitialize = true;
    }
  }

  public void OnDestroy()
  {
    PrivateShopInternalFacade.Instance.PurchaseCompletedInternal -= OnPurchaseCompleted;
  }

  public void OnPurchaseCompleted(string sItemId, Shop.EPurchaseResult eResult)
  {
    ValbezoDebug.Log("[DebugConsoleShop] Item " + sItemId + " purchase has completed with result: " + eResult);
  }

  public void ShopInit(object[] args)
  {
    bool isInitialized = Shop.Instance.Init();
    ValbezoDebug.Log("Shop.Init() returned: " + isInitialized);
  }

  /// <summary>
  /// Subscribing before the purchase starts makes sure the completion callback is caught. args[0]
  /// is read as a string, and a non-string value gives a null id.
  /// </summary>
  public void ShopBuy(object[] args)
  {
    Initialize();

    if (args.Length > 0)
    {
      string itemId = args[0] as string;
      bool startedToBuy = PrivateShopInternalFacade.Instance.BuyItem(itemId);
      ValbezoDebug.Log("Shop.BuyItem() returned: " + startedToBuy);
    }
    else
      ValbezoDebug.LogError("Not enough args");
  }

  /// <summary>
  /// Expects args[0] to be a boxed long. It is narrowed to int before Give, so amounts outside the
  /// int range change value in the unchecked conversion.
  /// </summary>
  public void FreeMoneyShop(object[] args)
  {
    if (args.Length > 0)
    {
      // The currency is treated as an ordinary game item, looked up by the shop's money name.
      string moneyItemID = Shop.Instance.MoneyName;
      GameItem moneyItem = Shop.Instance.GetGameItem(moneyItemID);
      long? num = args[0] as long?;
      int numberOfMoneyToGive = (int)num.Value;
      bool success = moneyItem.Give(numberOfMoneyToGive);
      ValbezoDebug.Log("Shop.FreeMoney() returned: " + success + " for " + num.Value);
    }
    else
      ValbezoDebug.LogError("Not enough args");
  }

  public void ShopGetItemPrice(object[] args)
  {
    if (args.Length > 0)
    {
      string itemId = args[0] as string;
      string price = PrivateShopInternalFacade.Instance.GetItemPriceAsString(itemId);
      ValbezoDebug.Log("Shop.GetItemPriceAsString() returned: " + price);
    }
    else
      ValbezoDebug.LogError("Not enough args");
  }

  public void ShopIsEnabled(object[] args)
  {
    bool enabled = PrivateShopInternalFacade.Instance.Enabled;
    ValbezoDebug.Log("Shop.IsEnabled() returned: " + enabled);
  }

  public void RestoreItems(object[] args)
  {
    PrivateShopInternalFacade.Instance.RestoreItems();
  }

  /// <summary>
  /// Gives exactly one unit of the item named by args[0].
  /// </summary>
  public void ShopGiveItem(object[] args)
  {
    if (args.Length > 0)
    {
      string itemId = args[0] as string;
      GameItem item = Shop.Instance.GetGameItem(itemId);
      item.Give(1);
    }
    else
      ValbezoDebug.LogError("Not enough args");
  }
}
