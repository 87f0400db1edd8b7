/*
 * Menu stage for Facebook connection and two page-like gifts. While the stage is active it listens
 * to FacebookSystem login and logout. A successful login requests likes for two page IDs. The
 * answer sets the liked flags, grants the gift once per page through a stored flag, and refreshes
 * the UI. updateUI hides the gift widgets of liked pages and switches the connect button label and
 * profile name and picture. It hides the button when Facebook is disabled. Clicking connect either
 * asks for logout confirmation or starts a login.
 */
using UnityEngine;
using Valbezo;

public class HUDFacebookStage : MenuStage
{
	private const string					_valbezoID		= "100000000000001";
	private const string					_gartaroID			= "100000000000002";

	[SerializeField]						private int 		_shopGiftAmount	= 0;
	[SerializeField]						private string		_shopGiftName	= "Dollars";
	
	[SerializeField]						private UILabel						_FbName			= null;
	[SerializeField]						private UITexture					_FbTexture		= null;

	/// <summary>
	/// Kept only in memory and set only in LikesConfirmation, so gifts stay visible until likes are
	/// confirmed after a login.
	/// </summary>
	private bool							_isValbezoPageLiked	= false;

	private bool							_isGARTAROPageLiked		= false;



	[SerializeField]						private UIButton					_connectButton	= null;

	[SerializeField]						private UISprite					_GARTAROLikeGift	= null;
	[SerializeField]						private UILabel	  					_GARTAROLikeGiftAmount = null;
	[SerializeField]						private UISprite					_ValbezoGift		= null;
	[SerializeField]						private UILabel	  					_ValbezoLikeGiftAmount = null;

	[SerializeField]						private AbstractValbezoPopup			_popupYesNoPrefab= null;

	override protected void OnEnterStage()
	{
		base.OnEnterStage();

		// Subscribed on enter and removed in OnLeaveStage, so these handlers only run while the
		// stage is active.
		Valbezo.FacebookSystem.Instance.loginCompletedEvent += OnFacebookLogin;
		Valbezo.FacebookSystem.Instance.loggedOutEvent += OnFacebookLogout;
		updateUI();
	}

	override protected void OnLeaveStage()
	{
		base.OnLeaveStage();
		Valbezo.FacebookSystem.Instance.loginCompletedEvent -= OnFacebookLogin;
		Valbezo.FacebookSystem.Instance.loggedOutEvent -= OnFacebookLogout;
	}

	
	private void OnGARTAROLikeClick()
	{
		// Opens the page for this ID in the external browser.
		Application.OpenURL("https://www.facebook.com/" + _gartaroID);
	}

	private void OnValbezoLikeClick()
	{
		Application.OpenURL("https://www.facebook.com/" + _valbezoID);
	}

	private void OnConnectClick()
	{
		Debug.Log("[FacebookPanel] OnConnectClick");
		FacebookSystem facebookSystem = FacebookSystem.Instance;

		if (facebookSystem != null)
		{
			if (facebookSystem.IsLoggedIn)
			{
				// YesConfirm is passed in the popup args, so logout waits for the player to
				// confirm.
				object[] args = new object[] { "Facebook_DisconnectPopup_Title", "Facebook_DisconnectPopup_Desc", (System.Action)YesConfirm, null };
				NotificationsManager.AskForPopup( _popupYesNoPrefab, args , true);
			}
			else
			{
				// The login result arrives later through loginCompletedEvent in OnFacebookLogin.
				facebookSystem.Login(string.Empty);
			}
		}
	}
	
	private void YesConfirm()
	{
		if (FacebookSystem.Instance != null)
		{
			FacebookSystem.Instance.Logout();
			// The UI is refreshed right away. OnFacebookLogout refreshes it again if the event
			// fires.
			updateUI();
		}
	}

