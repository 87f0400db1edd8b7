/*
 * Shows or hides a promo sprite on a menu stage according to live variables named "Promo." plus a
 * shop entry name. While the stage is entered, it listens for live-variable updates and evaluates
 * again on each one. With the default shop tag, the sprite shows if any available tagged entry has
 * a promo variable. Otherwise only the entry named by ShopEntryName is checked.
 */
using UnityEngine;
using System.Collections.Generic;
using Valbezo;

public class PromoButton : MenuStageComponent
{
    [SerializeField] private UISprite _promoSpriteShop;
    [SerializeField] private string _shopTag = "AppearsInShopMenu";
    [SerializeField] private string _shopEntryName = string.Empty;

    private List<ShopEntry> _availableShopEntries = new List<ShopEntry>();

    public string ShopEntryName
    {
        get { return _shopEntryName; }
        // Assignable only while still empty; later assignments are ignored.
        set
        {
            if (_shopEntryName == string.Empty)
            {
                _shopEntryName = value;
            }
        }
    }

    public override void OnEnterStage()
    {
        LiveVariablesSystem.Instance.OnLiveVariablesUpdated += OnPromoUpdated;
        // Also evaluated once right away, since no update may arrive while the stage is shown.
        OnPromoUpdated();
    }

    public override void OnLeaveStage()
    {
        LiveVariablesSystem.Instance.OnLiveVariablesUpdated -= OnPromoUpdated;
    }

    public void OnPromoUpdated()
    {
        // Hidden first, so the sprite ends up shown only if a check below turns it on.
        NGUITools.SetActive(_promoSpriteShop.gameObject, false);

        if (_shopTag == "AppearsInShopMenu")
        {
            // The list is rebuilt on each update so it holds only the currently tagged entries.
            _availableShopEntries.Clear();
            _availableShopEntries.AddRange(Shop.Instance.GetShopEntriesWithTag(_shopTag));
            // Drops entries whose dependencies fail, and owned non-consumables unless they also
            // carry the tag plus "EvenIfOwned".
            _availableShopEntries.RemoveAll(item => !item.DependenciesAreSatisfied(false) || (item.NonConsumableAndOwned && !item.HasTag(_shopTag + "EvenIfOwned")));

            foreach (ShopEntry shopEntry in _availableShopEntries)
            {
                // A single match is enough to show the sprite; with no match it stays hidden.
                if (LiveVariablesSystem.Instance.LiveVariables.IsVariableExist("Promo." + shopEntry.Name) && _promoSpriteShop != null)
                {
                    NGUITools.SetActive(_promoSpriteShop.gameObject, true);
                }
            }
        }

        else if (ShopEntryName != string.Empty && _promoSpriteShop != null)
        {
            NGUITools.SetActive(_promoSpriteShop.gameObject, LiveVariablesSystem.Instance.LiveVariables.IsVariableExist("Promo." + ShopEntryName));
        }
    }
}
