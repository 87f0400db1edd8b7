/*
 * Sets the price label to the shop entry's displayed price whenever an entry is assigned.
 */
using UnityEngine;

public class InAppPriceDisplayer : AbstractShopDisplayer 
{
	[SerializeField] private UILabel _labelPrice;
	
	protected override void OnSetShopEntry(Valbezo.ShopEntry shopEntry)
	{
		DisplayPrice(shopEntry);
	}
	
	public void DisplayPrice(Valbezo.ShopEntry shopEntry)
	{		
		_labelPrice.text = shopEntry.Price.DisplayedPrice(null);
	}
}
