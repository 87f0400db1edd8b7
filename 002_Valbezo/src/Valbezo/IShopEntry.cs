/*
 * Public contract of a shop entry. It covers purchase and change events, tags parsed from strings,
 * Buy and Give, ownership, kind and promo flags, price, item count and the tag collections.
 * ShopEntry implements it abstractly, and ShopEntryProxy layers its own overrides on top of a
 * wrapped entry.
 */
using System;
using System.Collections.Generic;

namespace Valbezo
{
    public interface IShopEntry
    {
        event Shop.PurchaseCompleteEvent PurchaseCompleted;
        event System.Action SomethingHasChanged;

        bool HasTag(string tagName);
        string GetTagValue(string tagName);
        bool AddTag(string unparsedTag);

        bool Buy();
        bool Give(int quantity);

        bool NonConsumableAndOwned { get; }
        bool HasQuantityPromo { get; }
        bool HasPricePromo { get; }
        bool CanBeBought { get; }
        bool IsGameItemsOwned { get; }
        bool IsShopInApp { get; }
        bool IsShopPack { get; }
        bool IsShopItem { get; }
        bool IsNonConsumableOnly { get; }
        bool IsConsumableOnly { get; }
        bool ContainsOwnedItemsReducingCost { get; }
        int ItemCount { get; }
        string DisplayedPrice { get; }
        string Name { get; }
        ICollection<string> Tags { get; }
        ICollection<string> TagValues { get; }
        PricePromo PricePromo { get; set; }
        QuantityPromo QuantityPromo { get; set; }
        bool HasPromo { get; }
        Price Price { get; set; }
    }
}
