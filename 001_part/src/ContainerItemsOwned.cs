/*
 * Shows each frame how many of one shop entry's item the player owns. The entry is looked up by
 * its serialized name.
 */
using UnityEngine;
using System.Linq;
using Valbezo;

public class ContainerItemsOwned : MonoBehaviour
{
	[SerializeField]
	private UILabel _labelQuantity;
	[SerializeField]
	private string _shopEntryName = string.Empty;
	
	void Update ()
	{
		ShopEntry _entry = Shop.Instance.GetShopEntry(_shopEntryName);
		// Entries holding zero or several items are not displayed and only log an error.
		if (_entry.GameItems.Count != 1)
		{
			ValbezoDebug.LogError("[NumberOfItemOwnedDisplayer] ShopEntry " + _shopEntryName + " does not have one single item.");
		}
		else
		{
			int count = _entry.GameItems.First().OwnedCount;
			if(_labelQuantity != null)
			{
				if (count == 0)
				{
					_labelQuantity.text = "0";
				}
				else
				{
					_labelQuantity.text = count.ToString();
				}
			}
		}
	}
}
