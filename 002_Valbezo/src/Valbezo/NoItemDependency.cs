/*
 * Met while the player does not own the named game item.
 */
namespace Valbezo
{
	public class NoItemDependency : ItemDependency
	{
		public NoItemDependency(string itemName) : base(itemName)
		{
		}

		public override bool IsDependencySatisfied()
		{
			GameItem item = Item;
			return item != null && !item.IsOwned;
		}

		public override bool IsDependencyVirtuallySatisfied(VirtualShopSave virtualSave)
		{
			GameItem item = Item;
			return item != null && !virtualSave.IsOwned(item);
		}
	}
}
