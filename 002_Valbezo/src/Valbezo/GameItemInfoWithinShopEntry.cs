/*
 * One line of a shop entry's content: the item, how many of it one purchase gives, and how the
 * entry treats it (quantity promos, gameplay dependencies, price reduction once owned).
 */
namespace Valbezo
{
	public class GameItemInfoWithinShopEntry
	{
		public GameItemInfoWithinShopEntry(GameItem item, bool ignoreGameplayDependencies, int quantity, bool takePromoIntoAccount)
		{
			Item = item;
			IgnoreGameplayDependencies = ignoreGameplayDependencies;
			Quantity = quantity;
			TakePromoIntoAccount = takePromoIntoAccount;
		}

		public GameItem Item { get; private set; }

		public int Quantity { get; set; }

		/// <summary>
		/// When set, the item's gameplay dependencies are not checked for this entry.
		/// </summary>
		public bool IgnoreGameplayDependencies { get; set; }

		/// <summary>
		/// When set, the entry's quantity promo (for example 2For1) multiplies this line.
		/// </summary>
		public bool TakePromoIntoAccount { get; set; }

		/// <summary>
		/// Pack lines only: owning the item already makes the pack cheaper.
		/// </summary>
		public bool ReducePriceIfAlreadyBought { get; set; }

		/// <summary>
		/// The quantity one purchase of "count" entries gives, with the promo when it applies.
		/// </summary>
		public int QuantityToGive(int count, QuantityPromo quantityPromo)
		{
			int quantity = Quantity * count;
			if (TakePromoIntoAccount && quantityPromo != null && quantityPromo.Activated)
			{
				quantity = quantityPromo.ApplyPromo(quantity);
			}
			return quantity;
		}
	}
}
