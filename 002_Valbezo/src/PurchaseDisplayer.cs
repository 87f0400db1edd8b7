using UnityEngine;

/// <summary>
/// Shows one shop entry with buy and restore buttons, and swaps a spinner and localized status text
/// as the store reports back.
/// </summary>
public class PurchaseDisplayer : AbstractShopDisplayer
{
	[SerializeField]
	private GameObject _buyButton;// Pièce pour acheter le produit
	[SerializeField]
	private GameObject _restoreButton;// Bouton Restore Purcases
	[SerializeField]
	private GameObject _exitButton;// Bouton pour quitter

	#region UI references
	[SerializeField]
	private UILabelValbezo _titleLabel;// Libellé du titre du produit
	[SerializeField]
	private UILabelValbezo _descLabel;// Libellé de la description du produit

	[SerializeField]
	private UISprite _sprite;// Image du produit

	[SerializeField]
	private UILabelValbezo _buttonLabel;// Libellé du bouton pour acheter le produit
	[SerializeField]
	private UILabel _priceLabel;// Libellé du prix du produit

	[SerializeField]
	private UILabelValbezo _statusLabel;// Libellé donnant le résultat de la transaction (OK, Impossible, Achat déjà fait)
	[SerializeField]
	private UILabelValbezo _purchasingLabel;// Objet affichant que la transaction est en cours
	[SerializeField]
	private GameObject _processingPurchase;// Sablier pour indiquer que la transaction est en cours

	#endregion

	private Valbezo.ShopEntry _shopEntry;
	private Valbezo.ShopEntry _buyingEntry;
	private System.Action<bool> _onPurchaseComplete;
	private System.Action _onRestoreComplete;
	private System.Action _onBuyClick;
	/// <summary>
	/// Set from the moment a buy or restore starts until its result arrives, so callers can tell
	/// whether the panel may close.
	/// </summary>
	private bool _purchasing;
	private bool _displayRestore = true;

	#region Clefs de loc
	private static readonly string _purchasingKeyLoc = "InApp_Purchasing";
	private static readonly string _purchaseCompleteKeyLoc = "InApp_Purchase_Completed";
	private static readonly string _restoringKeyLoc = "InApp_Restoring";
	private static readonly string _restoreCompleteKeyLoc = "InApp_Restore_Completed";
	private static readonly string _errorAlreadyBoughtTodayKeyLoc = "InApp_Error_Already_Bought_Today";
	private static readonly string _errorCanceledKeyLoc = "InApp_Error_Canceled";
	private static readonly string _errorInvalidItemKeyLoc = "InApp_Error_Invalid_Item";
	private static readonly string _errorUnknownKeyLoc = "InApp_Error_Unknown";
	private static readonly string _connectionErrorKeyLoc = "InApp_Error_Connection";
	#endregion


	public bool Purchasing { get { return _purchasing; } }

	/// <summary>
	/// Init reads this entry without a null check, so the entry must be set before Init is called.
	/// A list reuses its rows: each entry set starts with its buy button and price and no status.
	/// </summary>
	protected override void OnSetShopEntry(Valbezo.ShopEntry shopEntry)
	{
		_shopEntry = shopEntry;
		Init(_onPurchaseComplete, _onRestoreComplete, _onBuyClick, _displayRestore);
	}


	/// <param name="displayRestore">
	/// If set to <c>false</c> will not display "Restore" button even if _restoreButton is not null.
	/// </param>
	public void Init (System.Action<bool> onPurchaseComplete, System.Action onRestoreComplete, System.Action onBuyClick, bool displayRestore)
	{
		_onPurchaseComplete = onPurchaseComplete;
		_onRestoreComplete = onRestoreComplete;
		_displayRestore = displayRestore;
		_onBuyClick = onBuyClick;
		_purchasing = false;

		// A non-consumable-only entry that is already owned hides the buy button and price, so it
		// cannot be bought twice.
		SafeSetActive(_buyButton, !(_shopEntry.IsNonConsumableOnly && _shopEntry.IsGameItemsOwned));
		SafeSetActive(_priceLabel.gameObject, !(_shopEntry.IsNonConsumableOnly && _shopEntry.IsGameItemsOwned));
	
		if(_restoreButton != null)
		{
			// Restore needs both the shop's platform support and the caller's consent.
			SafeSetActive(_restoreButton, Valbezo.Shop.Instance.InAppsCanBeRestored && _displayRestore);
		}

		SafeSetActive(_statusLabel.gameObject, false);
		SafeSetActive(_processingPurchase, false);
		SafeSetActive(_purchasingLabel.gameObject, false);
	}
	
