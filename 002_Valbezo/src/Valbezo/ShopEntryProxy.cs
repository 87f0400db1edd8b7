/*
 * Layer over a ConcreteShopEntry that can override the price, price ratio, promos and tags while
 * passing everything else to the wrapped entry. Reads fall back to the wrapped entry when the
 * proxy holds no value of its own. Dependency searches, checks and lists combine both sides, but
 * game items and ownership come only from the wrapped entry. The proxy's events are separate from
 * the wrapped entry's: InitLink subscribes to the wrapped events and re-raises them here,
 * BreakLink undoes that, and UpdateShopEntry swaps the wrapped entry between the two calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Valbezo
{
    public class ShopEntryProxy : ShopEntry
    {
        /// <summary>
        /// Listeners added through SomethingHasChanged are stored here and are raised only by
        /// OnSomethingHasChanged, so they fire only while InitLink's subscription is in place.
        /// </summary>
        private event System.Action _somethingHasChanged;
        public override event System.Action SomethingHasChanged { add { _somethingHasChanged += value; } remove { _somethingHasChanged -= value; } }

        /// <summary>
        /// Raised from OnPurchaseCompleteEvent for every purchase result, not just successful ones.
        /// </summary>
        private event Shop.PurchaseCompleteEvent _purchaseCompleted;
        public override event Shop.PurchaseCompleteEvent PurchaseCompleted { add { _purchaseCompleted += value; } remove { _purchaseCompleted -= value; } }

        /// <summary>
        /// The wrapped entry, set by the constructor and by UpdateShopEntry; most members read
        /// through it, so it must be non-null.
        /// </summary>
        ShopEntry _shopEntry;
        /// <summary>
        /// Null means the wrapped entry's promo applies; assigning null through the property
        /// restores that fallback.
        /// </summary>
        PricePromo _pricePromo;
        QuantityPromo _quantityPromo;

        public ShopEntryProxy(ConcreteShopEntry shopEntry)
            : base(shopEntry.Name)
        {
            // The constructor does not subscribe to the wrapped entry's events; InitLink must be
            // called before purchases and changes can reach this proxy.
            _shopEntry = shopEntry;
        }

        #region "override of dependencies methods"
        public override Dependency FindDependency(Predicate<Dependency> match)
        {
            // The proxy's own dependencies are searched first, so a match here hides a match on
            // the wrapped entry.
            Dependency d = base.FindDependency(match);
            if (d != null)
                return d;
            return _shopEntry.FindDependency(match);
        }

        public override void RemoveDependency(Dependency dependency)
        {
            // Removes the dependency from both sides, because Dependencies and the checks read
            // both.
            base.RemoveDependency(dependency);
            _shopEntry.RemoveDependency(dependency);
        }

        /// <summary>
        /// Checks both sides, and returns true when either dropped a dependency.
        /// </summary>
        public override bool CheckDependencyIntegrity()
        {
            // The non-short-circuit | runs the wrapped entry's check even after the proxy's own
            // check has returned true.
            return base.CheckDependencyIntegrity() | _shopEntry.CheckDependencyIntegrity();
        }

        /// <summary>
        /// Both the proxy's and the wrapped entry's dependencies must be satisfied.
        /// </summary>
        public override bool DependenciesAreSatisfied(bool ignoreGameplayDependencies)
        {
            return base.DependenciesAreSatisfied(ignoreGameplayDependencies)
                && _shopEntry.DependenciesAreSatisfied(ignoreGameplayDependencies);
        }
        #endregion

        #region "implementing shopEntry redirection"
        public override bool Buy()
        {
            // Only the combined dependencies are checked here; the call then goes to the wrapped
            // entry's Buy overload with the effective PricePromo, whether it is the proxy's own or
            // inherited.
            if (!DependenciesAreSatisfied(false))
                return false;
            return _shopEntry.Buy(PricePromo);
        }

        public override bool Give(int quantity)
        {
            // Unlike Buy, this skips the dependency check; the effective QuantityPromo is passed
            // along.
            return _shopEntry.Give(quantity, QuantityPromo);
        }

        [Obsolete("Can't be used anymore")]
        public override GameItemInfoWithinShopEntry GetItemAt(int i)
        {
            return _shopEntry.GetItemAt(i);
        }

        #region "gameItem passthru"
        public override GameItem GetGameItem(string name)
        {
            return _shopEntry.GetGameItem(name);
        }

        public override bool RemoveGameItem(string name)
        {
            return _shopEntry.RemoveGameItem(name);
        }

        public override bool RemoveGameItem(GameItem item)
        {
            return _shopEntry.RemoveGameItem(item);
        }
        #endregion

        /// <summary>
        /// Is called after ShopEntryProxy is removed from the dictionary. Does all the opposite of what InitLink does.
        /// </summary>
        public void BreakLink()
        {
            // Removing a handler that was never added has no effect on a C# event, so this call
            // does nothing if InitLink never ran.
            if (_shopEntry != null)
            {
                _shopEntry.PurchaseCompleted -= OnPurchaseCompleteEvent;
                _shopEntry.SomethingHasChanged -= OnSomethingHasChanged;
            }
        }

        /// <summary>
        /// Is called after a proxy for shopEntry is inserted in the dictionary. Mostly called from RegisterName.
        /// </summary>
        public void InitLink()
        {
            if (_shopEntry != null)
            {
                // Call this once per link. A second call without BreakLink adds the handlers
                // again, so each wrapped event is handled twice and a purchase gives two units.
                _shopEntry.PurchaseCompleted += OnPurchaseCompleteEvent;
                _shopEntry.SomethingHasChanged += OnSomethingHasChanged;
            }
        }

        /// <summary>
        /// Allow a proxy to rebind to a new shop entry. Only usefull to jar load.
        /// </summary>
        /// <param name="shopEntry"></param>
        public void UpdateShopEntry(ConcreteShopEntry shopEntry)
        {
            // A name mismatch is only logged; the swap still happens and the proxy keeps the Name
            // it was constructed with.
            if (_shopEntry.Name != shopEntry.Name)
            {
                ValbezoDebug.Log("[Shop] Update of a proxy where the shop entry is not the same");
            }
            // The proxy unsubscribes from the old entry before the swap so its events no longer
            // arrive here; InitLink then subscribes to the new entry, which also links a proxy
            // that was never linked.
            BreakLink();
            this._shopEntry = shopEntry;
            InitLink();
        }

        #region "forwarding events"
        private void OnSomethingHasChanged()
        {
            // Re-raises the wrapped entry's change notice to this proxy's own listeners.
            if (_somethingHasChanged != null) _somethingHasChanged();
        }

        private void OnPurchaseCompleteEvent(string inAppName, Shop.EPurchaseResult result)
        {
            // A successful or already-bought purchase grants one unit, saved at once. This happens
            // before listeners are notified, so they see the updated inventory.
            if (result == Shop.EPurchaseResult.ALREADY_BOUGHT || result == Shop.EPurchaseResult.SUCCESS)
            {
                // The effective quantity promo: the proxy's own one, else the wrapped entry's.
                _shopEntry.Give(1, QuantityPromo);
                UserSettingsSystem.Instance.Save();
            }

            // Listeners are called for every result, including failures.
            if (_purchaseCompleted != null) _purchaseCompleted(inAppName, result);
        }
        #endregion
        #endregion

        #region "Overriding base tags methods with composite methods"
        public override bool HasTag(string tagName)
        {
            // A tag defined on either side counts.
            return base.HasTag(tagName) || _shopEntry.HasTag(tagName);
        }
        public override string GetTagValue(string tagName)
        {
            string sResult = null;
            // The proxy's own value wins, and the wrapped entry is asked only when the tag is
            // missing here or stored as null. For example, own "a"→"x" over wrapped "a"→"y"
            // returns "x".
            if (base.HasTag(tagName))
            {
                sResult = base.GetTagValue(tagName);
            }
            if (sResult == null)
            {
                // When neither side has the tag, the wrapped entry's GetTagValue decides the
                // outcome; ShopEntry's version of that method throws.
                sResult = _shopEntry.GetTagValue(tagName);
            }
            return sResult;
        }

        private static ICollection<T> MergeCollections<T>(ICollection<T> collection1, ICollection<T> collection2)
        {
            // A HashSet union, so duplicates collapse and the result is a new set with no defined
            // order.
            HashSet<T> hashResult = new HashSet<T>(collection1);
            foreach (T element in collection2)
            {
                hashResult.Add(element);
            }
            return hashResult;
        }

        public override ICollection<string> TagValues
        {
            // Values are merged as a set, so they do not line up with Tags. Own "a"→"x" over
            // wrapped "a"→"y" gives Tags {a} but TagValues {x, y}, and two tags that share a value
            // list it only once.
            get { return ShopEntryProxy.MergeCollections(_tags.Values, _shopEntry.TagValues); }
        }
        public override ICollection<string> Tags
        {
            get { return ShopEntryProxy.MergeCollections(_tags.Keys, _shopEntry.Tags); }
        }
        #endregion

        #region "overriding Proxy-able variables : omit those for which proxying is useless."
        /// <summary>
        /// Setting null makes the property fall back to the wrapped entry's promo again.
        /// </summary>
        public override PricePromo PricePromo { get { return _pricePromo ?? _shopEntry.PricePromo; } set { _pricePromo = value; } }
        public override QuantityPromo QuantityPromo { get { return _quantityPromo ?? _shopEntry.QuantityPromo; } set { _quantityPromo = value; } }
        public override Price Price
        {
            get { return _price ?? _shopEntry.Price; }
            set
            {
                // The runtime type must match the wrapped entry's current price, so an in-app
                // entry cannot take a virtual price or the reverse. Both value and the wrapped
                // price must be non-null for GetType to run. The ratio is applied at assignment
                // time, so set PriceRatio first; a later ratio change does not rescale the stored
                // price.
                if (value.GetType() == this._shopEntry.Price.GetType())
                {
                    // Only a virtual price is scaled by the ratio; an in-app price is kept as is.
                    this._price = (value is VirtualPrice) ? (value as VirtualPrice) * this.PriceRatio : value;
                }
                else
                {
                    ValbezoDebug.LogError("[Shop] Trying to assign a price that change the integrity of the entry");
                }
            }
        }
        public override float PriceRatio
        {
            get
            {
                // Both branches return a value equal to _ratio. With a wrapped ratio of 0.5 and
                // nothing set here, _ratio is 1 from ShopEntry, so the getter returns 1.
                if (_ratio != _shopEntry.PriceRatio)
                    return _ratio;
                return _shopEntry.PriceRatio;
            }
            set { _ratio = value; }
        }
        #endregion

        #region "Proxy-able variables using && and || "
        /// <summary>
        /// &amp;&amp; binds tighter than ||, so this reads as (promo set and activated) or the
        /// wrapped entry has one. If an inactive promo is set here and the wrapped entry has an
        /// active one, the result is true while QuantityPromo still returns the inactive one.
        /// </summary>
        public override bool HasQuantityPromo { get { return QuantityPromo != null && QuantityPromo.Activated || this._shopEntry.HasQuantityPromo; } }
        public override bool HasPricePromo { get { return PricePromo != null && PricePromo.Activated || this._shopEntry.HasPricePromo; } }
        public override bool CanBeBought
        {
            get
            {
                // Price is the effective one and is null only when neither the proxy nor the
                // wrapped entry has a price. In that case the wrapped entry's CanBeBought decides,
                // together with the proxy's own dependencies.
                if (Price != null)
                {
                    // CanBeSpent receives the effective price promo, and the dependencies of both
                    // sides must hold.
                    return this.Price.CanBeSpent(this.PricePromo) && DependenciesAreSatisfied(false);
                }
                else
                {
                    return base.DependenciesAreSatisfied(false) && _shopEntry.CanBeBought;
                }
            }
        }
        #endregion

        #region "Proxy-able variables using properties and on all children, not just the root as the Poxy concept would want. We could also Proxy the concept of GameItem, but that would be difficult, we should decorrelate the _shopEntry dependency checking propagation."
        public override ICollection<GameItem> GameItems
        {
            // Returns the wrapped entry's collection, so ItemCount, IsShopPack and IsShopItem
            // reflect the wrapped items.
            get { return this._shopEntry.GameItems; }
        }
        public override bool IsGameItemsOwned
        {
            get
            {
                return this._shopEntry.IsGameItemsOwned;
            }
        }
        public override bool IsConsumableOnly
        {
            get
            {
                return this._shopEntry.IsConsumableOnly;
            }
        }
        public override bool IsNonConsumableOnly
        {
            get
            {
                return this._shopEntry.IsNonConsumableOnly;
            }
        }
        public override bool NonConsumableAndOwned
        {
            get
            {
                // Built from the wrapped entry's two flags rather than from its own
                // NonConsumableAndOwned.
                return this._shopEntry.IsNonConsumableOnly && this._shopEntry.IsGameItemsOwned;
            }
        }
        #endregion

        public override System.Collections.ObjectModel.ReadOnlyCollection<Dependency> Dependencies
        {
            get
            {
                // A new list is built on every read, with the proxy's dependencies first; Concat
                // keeps duplicates.
                List<Dependency> dependencies = new List<Dependency>(base.Dependencies.Concat(_shopEntry.Dependencies));
                return new System.Collections.ObjectModel.ReadOnlyCollection<Dependency>(dependencies);
            }
        }
        public override bool ContainsOwnedItemsReducingCost { get { return _shopEntry.ContainsOwnedItemsReducingCost; } }
    }
}
