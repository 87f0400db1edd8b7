/*
 * Abstract base for shop entries that derives from DependentElement and implements IShopEntry.
 * Subclasses supply the events, price, promos, game items and ownership flags. The base derives
 * the entry kind and item count from Price and GameItems, formats the displayed price with the
 * current price promo, and keeps the tag dictionary that AddTag fills. The Buy and Give overloads
 * that take a promo return false unless a subclass overrides them, and ShopEntryProxy calls
 * exactly those overloads on the entry it wraps.
 */
using System;
using System.Collections.Generic;

namespace Valbezo
{
    public abstract class ShopEntry : DependentElement, IShopEntry
    {
        public string Name { get; set; }

        #region "abstract behaviours"
        public abstract event Shop.PurchaseCompleteEvent PurchaseCompleted;
        public abstract event System.Action SomethingHasChanged;

        /// <summary>
        /// Price override slot; ShopEntryProxy returns it when it is non-null and otherwise returns
        /// the wrapped entry's price.
        /// </summary>
        protected Price _price;
        /// <summary>
        /// Starts at 1; ShopEntryProxy's PriceRatio returns a value equal to it and scales assigned
        /// virtual prices by it.
        /// </summary>
        protected float _ratio = 1;
        protected Dictionary<string, string> _tags = new Dictionary<string, string>();

        public ShopEntry(string name)
        {
            Name = name;
        }

        public abstract bool Buy();
        /// <summary>
        /// Returns false unless overridden; ShopEntryProxy.Buy goes through this overload, passing
        /// the effective price promo.
        /// </summary>
        public virtual bool Buy(PricePromo pricePromo) { return false; }

        public abstract bool Give(int quantity);
        public virtual bool Give(int quantity, QuantityPromo quantityPromo) { return false; }

        public abstract GameItem GetGameItem(string name);
        public abstract bool RemoveGameItem(string name);
        public abstract bool RemoveGameItem(GameItem item);

        [Obsolete("Can't be used anymore")]
        public abstract GameItemInfoWithinShopEntry GetItemAt(int i);
        #endregion

        #region "properties"
        public abstract bool NonConsumableAndOwned { get; }
        public abstract bool IsNonConsumableOnly { get; }
        public abstract bool IsConsumableOnly { get; }
        public abstract bool IsGameItemsOwned { get; }

        public bool IsShopInApp { get { return (this.Price is InAppPrice); } }
        /// <summary>
        /// With a virtual price, more than one item makes a pack and exactly one makes an item, so
        /// an entry with zero items is neither.
        /// </summary>
        public bool IsShopPack { get { return (this.Price is VirtualPrice) && this.GameItems.Count > 1; } }
        public bool IsShopItem { get { return (this.Price is VirtualPrice) && this.GameItems.Count == 1; } }

        public int ItemCount { get { return this.GameItems.Count; } }


        /// <summary>
        /// Uses the current PricePromo, which may be null when no promo applies.
        /// </summary>
        public string DisplayedPrice { get { return this.Price.DisplayedPrice(this.PricePromo); } }


        public abstract PricePromo PricePromo { get; set; }
        public abstract QuantityPromo QuantityPromo { get; set; }
        public bool HasPromo { get { return HasQuantityPromo || HasPricePromo; } }

        /// <summary>
        /// A virtual price is checked against both the quantity and the price promo, while any
        /// other price is checked with CanBeSpent() alone and ignores both.
        /// </summary>
        public bool PlayerHasEnoughMoney(int quantity) { return (this.Price is VirtualPrice) ? (this.Price as VirtualPrice).CanBeSpent(this.PricePromo, quantity) : this.Price.CanBeSpent(); }

        #region "tags methods and properties"
        public abstract bool HasQuantityPromo { get; }
        public abstract bool HasPricePromo { get; }

        public virtual bool HasTag(string tagName) { return _tags.ContainsKey(tagName); }
        /// <summary>
        /// The dictionary indexer throws KeyNotFoundException for a missing name, so check with
        /// HasTag first.
        /// </summary>
        public virtual string GetTagValue(string tagName) { return _tags[tagName]; }

        public abstract bool CanBeBought { get; }
        public abstract Price Price { get; set; }

        public abstract ICollection<string> Tags { get; } //gets all the keys
        public abstract ICollection<string> TagValues { get; } //gets all the values

        public bool AddTag(string unparsedTag)
        {
            // The search starts at index 1, so a leading '@' belongs to the name: "@a@b" stores
            // name "@a" with value "b". An empty string has no separator.
            int separatorPosition = unparsedTag.Length > 0 ? unparsedTag.IndexOf('@', 1) : -1; //Taking into account that first character could be the separatorToken "@".

            // Strings with no separator after the first character, such as "abc" or "@abc", are
            // rejected and nothing is stored.
            if (separatorPosition < 0)
            {
                ValbezoDebug.LogError("[Shop] The tag " + unparsedTag + " is malformed!");
                return false;
            }

            // Only the first separator after index 0 splits the string: "a@b@c" gives name "a" and
            // value "b@c", and "a@" gives an empty value.
            string tag = unparsedTag.Substring(0, separatorPosition);
            string value = unparsedTag.Substring(separatorPosition + 1);

            if (this.HasTag(tag))
            {
                ValbezoDebug.LogWarning("[Shop] The tag " + tag + " already exists in this ShopElement ( " + Name + " ) replacing it!");
            }

            // The indexer overwrites the entry, so the newest value for a name wins after the
            // warning.
            _tags[tag] = value;
            return true;
        }
        #endregion

        public abstract float PriceRatio { get; set; }
        public abstract bool ContainsOwnedItemsReducingCost { get; }
        public abstract ICollection<GameItem> GameItems { get; }
        #endregion
    }
}
