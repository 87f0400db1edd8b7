/*
 * Fills the episode-unlock popup from its arguments. The first argument is a level index, which is
 * mapped to a zero-based episode index. The optional second argument is an Action that runs after
 * a purchase attempt. The popup shows the star and Facebook-answer progress, the friends' pictures
 * and a screenshot. It shows the purchase block only when the shop has an entry named
 * "UnlockEpisode" plus the episode number. OnPurchase closes this popup and queues a BuyPopup for
 * that same entry. OnFacebook hands the episode to EpisodeUnlockAppRequests, which sends a help
 * request.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Valbezo;

public class EpisodePopup : PopupWithFbPicts
{
	[SerializeField] 
	private UILabelValbezo _scoreCollectStarsLabel;
	[SerializeField] 
	private UILabel _scoreCollectedStars;

	[SerializeField]
	private GameObject _purchaseGameObject;
	[SerializeField]
	private GameObject _facebookGameObject;

	[SerializeField]
	private UILabelValbezo _episodeTitle;
	[SerializeField] 
	private UILabelValbezo _CollectFbAnswerLabel;
	[SerializeField] 
	private UILabel _CollectFbAnswerCounter;

	[SerializeField]
	private BuyPopup _buyPopup;

	[SerializeField] 
	private List<string> _episodeScreenshotName;
	[SerializeField] 
	private UISprite _screenshotSprite;

	[SerializeField] 
	private PromoInfoDisplayer _promoInfoDisplayer;
	[SerializeField] 
	private InAppPriceDisplayer _inAppPriceDisplayer;

	/// <summary>
	/// Stays -1 until ShowPopup resolves an episode, so OnPurchase refuses to build a buy popup
	/// before then.
	/// </summary>
	private int _episodeIndex = -1;
	private Action _callbackFinished;
	
	public override void ShowPopup(object[] args) 
	{
		if (args == null || args.Length < 1) {
			ValbezoDebug.LogError ("[EpisodePopup] no episode index! args should include the level index!");
			OnFinish ();
			return;
		}

		// `as int?` gives null unless args[0] is a boxed int, so an index passed as another
		// numeric type or a string fails here.
		int? levelIndex = args[0] as int?;
		if (!levelIndex.HasValue) {
			ValbezoDebug.LogError ("[EpisodePopup] null level index!");
			OnFinish ();
			return;
		}

		int levelInd = levelIndex.Value;
		// The episode index is zero-based, while titles and shop entry names use index + 1; for
		// example, episode index 2 shows episode 3 and uses "UnlockEpisode3".
		_episodeIndex = HighLevelGameFlow.GetEpisodeIndex (levelInd);
		if (_episodeTitle) {
			_episodeTitle.KeyLoc = ValbezoLocManager.GetLocalisation("Popup_EpisodeUnlock_Title").Replace("@EpisodeNumber@", (_episodeIndex + 1).ToString());
		}	

		if (args.Length >= 2) {
			// The direct cast throws if args[1] is anything other than an Action or null.
			_callbackFinished = (Action)args[1];
		} else {
			_callbackFinished = null;
		}

		// Screenshots are indexed from the previous episode, so episode index 1 uses list entry 0;
		// index 0 passes -1 and shows no screenshot.
		DisplayEpisodeScreenshot (_episodeIndex - 1);

		// episodesUnlockInfos is indexed directly by the episode index with no bounds check.
		int numberOfGoldStarsNeeded = HighLevelGameFlow.episodesUnlockInfos[_episodeIndex].numberOfGoldStars;
		if (_scoreCollectStarsLabel) {
			_scoreCollectStarsLabel.KeyLoc = ValbezoLocManager.GetLocalisation ("Popup_EpisodeUnlock_Stars_Desc").Replace ("@NumberStarsRequired@", numberOfGoldStarsNeeded.ToString());
		}
		
		if (_scoreCollectedStars) {
			// Shows collected stars against the requirement, for example "7/20".
			_scoreCollectedStars.text = HighLevelGameFlow.GetNumberOfGoldStars(levelInd) + "/" + numberOfGoldStarsNeeded;
		}

		int numberOfFacebookResponseNeeded = HighLevelGameFlow.episodesUnlockInfos[_episodeIndex].numberOfFacebookResponses;
		if (_CollectFbAnswerLabel) {
			_CollectFbAnswerLabel.KeyLoc = ValbezoLocManager.GetLocalisation ("Popup_EpisodeUnlock_Facebook_Desc").Replace ("@NumberFriendsRequired@", numberOfFacebookResponseNeeded.ToString());
		}

		List<string> fbAnswers = HighLevelGameFlow.GetFbAnswerListForEpisode (_episodeIndex);
		if (_CollectFbAnswerCounter) {
			_CollectFbAnswerCounter.text = fbAnswers.Count + "/" + numberOfFacebookResponseNeeded;
		}
		
		UpdateFriendsTextureAndName (fbAnswers);
		
		// One placeholder is shown per required response, not per answer already received.
		DisplaySpriteFriends ();

		// This name must match the one OnPurchase sends to the buy popup, or the price shown and
		// the item bought would differ.
		ShopEntry episodeShopEntry = Shop.Instance.GetShopEntry( "UnlockEpisode" + (_episodeIndex + 1));		
		if (episodeShopEntry != null) {
			NGUITools.SetActive(_purchaseGameObject, true);

			if (_promoInfoDisplayer)
			{
				_promoInfoDisplayer.SetShopEntry(episodeShopEntry);
			}

			if (_inAppPriceDisplayer)
			{
				_inAppPriceDisplayer.SetShopEntry(episodeShopEntry);
			}
		} else {
			NGUITools.SetActive(_purchaseGameObject, false);
		}

		// The Facebook block's visibility depends only on FacebookSystem.IsEnabled, independently
		// of the purchase block.
		NGUITools.SetActive(_facebookGameObject, FacebookSystem.Instance.IsEnabled);
	}

	private void DisplayEpisodeScreenshot(int episodeId)
	{
		// A negative id or one past the end of the list leaves the sprite's current spriteName
		// unchanged.
		if (_screenshotSprite != null && episodeId >= 0 && _episodeScreenshotName.Count > episodeId) {
			_screenshotSprite.spriteName = _episodeScreenshotName [episodeId];
			_screenshotSprite.MakePixelPerfect ();
		}
	}

	#region FB Functions

	private void DisplaySpriteFriends()
	{
		int fbHelpSentCount = HighLevelGameFlow.GetFbAnswerCountForEpisode(_episodeIndex);
		int fbWaitingAnswer = HighLevelGameFlow.episodesUnlockInfos[_episodeIndex].numberOfFacebookResponses;
		
		for (int i = 0; i < _FbPlaceHolder.Length ; ++i) {
			// For example, with 3 required responses and 5 placeholders, placeholders 0 to 2 are
			// shown and 3 to 4 are hidden.
			if(i < fbWaitingAnswer)
				_FbPlaceHolder[i].gameObject.SetActive(true);
			else
				_FbPlaceHolder[i].gameObject.SetActive(false);
		}
	}

	#endregion

	#region IValbezoMenu

	public override void OnBackActionCalled()
	{
		OnFinish();
	}

	#endregion

	#region Ugui input handler callbacks - Bought button

	private void OnPurchase()
	{
		// This popup closes first, and the buy popup is then queued through NotificationsManager.
		OnFinish();

		if (_episodeIndex >= 0 && _buyPopup != null) {
			// The arguments are the entry name, a completion callback and true; the callback
			// ignores its success flag, so _callbackFinished runs whether or not the purchase went
			// through.
			PopupArguments buyPopupArguments = new object[] { "UnlockEpisode" + (_episodeIndex + 1), new Action<bool>( (bool success) =>
			                                                                                                                    {
				if (_callbackFinished != null) {
					_callbackFinished();
				}
			}), true };

			NotificationsManager.AskForPopup(_buyPopup, buyPopupArguments, true);
		} else {
			ValbezoDebug.LogError ("[EpisodePopup] no popup!");
		}		
	}

	private void OnFacebook()
	{
		// Login, if needed, and the request dialog are handled by EpisodeUnlockAppRequests.
		EpisodeUnlockAppRequests.Instance.MakeAnHelpRequest(_episodeIndex);	
	}

	#endregion
}
