/*
 * Shows a promo label and sprite for a shop entry when the live variables hold a "Promo." value
 * for its name, and hides both otherwise. It re-evaluates on assignment and on every
 * live-variables update, subscribing in Awake and unsubscribing in OnDestroy.
 */
using UnityEngine;

public class PromoInfoDisplayer : AbstractShopDisplayer 
{
	[SerializeField] private UILabelValbezo _promoLabel = null;
	[SerializeField] private UISprite _promoSprite = null;

	private string _shopEntryName = string.Empty;
	
	protected override void OnSetShopEntry(Valbezo.ShopEntry shopEntry)
	{
		_shopEntryName = shopEntry.Name;
		DisplayPromo();
	}
	
	private void Awake()
	{
		Valbezo.LiveVariablesSystem.Instance.OnLiveVariablesUpdated += OnPromoUpdated;
	}
	
	private void OnDestroy()
	{
		Valbezo.LiveVariablesSystem.Instance.OnLiveVariablesUpdated -= OnPromoUpdated;
	}
	
	private void OnPromoUpdated()
	{
		DisplayPromo();
	}
	
	public void DisplayPromo()
	{
		if(_promoLabel != null)
		{
			string promoText;
			if(Valbezo.LiveVariablesSystem.Instance.LiveVariables.GetVariable("Promo."+_shopEntryName, out promoText))
			{
				// If the promo value localises, it is set as a key so it displays localised; if
				// the lookup returns null, the raw value is shown as text.
				string locText = Valbezo.ValbezoLocManager.GetLocalisation(promoText);
				if(locText != null)
				{
					_promoLabel.KeyLoc = promoText;
				}
				else
				{
					_promoLabel.text = promoText;
				}
				
				NGUITools.SetActive(_promoSprite.gameObject, true);
				NGUITools.SetActive(_promoLabel.gameObject, true);
			}
			else
			{
				NGUITools.SetActive(_promoSprite.gameObject, false);
				NGUITools.SetActive(_promoLabel.gameObject, false);
			}
			
		}
	}
}
