/*
 * Sets up one level button on the stage-selection screen from saved progress: the best score, the
 * stars reached, the puzzle pieces collected and, when the episode is locked, what unlocking still
 * needs (Facebook answers, gold stars and a shop offer). Init must run before a click, because
 * OnChoose relies on the HUD and level that Init stores and otherwise only logs an error. A locked
 * episode disables the play button and hides the score and stars.
 */
using UnityEngine;
using System.Collections.Generic;
using Valbezo;

public class LevelSelectionButton : MonoBehaviour
{
    [SerializeField]
    UILabel _scoreLabel;

    [SerializeField]
    UISprite _highScoreSprite;

    [SerializeField]
    UILabelValbezo _stageLabel;
    static readonly string _baseStageKeyLoc = "Stage_Title";

    [SerializeField]
    UISprite _bronzeStarSprite;
    [SerializeField]
    UISprite _silverStarSprite;
    [SerializeField]
    UISprite _goldStarSprite;

    [SerializeField]
    UISprite _PuzzleBackgroundSprite;
    [SerializeField]
    UISprite _PuzzleBackgroundLockedSprite;

    [SerializeField]
    List<UISprite> _puzzlePieces = new List<UISprite>();

    [SerializeField]
    GameObject _containerFBFriends;
    [SerializeField]
    List<UISprite> _spriteLockedFriends;
    [SerializeField]
    List<UISprite> _spriteUnLockedFriends;

    [SerializeField]
    GameObject _containerStarsNeeded;
	[SerializeField]
	GameObject _containerStars;
	[SerializeField]
    UILabel _labelStarsNeeded;

    [SerializeField]
    UIButton _buttonPlay;

    [SerializeField]
    PromoButton _promoButton;

    int _levelIndex;
    /// <summary>
    /// Stays -1 until Init sets it from the level index.
    /// </summary>
    int _episodeIndex = -1;
    HUDPlayStage _playStage;
    bool _episodeLocked;

