/*
 * Shows the episode-unlocked popup. The third argument selects its content: "Facebook" shows
 * friends' answers in placeholders, "GoldStar" the stars text, and anything else the in-app
 * purchase text. The stored callback receives true when the player chooses to play and false on
 * back, and OnFacebook sends a help request for the episode.
 */
using UnityEngine;
using System.Collections.Generic;

using Valbezo;

public class CongratulationsPopup : PopupWithFbPicts
{
	[SerializeField]
	private UILabelValbezo _scoreCollectStarsUnlockLabel;
	[SerializeField]
	private UILabel _CollectFbAnswerLabel;
	
	[SerializeField]
	private UILabel _InAppUnlockLabel;
	
	//Label Containers
	[SerializeField]
	private GameObject _FbContainer;
	[SerializeField]
	private GameObject _StarsContainers;
	[SerializeField]
	private GameObject _IAPContainer;
	
	private System.Action<bool> _callbackFinished = null;//true if play, false if not
	
	private int _episodeIndex = -1;
	public override void ShowPopup(params object[] args)
	{
		// Expects the episode index as an int, an Action<bool> callback and a message. With fewer
		// than three arguments it logs an error and closes at once.
		if( args == null || args.Length < 3 )
		{
			ValbezoDebug.LogError( "[EpisodePopup] no episode index! args should include the level index!" );
			OnFinish();
			return;
		}
		_episodeIndex = (int)args[0];
		
		if( args.Length >= 2 )
		{
			_callbackFinished = (System.Action<bool>)args[1];
		}
		else 
		{
			_callbackFinished = null;
		}
		
		string message = args[2].ToString();
		if(message == "Facebook") //Facebook answers to unlock episode!
		{
			_FbContainer.SetActive(true);
			_StarsContainers.SetActive(false);
			_IAPContainer.SetActive(false);

			// Placeholders stay visible up to the episode's required answer count. For example, 3
			// responses with 5 placeholders activates the first 3.
			int maxNumberOfResponses = HighLevelGameFlow.episodesUnlockInfos[_episodeIndex].numberOfFacebookResponses;
			
			if(_CollectFbAnswerLabel != null)
				_CollectFbAnswerLabel.text = ValbezoLocManager.GetLocalisation("Popup_EpisodeUnlocked_Facebook_Desc").Replace("@EpisodeNumber@", (_episodeIndex + 1).ToString());
			
			for(int i = 0; i < _FbPlaceHolder.Length; ++i)
				_FbPlaceHolder[i].gameObject.SetActive( i < maxNumberOfResponses );
			
			List<string> _names = HighLevelGameFlow.GetFbAnswerListForEpisode(_episodeIndex);
			UpdateFriendsTextureAndName(_names);
		}
		else if(message == "GoldStar") //Gold star collect method is in use!
		{
			_IAPContainer.SetActive(false);
			_FbContainer.SetActive(false);
			_StarsContainers.SetActive(true);
			
			int maxStars = HighLevelGameFlow.episodesUnlockInfos[_episodeIndex].numberOfGoldStars;
			if(_scoreCollectStarsUnlockLabel != null)
				_scoreCollectStarsUnlockLabel.text = ValbezoLocManager.GetLocalisation("Popup_EpisodeUnlocked_Stars_Desc")
					.Replace("@EpisodeNumber@", (_episodeIndex + 1).ToString());
		}
		else //IAP
		{
			_IAPContainer.SetActive(true);
			_FbContainer.SetActive(false);
			_StarsContainers.SetActive(false);
			
			if(_InAppUnlockLabel != null)
				_InAppUnlockLabel.text = ValbezoLocManager.GetLocalisation("Popup_EpisodeUnlocked_IAP_Desc")
					.Replace("@EpisodeNumber@", (_episodeIndex + 1).ToString());
		}
	}

    /// <summary>
    /// Back reports false to the callback before closing.
    /// </summary>
    public override void OnBackActionCalled()
    {
        if (_callbackFinished != null)
        {
            _callbackFinished(false);
        }

        base.OnFinish();
    }

	//Button Callback
	private void OnFacebook()
	{
		EpisodeUnlockAppRequests.Instance.MakeAnHelpRequest( _episodeIndex );
	}
	
	/// <summary>
	/// Reports true to the callback, then closes the popup.
	/// </summary>
	public void PlayLevelDirectly()
	{
		if (_callbackFinished != null)
		{
			_callbackFinished(true);
		}
		OnFinish();
	}
}
