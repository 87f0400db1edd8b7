/*
 * A scratch inventory for "what if" checks: it starts from the real owned counts and records
 * virtual gives without touching the player save, so dependencies can be checked against the
 * state a purchase would leave.
 */
using System;
using System.Collections.Generic;

namespace Valbezo
{
	public class VirtualShopSave
	{
		private Dictionary<GameItem, int> _ownedCounts = new Dictionary<GameItem, int>();

		/// <summary>
		/// The virtual count when the item was given here, the real count otherwise.
		/// </summary>
		public int GetOwnedCount(GameItem item)
		{
			int count;
			if (_ownedCounts.TryGetValue(item, out count))
			{
				return count;
			}
			return item.OwnedCount;
		}

		public bool IsOwned(GameItem item)
		{
			return GetOwnedCount(item) > 0;
		}

		/// <summary>
		/// Same bounds as GameItem: never below zero, at most one for a non-consumable.
		/// </summary>
		public void Give(GameItem item, int quantity)
		{
			int count = Math.Max(0, GetOwnedCount(item) + quantity);
			if (!item.Consumable)
			{
				count = Math.Min(1, count);
			}
			_ownedCounts[item] = count;
		}
	}
}
