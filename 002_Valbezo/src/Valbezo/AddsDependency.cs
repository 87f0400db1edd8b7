/*
 * Met while ads are shown (Ads.IsEnable), for offers such as removing the ads.
 */
namespace Valbezo
{
	public class AddsDependency : Dependency
	{
		public override bool IsDependencySatisfied()
		{
			return Ads.IsEnable;
		}

		/// <summary>
		/// Ads do not depend on the shop's items, so the virtual answer is the live one.
		/// </summary>
		public override bool IsDependencyVirtuallySatisfied(VirtualShopSave virtualSave)
		{
			return IsDependencySatisfied();
		}
	}
}
