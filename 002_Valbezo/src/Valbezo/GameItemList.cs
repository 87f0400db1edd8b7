/*
 * The content of a shop entry: the game items it gives, each with its quantity and flags. Giving
 * (really or in a VirtualShopSave) goes through here, and the entry asks it about ownership,
 * consumability and the items' own dependencies.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Valbezo
{
	public class GameItemList : IEnumerable<GameItem>
	{
		/// <summary>
		/// Raised when an item is added or removed, and when the owned count of one of the items
		/// changes.
		/// </summary>
		public event Action SomethingHasChanged;

		private List<GameItemInfoWithinShopEntry> _infos = new List<GameItemInfoWithinShopEntry>();

		#region Content
		public void AddGameItem(GameItem item)
		{
			AddGameItem(item, false, 1, true);
		}

		/// <summary>
		/// Adding an item already in the list adds to its quantity and keeps its first flags.
		/// </summary>
		public void AddGameItem(GameItem item, bool ignoreGameplayDependencies, int quantity, bool takePromoIntoAccount)
		{
			if (item == null)
			{
				ValbezoDebug.LogError("[GameItemList] Trying to add a null game item.");
				return;
			}

			GameItemInfoWithinShopEntry info = this[item];
			if (info != null)
			{
				info.Quantity += quantity;
			}
			else
			{
				_infos.Add(new GameItemInfoWithinShopEntry(item, ignoreGameplayDependencies, quantity, takePromoIntoAccount));
				item.OwnedCountHasChanged += OnItemCountChanged;
			}

			RaiseSomethingHasChanged();
		}

		public bool RemoveItem(string name)
		{
			return RemoveItem(GetGameItem(name));
		}

		public bool RemoveItem(GameItem item)
		{
			GameItemInfoWithinShopEntry info = this[item];
			if (info == null)
			{
				return false;
			}

			_infos.Remove(info);
			item.OwnedCountHasChanged -= OnItemCountChanged;
			RaiseSomethingHasChanged();
			return true;
		}

		public GameItem GetGameItem(string name)
		{
			GameItemInfoWithinShopEntry info = _infos.Find(i => i.Item.Name == name);
			return info != null ? info.Item : null;
		}

		/// <summary>
		/// The line of this item, or null when the list does not hold it.
		/// </summary>
		public GameItemInfoWithinShopEntry this[GameItem item]
		{
			get { return _infos.Find(i => i.Item == item); }
		}

		public GameItemInfoWithinShopEntry this[int index]
		{
			get { return _infos[index]; }
		}

		public ICollection<GameItem> Items
		{
			get { return _infos.Select(i => i.Item).ToList(); }
		}

		public IEnumerator<GameItem> GetEnumerator()
		{
			return Items.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
		#endregion

		#region Giving
		/// <summary>
		/// Gives every item its quantity times "quantity", multiplied by the promo where the line
		/// takes it into account. False when one of the gives was refused.
		/// </summary>
		public bool Give(int quantity, QuantityPromo quantityPromo)
		{
			bool result = true;
			foreach (GameItemInfoWithinShopEntry info in _infos.ToArray())
			{
				result &= info.Item.Give(info.QuantityToGive(quantity, quantityPromo));
			}
			return result;
		}

		/// <summary>
		/// The same give as Give, written into the scratch save only.
		/// </summary>
		public void VirtuallyGive(VirtualShopSave save, int quantity, QuantityPromo quantityPromo)
		{
			foreach (GameItemInfoWithinShopEntry info in _infos)
			{
				save.Give(info.Item, info.QuantityToGive(quantity, quantityPromo));
			}
		}

		/// <summary>
		/// Checks each item's own dependencies against the scratch save, skipping gameplay ones on
		/// lines that ignore them.
		/// </summary>
		public bool DependenciesAreVirtuallySatisfied(VirtualShopSave save)
		{
			return _infos.TrueForAll(i => i.Item.DependenciesAreVirtuallySatisfied(save, i.IgnoreGameplayDependencies));
		}
		#endregion

		#region State
		/// <summary>
		/// Every item owned; an empty list is not owned.
		/// </summary>
		public bool IsOwned
		{
			get { return _infos.Count > 0 && _infos.TrueForAll(i => i.Item.IsOwned); }
		}

		public bool IsConsumableOnly
		{
			get { return _infos.Count > 0 && _infos.TrueForAll(i => i.Item.Consumable); }
		}

		public bool IsNonConsumableOnly
		{
			get { return _infos.Count > 0 && _infos.TrueForAll(i => !i.Item.Consumable); }
		}

		public bool ContainsOwnedItemsReducingCost
		{
			get { return _infos.Exists(i => i.ReducePriceIfAlreadyBought && i.Item.IsOwned); }
		}
		#endregion

		private void OnItemCountChanged(GameItem item, int oldCount, int newCount)
		{
			RaiseSomethingHasChanged();
		}

		private void RaiseSomethingHasChanged()
		{
			if (SomethingHasChanged != null)
			{
				SomethingHasChanged();
			}
		}
	}
}