	private void GiveBonusMoneyOnce(string page)
	{
		int checker;
		// The key is the page ID plus "Given". Any stored value means the gift was already granted
		// for that page.
		if (!UserSettingsSystem.CurrentSave.GetStoredValue(EEnvDict.Player, page + "Given", out checker))
		{
			GameItem moneyItem = Shop.Instance.GetGameItem(_shopGiftName);

			// Falls back to the shop's money item when _shopGiftName is not found.
			if (moneyItem == null)
				moneyItem = Shop.Instance.GetGameItem(Shop.Instance.MoneyName);
			
			if (moneyItem != null)
				moneyItem.Give(_shopGiftAmount);

			// The flag is stored even if neither item was found, so no later attempt is made.
			UserSettingsSystem.CurrentSave.SetStoredValue (EEnvDict.Player, page + "Given", 1);
		}
	}

	private void updateUI()
	{
		if (_GARTAROLikeGiftAmount != null)
		{
			_GARTAROLikeGiftAmount.enabled = !_isGARTAROPageLiked;
		}
		
		if (_GARTAROLikeGift != null)
		{
			_GARTAROLikeGift.enabled = !_isGARTAROPageLiked;
		}

		if (_ValbezoLikeGiftAmount != null)
		{
			_ValbezoLikeGiftAmount.enabled = !_isValbezoPageLiked;
		}

		if (_ValbezoGift != null)
		{
			_ValbezoGift.enabled = !_isValbezoPageLiked;
		}
		
		if (_connectButton != null)
		{
			// FacebookSystem.Instance is dereferenced here without a null check.
			if (FacebookSystem.Instance.IsEnabled)
			{
				Debug.Log ("[HUDFacebook] UpdateUI, logged in :" + FacebookSystem.Instance.IsLoggedIn);
				if (FacebookSystem.Instance.IsLoggedIn)
				{
					_connectButton.GetComponentInChildren<UILabelValbezo>().KeyLoc = "Facebook_Disconnect";
					if (_FbName != null)
						FacebookSystem.Instance.ProfileDetailsHelper.GetProfileName("me", (res, id) => 
                      { _FbName.text = res; });
					if (_FbTexture != null)
						FacebookSystem.Instance.ProfileDetailsHelper.GetTextureFromFbId("me", (res, id, text2D) => 
                      { if (res){ _FbTexture.mainTexture = text2D; }});
				}
				else
				{
					_connectButton.GetComponentInChildren<UILabelValbezo>().KeyLoc = "Facebook_Connect";
					if (_FbName != null)
						_FbName.text = string.Empty;
					if (_FbTexture != null)
						_FbTexture.mainTexture = null;
				}
			}
			else
			{
				// With Facebook disabled the connect button is hidden.
				NGUITools.SetActive(_connectButton.gameObject, false);
			}
		}
		else if (FacebookSystem.Instance.IsEnabled)
		{
			ValbezoDebug.LogError("[HUDFacebookStage] Your Facebook plugin is enabled but there is no Connection button.");
		}
	}
	
	private void LikesConfirmation(bool success)
	{
		FacebookSystem facebook = FacebookSystem.Instance;
		
		if (success)
		{
			// Flags change only when the request succeeds. On failure the old values stay, but the
			// UI is still refreshed.
			_isGARTAROPageLiked = facebook.LikesHelper.IsLiked(_gartaroID);
			_isValbezoPageLiked = facebook.LikesHelper.IsLiked(_valbezoID);
			
			if (_isGARTAROPageLiked)
			{
				GiveBonusMoneyOnce(_gartaroID);		
			}

			if (_isValbezoPageLiked)
			{
				GiveBonusMoneyOnce(_valbezoID);	
			}
		}
		
		updateUI();
	}
	
	private void OnFacebookLogin(bool success)
	{
		if (success)
		{
			// Likes are requested only after a successful login.
			FacebookSystem.Instance.LikesHelper.RequestLikes(LikesConfirmation, new string[] { _gartaroID, _valbezoID });
		}

		updateUI();
	}
	
	private void OnFacebookLogout()
	{
		ValbezoDebug.Log("[HUDFacebookStage] facebook logout ");
		updateUI();
	}
	

	protected virtual void AfterSystemPopup()
	{
	}
}
