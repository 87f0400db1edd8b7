/*
 * Met when the player owns the named game item (at least one).
 */
namespace Valbezo
{
	public class ItemDependency : Dependency
	{
		protected string _itemName;

		public ItemDependency(string itemName)
		{
			_itemName = itemName;
		}

		/// <summary>
		/// Looked up on each check, so the dependency follows the current shop after a reload.
		/// </summary>
		protected GameItem Item
		{
			get { return Shop.Instance.GetGameItem(_itemName); }
		}

		public override bool IsDependencySatisfied()
		{
			GameItem item = Item;
			return item != null && item.IsOwned;
		}

		public override bool IsDependencyVirtuallySatisfied(VirtualShopSave virtualSave)
		{
			GameItem item = Item;
			return item != null && virtualSave.IsOwned(item);
		}

		public override bool CheckIntegrity()
		{
			if (Item == null)
			{
				ValbezoDebug.LogError("[ItemDependency] Unknown game item " + _itemName);
				return false;
			}
			return true;
		}
	}
}
