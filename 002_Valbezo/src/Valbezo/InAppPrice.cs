/*
 * Prices a shop entry as an in-app purchase run through PrivateShopInternalFacade. Spend attaches
 * a one-shot handler to the facade and starts the purchase. The handler later passes the result on
 * to this price's listeners and to the static event, while a refused Spend reports FAILED at once.
 */
using System;

namespace Valbezo
{
	public class InAppPrice : Price
	{
		public InAppPrice (string entryName) : base(entryName){
		}
		 
		public static event Action<string, Shop.EPurchaseResult> onInAppPurchase;
		
		public override bool Spend(PricePromo promo)
		{
			if ( CanBeSpent() == false )
			{
				ValbezoDebug.Log( "[Shop] Could not buy inapp!" );

				if(PurchaseCompleted != null)
					PurchaseCompleted(this._entryName, Shop.EPurchaseResult.FAILED);
				
				return false;
			}

			// Subscribed before BuyItem so that a result raised during the call still reaches this
			// price.
			PrivateShopInternalFacade.Instance.PurchaseCompletedInternal += OnPurchaseCompleted;
			return PrivateShopInternalFacade.Instance.BuyItem( _entryName );
		}
		
		public override bool CanBeSpent(PricePromo promo)
		{
			if(promo != null)
				ValbezoDebug.LogWarning("[Shop] trying to use a price promo on an InAppPrice");
			
			return PrivateShopInternalFacade.Instance.Enabled && PrivateShopInternalFacade.Instance.Buying == false;
		}
		
		private void OnPurchaseCompleted(string inAppName, Shop.EPurchaseResult result)
		{
			// Detaching first means each Spend receives only one result.
			PrivateShopInternalFacade.Instance.PurchaseCompletedInternal -= OnPurchaseCompleted;
			
			if(PurchaseCompleted != null)
				PurchaseCompleted(inAppName, result);
			if(onInAppPurchase != null)
				onInAppPurchase(inAppName, result);
		}
		
		public override string DisplayedPrice(PricePromo promo)
		{
			return PrivateShopInternalFacade.Instance.GetItemPriceAsString( _entryName ); 
		}
	}
}