    public void Init(HUDPlayStage playStage, int levelIndex, bool episodeLocked)
    {
        _levelIndex = levelIndex;
        _playStage = playStage;
        _episodeLocked = episodeLocked;

        _episodeIndex = HighLevelGameFlow.GetEpisodeIndex(levelIndex);

        int bestScore = HighLevelGameFlow.GetBestScore(levelIndex);
        if(_buttonPlay != null)
        {
            _buttonPlay.isEnabled = !_episodeLocked;
        }
		if(_scoreLabel != null)
		{
			_scoreLabel.text = bestScore.ToString();

            NGUITools.SetActive(_scoreLabel.gameObject, !_episodeLocked);
		}
        if (_highScoreSprite != null)
        {
            NGUITools.SetActive(_highScoreSprite.gameObject, !_episodeLocked);
        }
        if(_stageLabel != null)
        {
			_stageLabel.KeyLoc = string.Empty; 
			// The key is the prefix plus the level index, and "$Number" is replaced by the index
			// plus one. For level 0 the key is "Stage_Title0" and the label shows 1.
			_stageLabel.text = ValbezoLocManager.GetLocalisation(_baseStageKeyLoc + levelIndex).Replace("$Number", (levelIndex+1).ToString());
        }

        InGameStageOceanRun gameflow = InGameStageOceanRun.Instance;
        if (_bronzeStarSprite != null)
        {
            // Each star is shown on its own test: it appears when the best score reaches that
            // star's threshold from the in-game stage flow.
            _bronzeStarSprite.gameObject.SetActive(bestScore >= gameflow.GetBronzeStarThreshold(levelIndex));
        }
        if (_silverStarSprite != null)
        {
            _silverStarSprite.gameObject.SetActive(bestScore >= gameflow.GetSilverStarThreshold(levelIndex));
        }
        if (_goldStarSprite != null)
        {
            _goldStarSprite.gameObject.SetActive(bestScore >= gameflow.GetGoldStarThreshold(levelIndex));
        }

		if(_containerStars != null)
		{
			_containerStars.SetActive(!_episodeLocked);
		}

        int numberOfPuzzlePieceCollected = HighLevelGameFlow.GetNumberOfObjectivesCollected(levelIndex);
        for (int i = 0; i < _puzzlePieces.Count; i++)
        {
            // Piece i shows once more than i pieces are collected. With 2 collected, pieces 0 and
            // 1 show and the rest stay hidden.
            _puzzlePieces[i].gameObject.SetActive(numberOfPuzzlePieceCollected >= i + 1);
        }

        if (_PuzzleBackgroundSprite != null)
        {
            // Locked levels get a cyan background plus the lock sprite, and unlocked levels get a
            // grey background.
            _PuzzleBackgroundSprite.color = _episodeLocked ? Color.cyan : Color.grey;
            _PuzzleBackgroundLockedSprite.gameObject.SetActive(_episodeLocked);
        }


        // This is read for every level, locked or not, using the episode index found above. It
        // feeds the stars-needed label.
        int goldStarNeedToUnlock = HighLevelGameFlow.episodesUnlockInfos[_episodeIndex].numberOfGoldStars;
        if (_containerFBFriends != null)
        {

            _containerFBFriends.SetActive(_episodeLocked && Valbezo.FacebookSystem.Instance.IsEnabled);
            if (_episodeLocked && Valbezo.FacebookSystem.Instance.IsEnabled)
            {
                int fbFriendsAlreadyDone = HighLevelGameFlow.GetFbAnswerCountForEpisode(_episodeIndex);
                int fbFriendsNeeded = HighLevelGameFlow.episodesUnlockInfos[_episodeIndex].numberOfFacebookResponses;

                // Slots are shown up to each count and hidden past it. Needing 3 answers with 1
                // done and 5 slots, locked slots 0 to 2 show and only unlocked slot 0 shows.
                for (int i = 0; i < _spriteLockedFriends.Count; i++)
                {
                    if (i < fbFriendsNeeded)
                    {
                        _spriteLockedFriends[i].gameObject.SetActive(true);
                    }
                    else
                    {
                        _spriteLockedFriends[i].gameObject.SetActive(false);
                    }
                }

                for (int i = 0; i < _spriteUnLockedFriends.Count; i++)
                {
                    if (i < fbFriendsAlreadyDone)
                    {
                        _spriteUnLockedFriends[i].gameObject.SetActive(true);
                    }
                    else
                    {
                        _spriteUnLockedFriends[i].gameObject.SetActive(false);
                    }
                }

            }

        }


		if(_containerStarsNeeded != null)
		{
            _containerStarsNeeded.SetActive(_episodeLocked);

			if(_episodeLocked && _labelStarsNeeded != null)
			{		
				// Shows the gold stars this lookup returns for the level over the episode's unlock
				// requirement, for example "4/10".
				_labelStarsNeeded.text = HighLevelGameFlow.GetNumberOfGoldStars(levelIndex) + "/" + goldStarNeedToUnlock;
			}
		}


        if (_episodeLocked)
        {
            // _promoButton is optional, so it is checked before each use.
            if (_promoButton != null)
            {
                NGUITools.SetActive(_promoButton.gameObject, true);
            }
            // Offer names count episodes from 1, so episode index 0 looks up "UnlockEpisode1".
            ShopEntry shopEntry = Shop.Instance.GetShopEntry("UnlockEpisode"+(_episodeIndex + 1));
            // The promo button was just shown. With no matching offer it is hidden again;
            // otherwise it is pointed at the offer and refreshed.
            if (_promoButton != null && shopEntry != null)
            {
                _promoButton.ShopEntryName = shopEntry.Name;
                _promoButton.OnPromoUpdated();
            }
            else if (_promoButton != null)
            {
                NGUITools.SetActive(_promoButton.gameObject, false);
            }
        }
        else if (_promoButton != null)
        {
            NGUITools.SetActive(_promoButton.gameObject, false);
        }
    }

    void OnChoose()
    {
        // Routes a selection to the stage HUD, taking the locked-episode path when Init was given
        // a locked episode.
        if(_playStage == null)
        {
            ValbezoDebug.LogError("[Menu.PlayStage] LevelSelectionButton has not been initialized!");
        }
        else
        {
            if(_episodeLocked)
            {
                _playStage.PlayLevelLockedEpisode(_levelIndex);
            }
            else
            {
                _playStage.PlayLevel(_levelIndex);
            }
        }
    }
}
