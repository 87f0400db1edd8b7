/*
 * Holds the name of one shop entry, set from the base displayer's entry or directly, and OnBuy
 * asks the assigned HUDShopOceanRun to buy it by that name.
 */
using UnityEngine;
using Valbezo;

public class DirectBuyButton : AbstractShopDisplayer 
{
	private HUDShopOceanRun _shop;
	private string _shopEntryName = string.Empty;

	#region AbstractShopDisplayer

	protected override void OnSetShopEntry(ShopEntry shopEntry)
	{
		SetShopEntryName(shopEntry.Name);
	}

	#endregion

	public void SetShopEntryName(string shopEntryName)
	{
		_shopEntryName = shopEntryName;
	}

	public void SetShop(HUDShopOceanRun shop)
	{
		_shop = shop;
	}

	private void OnBuy()
	{
		_shop.BuyShopEntry(_shopEntryName);
	}
	
}
