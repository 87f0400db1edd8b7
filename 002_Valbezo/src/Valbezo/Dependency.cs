/*
 * A condition a shop entry or game item needs before it can be bought: checked on the live state
 * or against a VirtualShopSave. DependencyFactory makes the kinds the shop catalogue names.
 */
namespace Valbezo
{
	public abstract class Dependency
	{
		public abstract bool IsDependencySatisfied();

		public abstract bool IsDependencyVirtuallySatisfied(VirtualShopSave virtualSave);

		/// <summary>
		/// False when the dependency refers to something the shop does not hold; the shop then
		/// drops it.
		/// </summary>
		public virtual bool CheckIntegrity()
		{
			return true;
		}

		/// <summary>
		/// Gameplay dependencies can be skipped (ignoreGameplayDependencies), shop ones cannot.
		/// </summary>
		public virtual bool IsGameplayDependency
		{
			get { return false; }
		}
	}
}