	/// <summary>
	/// Builds one tab-indented "&lt;Tag&gt;Name@value&lt;/Tag&gt;" line per label or sprite that is
	/// set; gives an empty string when none are.
	/// </summary>
	public string GenerateTags()
	{
		string tags = string.Empty;
		
		if(_titleLabel != null && _titleLabel.KeyLoc != null && _titleLabel.KeyLoc != string.Empty)
		{
			tags += "\t\t\t<Tag>TitleKeyLoc@" + _titleLabel.KeyLoc + "</Tag>\n";
		}
		
		if(_descLabel != null && _descLabel.KeyLoc != null && _descLabel.KeyLoc != string.Empty)
		{
			tags += "\t\t\t<Tag>DescriptionKeyLoc@" + _descLabel.KeyLoc + "</Tag>\n";
		}
		
		if( _sprite != null
		   && _sprite.atlas != null
		   && _sprite.spriteName != null
		   && _sprite.spriteName != string.Empty)
		{
			// Sprite tag value is name, local x, y, z, width, height; for example
			// "Coin,0,12.5,0,64,64".
			tags += "\t\t\t<Tag>Sprite@" + _sprite.spriteName + "," +
					_sprite.transform.localPosition.x + "," +
					_sprite.transform.localPosition.y + "," +
					_sprite.transform.localPosition.z + "," +
					_sprite.width + "," + 
					_sprite.height + "</Tag>\n";
		}
		
		if(_buttonLabel != null && _buttonLabel.KeyLoc != null && _buttonLabel.KeyLoc != string.Empty)
		{
			tags += "\t\t\t<Tag>ButtonKeyLoc@" + _buttonLabel.KeyLoc + "</Tag>\n";
		}
		
		return tags;
	}

	public void OnBuy()
	{
		if (_shopEntry == null)
		{
			return;
		}

		// Set before the UI changes and Buy, so Purchasing is already true if the store answers at
		// once.
		_purchasing = true;
		// Changements coté UI
		if (_restoreButton != null) { SafeSetActive(_restoreButton, false); }
		SafeSetActive(_exitButton, false);
		SafeSetActive(_buyButton, false);
		SafeSetActive(_priceLabel.gameObject, false);
		SafeSetActive(_processingPurchase, true);
		SafeSetActive(_purchasingLabel.gameObject, true);
		// Mise à jour loc pour correspondre à la phase d'achat
		_purchasingLabel.KeyLoc = _purchasingKeyLoc;
		
		// Abonnement à la fin de l'achat
		_buyingEntry = _shopEntry;
		_shopEntry.PurchaseCompleted += OnPurchaseCompleted;
		// Runs before Buy so the caller acts before the store result can arrive.
		if(_onBuyClick != null)
		{
			_onBuyClick();
		}
		// Achat
		_shopEntry.Buy();
	}

