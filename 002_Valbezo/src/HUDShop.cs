/*
 * Lists the shop entries that carry a configured tag, filtered and ordered by that tag's integer
 * value. The list is rebuilt whenever a purchase completes or live variables update. RefreshMenu
 * unsubscribes from the previous entries, rebuilds the list and subscribes again before calling
 * the base refresh. OnLeaveStage drops the live-variables handler and every purchase subscription.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class HUDShop : SlidableMenuStage
{
	[SerializeField] private string _shopTag = "AppearsInShopMenu";
	
	protected List<Valbezo.ShopEntry> _availableShopEntries = new List<Valbezo.ShopEntry>();
	
	protected override void OnEnterStage ()
	{
		base.OnEnterStage ();
		
		Valbezo.LiveVariablesSystem.Instance.OnLiveVariablesUpdated += OnPromoUpdated;
	}
	
	protected override void OnLeaveStage ()
	{
		Valbezo.LiveVariablesSystem.Instance.OnLiveVariablesUpdated -= OnPromoUpdated;

		UnRegister();
		base.OnLeaveStage ();
	}
	
	private void Register()
	{
		foreach(Valbezo.ShopEntry shopEntry in _availableShopEntries)
		{
			shopEntry.PurchaseCompleted += AnItemAsBeenPurchased;
		}
	}
	
	private void UnRegister()
	{
		foreach(Valbezo.ShopEntry shopEntry in _availableShopEntries)
		{
			shopEntry.PurchaseCompleted -= AnItemAsBeenPurchased;
		}
		_availableShopEntries.Clear();
	}
	
	private void AnItemAsBeenPurchased(string inAppName, Valbezo.Shop.EPurchaseResult result)
	{
		RefreshMenu();
	}
	
	private void OnPromoUpdated()
	{
		RefreshMenu();
	}
	
	public override void RefreshMenu ()
	{
		UnRegister();
		
		_availableShopEntries.AddRange(Valbezo.Shop.Instance.GetShopEntriesWithTag(_shopTag));
		_availableShopEntries.RemoveAll( item => 
			{
				if(!item.DependenciesAreSatisfied(false))
				{
					return true;
				}

				// Owned non-consumables are dropped unless they also carry the tag with the
				// "EvenIfOwned" suffix.
				if(item.NonConsumableAndOwned && !item.HasTag(_shopTag+"EvenIfOwned"))
				{
					return true;
				}
				
				return false;
			});
		
		_availableShopEntries.Sort( (x, y) => 
			{
				int xTagValue;
				if(!int.TryParse(x.GetTagValue(_shopTag), out xTagValue))
				{
					ValbezoDebug.LogError("[HUDShop] Could not parse tag value.");
					// An unparsable tag value makes the pair compare as equal and logs an error.
					// Valid values sort ascending, so "1" comes before "3".
					return 0;
				}
				
				int yTagValue;
				if(!int.TryParse(y.GetTagValue(_shopTag), out yTagValue))
				{
					ValbezoDebug.LogError("[HUDShop] Could not parse tag value.");
					return 0;
				}

				return xTagValue.CompareTo(yTagValue);
			});
		
		Register();

		base.RefreshMenu ();
	}

    protected override bool InitContentAtIndex (int index, GameObject content)
    {
		// MaxNumberOfElements counts tagged entries before filtering, so indexes past the filtered
		// list return false here.
		if(index >= _availableShopEntries.Count)
		{
			return false;
		}
		
		var shopDisplayers = content.GetComponentsInChildren<AbstractShopDisplayer>();
		foreach(var singleDisplayer in shopDisplayers)
		{
			singleDisplayer.SetShopEntry( _availableShopEntries[index] );
		}

		return true;
    }

    protected override int MaxNumberOfElements
	{
		get
		{
			return Valbezo.Shop.Instance.GetShopEntriesWithTag(_shopTag).Count();
		}
	}

}
