/*
 * Base for shop entry prices: subclasses implement the promo-aware Spend, CanBeSpent and
 * DisplayedPrice, and the parameterless overloads call them with a null promo.
 */
namespace Valbezo
{
	public abstract class Price
	{
		public Shop.PurchaseCompleteEvent PurchaseCompleted;
		
		//entry name (members of the shopListDefinition)
		protected string _entryName;

		public abstract bool Spend( PricePromo promo );

		public bool Spend(){
			return Spend(null);
		}
		
		public abstract bool CanBeSpent(PricePromo promo);
		
		public bool CanBeSpent(){
			return CanBeSpent(null);
		}
		
		public abstract string DisplayedPrice(PricePromo promo);
		
		public Price(string entryName){
			_entryName = entryName;
		}
	}
}
