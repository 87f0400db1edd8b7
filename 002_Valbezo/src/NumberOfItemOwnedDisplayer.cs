/*
 * Shows how many of a shop entry's single game item the player owns. For entries tagged to stay in
 * the shop when owned, once exactly one is owned it swaps the count for an owned marker and hides
 * the buy button and price.
 */
using UnityEngine;
using System.Linq;

public class NumberOfItemOwnedDisplayer : AbstractShopDisplayer 
{
	[SerializeField] private UILabel _labelQuantity;
	[SerializeField] private GameObject _alreadyOwned = null;
	[SerializeField] private UIButton _buttonBuy = null;
	[SerializeField] private UILabel _labelPrice;
	private string _tagOwned = "AppearsInShopMenuEvenIfOwned";
	
	protected override void OnSetShopEntry(Valbezo.ShopEntry shopEntry)
	{
		DisplayPrice(shopEntry);
	}

	public void DisplayPrice(Valbezo.ShopEntry shopEntry)
	{
		// Entries with zero or several items log an error and leave every widget unchanged.
		if(shopEntry.GameItems.Count != 1)
		{
			ValbezoDebug.LogError("[NumberOfItemOwnedDisplayer] ShopEntry "+shopEntry.Name+" does not have one single item.");
			return;
		}

		int qty = shopEntry.GameItems.First().OwnedCount;
		
		if(_labelQuantity != null)
		{
			// The owned state needs both the tag and a count of exactly 1; a count of 2 still
			// shows "2".
			if(shopEntry.HasTag(_tagOwned) && qty == 1)
			{
				_labelQuantity.text = string.Empty;
			}
			else {
				_labelQuantity.text = qty.ToString();
			}
		}
		
		if(_alreadyOwned != null)
		{
			if(shopEntry.HasTag(_tagOwned) && qty == 1)
			{
				NGUITools.SetActive(_alreadyOwned, true);
			}
			else
			{
				NGUITools.SetActive(_alreadyOwned, false);
			}
		}
		
		if( _buttonBuy != null && shopEntry.HasTag(_tagOwned) && qty == 1)
		{
			NGUITools.SetActive(_buttonBuy.gameObject, false);
		}
		
		if( _labelPrice != null && shopEntry.HasTag(_tagOwned) && qty == 1)
		{
			NGUITools.SetActive(_labelPrice.gameObject, false);
		}
	}
}
