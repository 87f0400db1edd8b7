/*
 * Base for shop display components: SetShopEntry ignores null entries and hands the rest to the
 * subclass's OnSetShopEntry.
 */
using UnityEngine;

public abstract class AbstractShopDisplayer : MonoBehaviour
{
	protected abstract void OnSetShopEntry(Valbezo.ShopEntry shopEntry);

	public void SetShopEntry(Valbezo.ShopEntry shopEntry)
	{
		if (shopEntry != null)
		{
			OnSetShopEntry(shopEntry);
		}
	}
}
