/*
 * One kind of thing the player can own through the shop: a life refill, a booster, an unlock, the
 * currency. Its owned count lives in the player save, section Shop, under the item's name, so the
 * money read from the save (Shop.GetCurrentMoney) and the money item's count are one value.
 */
using System;

namespace Valbezo
{
	public class GameItem : DependentElement
	{
		/// <summary>
		/// Raised with the item, the old count and the new count whenever the count really changes.
		/// </summary>
		public event Action<GameItem, int, int> OwnedCountHasChanged;

		public GameItem(string name, bool consumable)
		{
			Name = name;
			Consumable = consumable;
		}

		#region Properties
		public string Name { get; private set; }

		/// <summary>
		/// A non-consumable is owned once or not at all; a consumable counts up and is used up.
		/// </summary>
		public bool Consumable { get; private set; }

		public int OwnedCount
		{
			get
			{
				int count;
				UserSettingsSystem.CurrentSave.GetStoredValue(EEnvDict.Shop, Name, out count);
				return count;
			}
			set
			{
				SetOwnedCount(value);
			}
		}

		public bool IsOwned
		{
			get { return OwnedCount > 0; }
		}
		#endregion

		#region Count changes
		/// <summary>
		/// Stores the count, never below zero and at most one for a non-consumable.
		/// </summary>
		public void SetOwnedCount(int count)
		{
			int newCount = Math.Max(0, count);
			if (!Consumable)
			{
				newCount = Math.Min(1, newCount);
			}

			int oldCount = OwnedCount;
			if (newCount == oldCount)
			{
				return;
			}

			UserSettingsSystem.CurrentSave.SetStoredValue(EEnvDict.Shop, Name, newCount);

			if (OwnedCountHasChanged != null)
			{
				OwnedCountHasChanged(this, oldCount, newCount);
			}
		}

		/// <summary>
		/// Adds the quantity (a negative one takes away). Refused, and nothing changes, when the
		/// count would go below zero.
		/// </summary>
		public bool Give(int quantity)
		{
			int newCount = OwnedCount + quantity;
			if (newCount < 0)
			{
				ValbezoDebug.LogWarning("[GameItem] Cannot give " + quantity + " " + Name + ": only " + OwnedCount + " owned.");
				return false;
			}

			SetOwnedCount(newCount);
			return true;
		}

		/// <summary>
		/// Uses up one unit of a consumable. False for a non-consumable or when none is owned.
		/// </summary>
		public bool Use()
		{
			if (!Consumable || !IsOwned)
			{
				return false;
			}

			SetOwnedCount(OwnedCount - 1);
			return true;
		}
		#endregion

		public override string ToString()
		{
			return Name + " x" + OwnedCount;
		}
	}
}
