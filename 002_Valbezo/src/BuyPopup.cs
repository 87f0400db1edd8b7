/*
 * Purchase popup. Args are: [0] the shop entry name (required), [1] an optional Action<bool>
 * callback and [2] an optional bool? that starts buying at once. It pushes the entry to every
 * child shop displayer and initializes the PurchaseDisplayer. It records success from the purchase
 * or restore callbacks and reports that to the callback when the popup exits.
 */
using Valbezo;
using UnityEngine;
using System;

[RequireComponent(typeof(PurchaseDisplayer))]
public class BuyPopup : AbstractValbezoPopup
{
	private System.Action<bool>							_callback;

	private bool										_buyResult;

	public override void ShowPopup(object[] args)
	{
		// Defaults to false. A missing or non-bool third argument gives false or null, and neither
		// equals true.
		System.Nullable<bool> buyNow = false;
		if (args == null || args.Length < 1)
		{
			ValbezoDebug.LogError("[InAppPopUp] Need shop entry name!");
			OnFinish();
			return;
		}

		string shopName = args[0] as string;
		if (shopName == null)
		{
			ValbezoDebug.LogError("[InAppPopUp] shop entry name is null!");
			OnFinish();
			return;
		}
		
		ShopEntry shopEntry = Shop.Instance.GetShopInApp(shopName);
		if ( shopEntry == null )
		{
			ValbezoDebug.LogError("[InAppPopUp] shop entry \""+shopName+"\" does not exist!");
			OnFinish();
			return;
		}

		if (args.Length >= 2)
		{
			_callback = args[1] as System.Action<bool>;
		}

		if (args.Length >= 3)
		{
			buyNow = args[2] as System.Nullable<bool>;
		}

		// Cleared on each show, so a reused popup does not report an earlier result.
		_buyResult = false;

		foreach(AbstractShopDisplayer shopDisplayer in GetComponentsInChildren<AbstractShopDisplayer>())
		{
			shopDisplayer.SetShopEntry(shopEntry);
		}
		// Displayers must be filled before Init so that the entry is already set when buying
		// starts.
		GetComponent<PurchaseDisplayer>().Init(OnPurchaseCompleted, OnRestoreCompleted, null, true);
		if(buyNow == true)
		{
			GetComponent<PurchaseDisplayer>().OnBuy();
		}
	}

	public override void OnBackActionCalled()
	{
		// Back is ignored while a purchase is in progress, so the callback never fires
		// mid-purchase.
		if (!GetComponent<PurchaseDisplayer>().Purchasing)
		{
			ExitPopup();
		}
	}

	private void OnPurchaseCompleted(bool success)
	{
		_buyResult = success;
	}

	private void OnRestoreCompleted()
	{
		// A completed restore counts as a successful buy.
		_buyResult = true;
	}

	private void OnrestoreCompleted()
	{
		_buyResult = true;
	}

	private void ExitPopup()
	{
		if (_callback != null)
		{
			_callback(_buyResult);
		}

		OnFinish();
	}
}