	private void OnPurchaseCompleted (string inAppName, Valbezo.Shop.EPurchaseResult result)
	{
		// Unsubscribe first so each OnBuy gets exactly one result, and a later buy does not fire
		// this handler twice.
		_buyingEntry.PurchaseCompleted -= OnPurchaseCompleted;
		// A list refreshed by this purchase may show another entry on this row now: not its result.
		if (_buyingEntry != _shopEntry)
		{
			return;
		}

		// Mise à jour du statut d'aprèas résultat d'achat
		SafeSetActive(_processingPurchase, false);
		SafeSetActive(_statusLabel.gameObject, true);
		SafeSetActive(_purchasingLabel.gameObject, false);	

		SafeSetActive(_exitButton, true);
		if (_restoreButton != null) { SafeSetActive(_restoreButton, Valbezo.Shop.Instance.InAppsCanBeRestored && _displayRestore); }
		
		if(_statusLabel != null)
		{
			switch(result)
			{
				case Valbezo.Shop.EPurchaseResult.SUCCESS:
				// An item already owned counts as a completed purchase for both the message and
				// the callback.
				case Valbezo.Shop.EPurchaseResult.ALREADY_BOUGHT:
					_statusLabel.KeyLoc = _purchaseCompleteKeyLoc;
					break;
				
				case Valbezo.Shop.EPurchaseResult.ALREADY_BOUGHT_TODAY:
					_statusLabel.KeyLoc = _errorAlreadyBoughtTodayKeyLoc;
					break;
				
				case Valbezo.Shop.EPurchaseResult.CANCEL:
					_statusLabel.KeyLoc = _errorCanceledKeyLoc;
					break;
				
				case Valbezo.Shop.EPurchaseResult.INVALID_ITEM:
					_statusLabel.KeyLoc = _errorInvalidItemKeyLoc;
					break;
				
				case Valbezo.Shop.EPurchaseResult.FAILED:
					_statusLabel.KeyLoc = _errorUnknownKeyLoc;
					break;
				
				// Any result not listed above shows the connection error message.
				default:
					_statusLabel.KeyLoc = _connectionErrorKeyLoc;
					break;
			}
		}
		
		// Cleared before the callback so the callback sees the panel as idle.
		_purchasing = false;
		switch(result)
		{
			case Valbezo.Shop.EPurchaseResult.SUCCESS:
			case Valbezo.Shop.EPurchaseResult.ALREADY_BOUGHT:
				if(_onPurchaseComplete != null)
				{
					_onPurchaseComplete(true);
				}
				break;
			
			case Valbezo.Shop.EPurchaseResult.ALREADY_BOUGHT_TODAY:
			case Valbezo.Shop.EPurchaseResult.FAILED:
			// Cancel and invalid item also land here and report false.
			default:
				if(_onPurchaseComplete != null)
				{
					_onPurchaseComplete(false);
				}
				break;
		}
	}

	/// <summary>
	/// No caller is shown in this class, so it may be wired from the restore button in the scene.
	/// </summary>
	private void OnRestorePurchases()
	{
		_purchasing = true;

		if(_restoreButton != null){ SafeSetActive(_restoreButton, false); }
		SafeSetActive(_exitButton, false);
		SafeSetActive(_buyButton, false);
		SafeSetActive(_priceLabel.gameObject, false);
		SafeSetActive(_processingPurchase, true);
		SafeSetActive(_purchasingLabel.gameObject, true);

		_purchasingLabel.KeyLoc = _restoringKeyLoc;
		// Subscribe before starting the restore so a result that comes back at once is not missed.
		Valbezo.Shop.Instance.RestoreNonConsumablesHasFinished += OnRestoreFinished;
		Valbezo.Shop.Instance.RestoreNonConsumable();
	}

	private void OnRestoreFinished()
	{
		Valbezo.Shop.Instance.RestoreNonConsumablesHasFinished -= OnRestoreFinished;

		SafeSetActive(_processingPurchase, false);
		SafeSetActive(_purchasingLabel.gameObject, false);	

		SafeSetActive(_exitButton, true);
		// After a restore, ownership decides between the status message and the buy controls.
		SafeSetActive(_statusLabel.gameObject, _shopEntry.IsGameItemsOwned);
		SafeSetActive(_buyButton, !_shopEntry.IsGameItemsOwned);
		SafeSetActive(_priceLabel.gameObject, !_shopEntry.IsGameItemsOwned);

		if(_statusLabel != null)
		{
			_statusLabel.KeyLoc = _restoreCompleteKeyLoc;
		}
		
		if(_onRestoreComplete != null)
		{
			_onRestoreComplete();
		}
		
		// Cleared after the callback, unlike the purchase path, so the callback still sees
		// Purchasing as true.
		_purchasing = false;
	}

	/// <summary>
	/// Every optional object goes through this so a reference left empty in the scene is skipped
	/// rather than throwing.
	/// </summary>
	private void SafeSetActive(GameObject go, bool active)
	{
		if(go != null)
		{
			NGUITools.SetActive(go, active);
		}
	}
}
