/*
 * Wraps a list of game items as one purchasable shop entry, so that giving, ownership, tag and
 * dependency queries go to that list or the base entry. A purchase runs through the entry's Price:
 * Buy checks dependencies, listens for the price's completion event, then spends. The completion
 * is forwarded once to this entry's own subscribers. The Price setter keeps the price type fixed
 * after the first assignment and applies the PriceRatio to virtual prices, so a ratio has to be
 * set before the price it should scale.
 */
namespace Valbezo
{
    using System.Collections.Generic;
    using UnityEngine;
    
    public class ConcreteShopEntry : ShopEntry
    {
        private PricePromo _pricePromo = null;

		private GameItemList _gameItems = null;

		public ConcreteShopEntry(string name, GameItemList gameItems) : base(name)
		{
            _gameItems = gameItems;
		}

        /// <summary>
        /// Backing delegate for PurchaseCompleted; it is raised only from OnPurchaseCompleteEvent.
        /// </summary>
        event Shop.PurchaseCompleteEvent _purchaseCompleted;
        
        /// <summary>
        /// Subscribers are attached directly to the item list's event, so changes reported by the
        /// list reach them without passing through this entry.
        /// </summary>
        public override event System.Action SomethingHasChanged
        {
            add{  _gameItems.SomethingHasChanged += value;}
            remove { _gameItems.SomethingHasChanged -= value;}
        }

	    public override event Shop.PurchaseCompleteEvent PurchaseCompleted
	    {
	        add { _purchaseCompleted += value; }
	        remove { _purchaseCompleted -= value; }
	    }

        public override bool Give(int quantity, QuantityPromo quantityPromo)
        {
			return _gameItems.Give(quantity, quantityPromo);
        }
		/// <summary>
		/// Uses whatever QuantityPromo is currently set on the entry, which may be null.
		/// </summary>
		public override bool Give(int quantity)
        {
			return _gameItems.Give(quantity, QuantityPromo);
        }


        public override bool Buy(PricePromo pricePromo)
        {
            if (DependenciesAreSatisfied(false))
            {
                // Subscribing before Spend means a completion raised during Spend itself is still
                // caught.
                Price.PurchaseCompleted += OnPurchaseCompleteEvent;

                return Price.Spend(pricePromo);
            }
            return false;
        }

		public override bool Buy()
        {
	        return Buy(PricePromo);
        }

        private void OnPurchaseCompleteEvent(string inAppName, Shop.EPurchaseResult result)
        {
            // The handler removes itself on its first call, so each Buy forwards at most one
            // completion.
            Price.PurchaseCompleted -= OnPurchaseCompleteEvent;

            if (_purchaseCompleted != null)
                _purchaseCompleted(inAppName, result);
        }
	    
        /// <summary>
        /// Simulates giving one unit into a throwaway VirtualShopSave and checks the items'
        /// dependencies against that simulated state, so no real save is changed. The base entry's
        /// own dependencies must also hold.
        /// </summary>
        public override bool DependenciesAreSatisfied(bool ignoreGameplayDependencies)
		{
		    VirtualShopSave save = new VirtualShopSave();
		    _gameItems.VirtuallyGive(save, 1, QuantityPromo);
			return _gameItems.DependenciesAreVirtuallySatisfied(save) && base.DependenciesAreSatisfied(ignoreGameplayDependencies);
		}
        
        public override bool HasTag(string tagName)
        {
            return _tags.ContainsKey(tagName);
        }

        public override string GetTagValue(string tagName)
        {
            string value;

            if (_tags.TryGetValue(tagName, out value))
            {
                return value;
            }

            // An unknown tag yields null rather than an empty string.
            return null;
        }

	    [System.Obsolete("Can't be used anymore")]
        public override GameItemInfoWithinShopEntry GetItemAt(int i)
        {
			return _gameItems[i];
		}

        public override GameItem GetGameItem(string name)
        {
            return _gameItems.GetGameItem(name);
		}

	    public override bool RemoveGameItem(string name)
	    {
            return _gameItems.RemoveItem(name);
	    }
	    
        public override bool RemoveGameItem(GameItem item)
	    {
            return _gameItems.RemoveItem(item);
	    }

	    public override ICollection<string> TagValues
        {
            get { return _tags.Values; }
        }



        public override ICollection<string> Tags
	    {
            get { return _tags.Keys; }
	    }

        public override PricePromo PricePromo
	    {
	        get { return _pricePromo; }
	        set
	        {
	            // In-app entries never take a price promo; the assignment is logged and dropped,
	            // leaving the previous value.
	            if (!IsShopInApp)
	                _pricePromo = value;
	            else
	            {
	                ValbezoDebug.LogError("[Shop] Trying to add a price promo on a shop in app");
	            }
	        }
	    }

        public override QuantityPromo QuantityPromo { get; set; }

        public override Price Price
        {
            get
			{
			    return _price;
			}
            set
            {
                // The first assignment accepts any price type; after that, only a price of the
                // same runtime type replaces it. This keeps, for example, an in-app entry from
                // being switched to a virtual price.
                if (_price == null || _price.GetType() == value.GetType())
                {
                    _price = value;
                }
                else
                {
                    ValbezoDebug.LogError("[Shop] Trying to assign a price that change the integrity of the entry");
                }

				// This runs only when the assignment was accepted, so each VirtualPrice that is
				// stored is multiplied by the ratio once. For example, with a ratio of 0.5 the
				// assigned price is halved once.
				if(object.ReferenceEquals(_price, value) && _price is VirtualPrice)
					_price = (_price as VirtualPrice) * PriceRatio;

			}
        }
        
		public override float PriceRatio
        {
            get { return _ratio; }
            set { _ratio = value; }
        }

        public override bool HasQuantityPromo
	    {
            get { return QuantityPromo != null && QuantityPromo.Activated; }
	    }

        public override bool HasPricePromo
	    {
            get { return PricePromo != null && PricePromo.Activated; }
	    }

        public override bool CanBeBought
	    {
            // Both the entry's dependencies and the price's ability to be spent under the current
            // price promo must hold.
            get { return DependenciesAreSatisfied(false) && Price.CanBeSpent(PricePromo); }
	    }

        public override ICollection<GameItem> GameItems
	    {
            get { return _gameItems.Items; }
	    }

        public override bool IsGameItemsOwned
        {
			get {return _gameItems.IsOwned;}
		}

        public override bool IsConsumableOnly
		{
			get {return _gameItems.IsConsumableOnly;}
		}

        public override bool IsNonConsumableOnly
		{
			get {return _gameItems.IsNonConsumableOnly;}
		}

        public override bool NonConsumableAndOwned
		{
			// True only when every item is non-consumable and the list reports them owned.
			get {return _gameItems.IsNonConsumableOnly && _gameItems.IsOwned;}
		}

        public override bool ContainsOwnedItemsReducingCost
		{
			get {return _gameItems.ContainsOwnedItemsReducingCost;}
	    }
	}
}
