/*
 * Shop screen that reports a shop display on entry and shows the restore button only when
 * purchases can be restored. A restore runs in two steps: OnRestorePurchases locks the UI and
 * subscribes to the finished event, then OnRestoreFinished unlocks, unsubscribes and refreshes the
 * list.
 */
using Valbezo;
using System;
using UnityEngine;

public class HUDShopOceanRun : HUDShop
{
	[SerializeField]
	private UIButton _restoreButton = null;

	[SerializeField]
	private GameObject _processing = null;

    [SerializeField]
    private UIGrid _gridItems = null;

    [SerializeField]
    private BuyPopup _popupBuy = null;

	protected override void OnEnterStage()
	{   
        HighLevelGameFlow.AnalyticsInAppDisplayShop();

		base.OnEnterStage();
		if(_processing != null)
		{
			NGUITools.SetActive(_processing, false);
		}
		if(_restoreButton != null)
		{
			NGUITools.SetActive(_restoreButton.gameObject, Shop.Instance.InAppsCanBeRestored);
		}
	}

	private void OnRestorePurchases()
	{
		RestoreInProgress(true);
		// Subscribing before starting the restore means a completion raised during the call is
		// still received.
		Shop.Instance.RestoreNonConsumablesHasFinished += OnRestoreFinished;
		Shop.Instance.RestoreNonConsumable();
	}

	private void OnRestoreFinished()
	{
		RestoreInProgress(false);
		// Removing the handler keeps a later restore from calling this twice.
		Shop.Instance.RestoreNonConsumablesHasFinished -= OnRestoreFinished;

		RefreshMenu();
	}

	private void RestoreInProgress(bool restoring)
	{
		if(_restoreButton != null)
		{
			_restoreButton.isEnabled = !restoring;
			_restoreButton.collider.enabled = !restoring;
		}
		if(_processing != null)
		{
			NGUITools.SetActive(_processing, restoring);
		}
		// Hides every buy button under the grid while restoring and shows them again afterwards.
		foreach(UIDragScrollView dragScroll in _gridItems.GetComponentsInChildren<UIDragScrollView>())
		{
			foreach(BuyItemInfoDisplayer infoDisplayer in dragScroll.GetComponentsInChildren<BuyItemInfoDisplayer>())
			{
				infoDisplayer.ButtonBuy.SetActive(!restoring);
			}
		}
	}

	protected override bool InitContentAtIndex(int index, GameObject content)
	{
		// Indices past the available entries return false before any button is set up.
		if(index >= _availableShopEntries.Count)
		{
			return false;
		}
				
		foreach(DirectBuyButton directBuyButton in content.GetComponentsInChildren<DirectBuyButton>())
		{
			directBuyButton.SetShop(this);
		}		
		return base.InitContentAtIndex(index, content);
	}

    public void BuyShopEntry(string shopEntryName)
    {
        // With no buy popup assigned, the request does nothing.
        if(_popupBuy != null)
        {
            NotificationsManager.AskForPopup(_popupBuy, new object[]{shopEntryName, false, true});
        }
    }
}
