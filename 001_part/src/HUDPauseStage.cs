/*
 * Runs a pause or game-over panel for an in-game stage. On entry it subscribes to the parent
 * stage's leaderboard model, sets the retry button's visibility, stops the star and best-score
 * tweeners, and then fills in the level title, puzzle pieces, score and star sprites. The
 * leaderboard area is rebuilt from the model's status on each RefreshMenu, which also runs
 * whenever the model raises its changed event while the stage is active. With no model, the
 * no-game-center layout is shown. On the game-over variant the score counts up from 0 after the
 * transition while a looping sound plays, and DoUpdate swaps that loop for an end sound once the
 * count duration has passed.
 */
using Valbezo;
using System;
using System.Collections.Generic;
using UnityEngine;

public class HUDPauseStage : SlidableMenuStage
{
    /// <summary>
    /// When set, the panel acts as the game-over screen: quitting skips the confirmation popup and
    /// flags an interstitial, and the score label starts at "0" and counts up after the transition.
    /// </summary>
    [SerializeField]
    bool _isGameOverStage;

    [SerializeField]
    YesNoPopup _confirmQuitPopup;

    [Header("Error Display")]
    [SerializeField]
    GameObject _errorUnknownContainer;
    [SerializeField]
    GameObject _errorNoConnectionContainer;
    [SerializeField]
    GameObject _errorNoGameCenterContainer;
    [SerializeField]
    UILabel _bestScoreLabelNoGameCenter;
    [SerializeField]
    LeaderboardMessage _errorNotSignedInContainer;
    /// <summary>
    /// Each entry pairs a game-center kind with an object; InitNotSignedIn shows only the entries
    /// whose kind matches the user's current game center and hides the rest.
    /// </summary>
    [SerializeField]
    List<SpecificGameCenterDisplay> _errorNotSignedInGameCenterSpecific = new List<SpecificGameCenterDisplay>();

    [SerializeField]
    GameObject _retrievingDataContainer;

    [Header("Leaderboard Display")]
    [SerializeField]
    GameObject _leaderboardContainer;

    [SerializeField]
    UIButton _switchFilterButton;
    [SerializeField]
    UILabelValbezo _switchFilterLabel;
    [SerializeField]
    UILabelValbezo _currentFilterLabel;

    /// <summary>
    /// Returned through MaxNumberOfElements as the cap on how many rows the base class asks
    /// InitContentAtIndex to fill.
    /// </summary>
    [SerializeField]
    int _maxNumberOfRows = 20;

    [SerializeField]
    UILabelValbezo _stageLabel;
    [SerializeField]
    UILabelValbezo _puzzlePieceCollectedLabel;
    /// <summary>
    /// Order matters: element i is shown only when at least i + 1 objectives have been collected on
    /// the level.
    /// </summary>
    [SerializeField]
    List<GameObject> _puzzlePieces = new List<GameObject>();

    [SerializeField]
    UILabel _currentScoreNumberLabel;
    [SerializeField]
    UILabelValbezo _currentScoreLabel;
    /// <summary>
    /// All of these are shown together when the current score beats the stored best, and hidden
    /// otherwise.
    /// </summary>
    [SerializeField]
    List<GameObject> _bestScoreTrophySprite;
    [SerializeField]
    GameObject _currentScoreBronzeStarSprite;
    [SerializeField]
    GameObject _currentScoreSilverStarSprite;
    [SerializeField]
    GameObject _currentScoreGoldStarSprite;

    [SerializeField]
    GameObject _newSpriteBronzeStar;
    [SerializeField]
    GameObject _newSpriteSilverStar;
    [SerializeField]
    GameObject _newSpriteGoldStar;

    [SerializeField]
    ManageTweenerEffect _bronzeEffet;
    [SerializeField]
    ManageTweenerEffect _silverEffect;
    [SerializeField]
    ManageTweenerEffect _goldEffet;
    [SerializeField]
    ManageTweenerEffect _bestScoreEffect;

    /// <summary>
    /// The same value sets both the count-up length and the timer threshold for switching from the
    /// loop sound to the end sound, so the two stay in step.
    /// </summary>
    [SerializeField]
    float _scoreCounterDuration = 2f;
    /// <summary>
    /// A value of -1 means idle. InitStuffAfterTransition sets it to 0 to start timing, and
    /// UpdateScoreEffectTimer sets it back to -1 after it swaps the sounds.
    /// </summary>
    float _scoreEffectTimer = -1f;

    [Header("Button")]
    [SerializeField]
    NamedSubStageStage _menusStages;
    [SerializeField]
    UIButton _retryButton;
    [SerializeField]
    BuyPopup _buyMoreLivesPopup;

    [Header("Input")]
    bool _inStage = false;

    /// <summary>
    /// Invoked both on entering and on leaving the stage, so each subscriber runs twice per pause
    /// cycle and must read the current state itself to know which case it is.
    /// </summary>
    public static Action PauseInGameChangeController;

    /// <summary>
    /// Requires the parent stage to be a CoumpoundInGameStageOceansRun. The model is looked up
    /// again at each use rather than cached.
    /// </summary>
    LeaderboardModelController Model
    {
        get
        {
            return (ParentStage as CoumpoundInGameStageOceansRun).LeaderboardModel;
        }
    }

    /// <summary>
    /// _inStage is set first so that RefreshMenu calls made from here on, including those from
    /// model change events, are not ignored.
    /// </summary>
    protected override void OnEnterStage()
    {
        _inStage = true;

        if (Model != null)
        {
            // Balanced by the removal in OnLeaveStage, so the handler is attached only while the
            // stage is active.
            Model.modelHasChangedEvent += OnModelChanged;
        }

        if (PauseInGameChangeController != null)
        {
            PauseInGameChangeController();
        }

        base.OnEnterStage();

        // The tweeners are stopped before InitOtherThanLeaderboardStuffs, which relaunches only
        // the effects that the current score earns; this keeps effects from an earlier visit from
        // carrying over.
        ActivateRetryButton();
        StopTweenerEffect();
        InitOtherThanLeaderboardStuffs();

    }

    protected override void OnLeaveStage()
    {
        _inStage = false;

        StopSound();

        if (Model != null)
        {
            Model.modelHasChangedEvent -= OnModelChanged;
        }

        if (PauseInGameChangeController != null)
        {
            PauseInGameChangeController();
        }

        base.OnLeaveStage();
    }

    protected override void OnEnterStageAfterTransition()
    {
        base.OnEnterStageAfterTransition();

        InitStuffAfterTransition();
    }

    /// <summary>
    /// Picks the leaderboard layout from Model.Status, or from ERROR_NO_GAME_CENTER when there is
    /// no model, and then lets the base class refresh.
    /// </summary>
    public override void RefreshMenu()
    {
        if (!_inStage)
        {
            return;
        }

        if (Model != null)
        {
            Refresh(Model.Status);
        }
        else
        {
            Refresh(LeaderboardModelController.EStatus.ERROR_NO_GAME_CENTER);
        }

        base.RefreshMenu();
    }
    /// <summary>
    /// Snapshot of the objectives collected on this level when gameplay starts, which
    /// ActivateRetryButton compares against.
    /// </summary>
    int _nbObjectivesCollectedAtLevelStart;
    public void OnEnterGameplayStage()
    {
        var level = InGameStageOceanRun.Instance.CurrentLevelIndex;
        _nbObjectivesCollectedAtLevelStart = HighLevelGameFlow.GetNumberOfObjectivesCollected(level);
    }
    void ActivateRetryButton()
    {
        if (_retryButton != null)
        {
            var level = InGameStageOceanRun.Instance.CurrentLevelIndex;
            var nbObjectivesCollected = HighLevelGameFlow.GetNumberOfObjectivesCollected(level);
            // For example, if the level started with 3 pieces and now has 4, retry is hidden; if
            // it already had 4 at the start, retry stays visible. Four is the same total shown as
            // "/4" in the piece label.
            if (nbObjectivesCollected == 4 && _nbObjectivesCollectedAtLevelStart != 4)
                NGUITools.SetActive(_retryButton.gameObject, false);
            else
                NGUITools.SetActive(_retryButton.gameObject, true);
        }
    }
    void StopTweenerEffect()
    {
        if (_bronzeEffet != null)
        {
            _bronzeEffet.StopAllTweeners();
        }

        if (_silverEffect != null)
        {
            _silverEffect.StopAllTweeners();
        }

        if (_goldEffet != null)
        {
            _goldEffet.StopAllTweeners();
        }

        if (_bestScoreEffect != null)
        {
            _bestScoreEffect.StopAllTweeners();
        }
    }
    /// <summary>
    /// Requires the parent stage to be a PausableStage.
    /// </summary>
    void OnResume()
    {
        (ParentStage as PausableStage).Resume();
    }

    /// <summary>
    /// Has three paths: confirm through the popup, quit directly when no popup is set, or leave the
    /// game-over screen without calling WillQuitNow.
    /// </summary>
    void OnQuit()
    {
        if (!_isGameOverStage)
        {
            if (_confirmQuitPopup != null)
            {
                // The argument order is title key, description key, the action for yes, and the
                // action for no.
                var args = new object[]
                {
                    "ExitRunConfirmPopup_Title",
                    "ExitRunConfirmPopup_Desc"
                    , new Action( () => {
                                     // On yes, the run is told it will quit, and the menu's entry
                                     // sub-stage is set to "PlayMenu" before the ancestor five
                                     // levels up is sent to "Menu".
                                     InGameStageOceanRun.Instance.WillQuitNow();
                                     _menusStages.SetFirstStage("PlayMenu");
                                     (ParentStage.ParentStage.ParentStage.ParentStage.ParentStage as NamedSubStageStage).GoToStage("Menu");
                    })
                    , new Action( () => {
                            //Do nothing
                    })
                };

                NotificationsManager.AskForPopup(_confirmQuitPopup, args);
            }
            else
            {
                // With no popup configured, the method logs and then quits at once, taking the
                // same steps as the yes action.
                ValbezoDebug.LogError("[HuDPauseStage] There is no Yes no poup to display the user a confirmation to quit!");
                InGameStageOceanRun.Instance.WillQuitNow();

                _menusStages.SetFirstStage("PlayMenu");
                (ParentStage.ParentStage.ParentStage.ParentStage.ParentStage as NamedSubStageStage).GoToStage("Menu");
            }
        }
        else
        {
            // The game-over path does not call WillQuitNow; it only raises the interstitial flag
            // before taking the same navigation.
            HUDPlayStage.willShowInterstitial = true;
            _menusStages.SetFirstStage("PlayMenu");
            (ParentStage.ParentStage.ParentStage.ParentStage.ParentStage as NamedSubStageStage).GoToStage("Menu");
        }
    }

    /// <summary>
    /// Uses the same navigation as quitting, but the menu opens on "ShopMenu".
    /// </summary>
    void OnGoToShop()
    {
        _menusStages.SetFirstStage("ShopMenu");
        (ParentStage.ParentStage.ParentStage.ParentStage.ParentStage as NamedSubStageStage).GoToStage("Menu");
    }

    /// <summary>
    /// Delegates to the leaderboard model's Retry; with no model it only logs.
    /// </summary>
    void OnRetry()
    {
        if (Model != null)
        {
            Model.Retry();
        }
        else
        {
            ValbezoDebug.LogError("[HUDPauseStage] No leaderboard model!");
        }
    }

    /// <summary>
    /// With zero or fewer lives, it shows the buy popup with the "RefillLives" argument and records
    /// an analytics event; otherwise the parent stage restarts the level.
    /// </summary>
    void OnRetrySameLevel()
    {
        var lives = HighLevelGameFlow.GetCurrentLivesInfo();
        if (lives.numberOfLives <= 0)
        {
            if (_buyMoreLivesPopup == null)
            {
                ValbezoDebug.LogError("[HUDPauseStage] No buy more lives Popup!");
                // A missing popup stops here, so no analytics event is sent either.
                return;
            }
            
            var args = new object[] {
                "RefillLives"
            };
            NotificationsManager.AskForPopup(_buyMoreLivesPopup, args);

            HighLevelGameFlow.AnalyticsInAppDisplayLifePopup();
        }
        else
        {
            (ParentStage as CoumpoundInGameStageOceansRun).Restart();
        }
    }

    void NewHighScoreHasBeenSubmitted()
    {

    }

    /// <summary>
    /// Delegates sign-in to the model; with no model it only logs.
    /// </summary>
    void OnLogIn()
    {
        if (Model != null)
        {
            Model.SignIn();
        }
        else
        {
            ValbezoDebug.LogError("[HUDPauseStage] No leaderboard model!");
        }
    }

    /// <summary>
    /// Model is not null-checked here. InitLeaderboardDisplay activates the switch button only when
    /// Model is non-null.
    /// </summary>
    void OnSwitchFilter()
    {
        Model.SwitchRankingFilter();
    }

    /// <summary>
    /// Returns true when the current filter's page has a row at the index, even if the content has
    /// no LeaderboardItem to fill. It returns false when there is no model, no page, or no row.
    /// </summary>
    protected override bool InitContentAtIndex(int index, GameObject content)
    {
        RankingRow row;

        if (Model != null && Model.CurrentFilterRankingPage != null && Model.CurrentFilterRankingPage.GetRow(index, out row))
        {
            var item = content.GetComponent<LeaderboardItem>();

            if (item != null)
            {
                item.Init(row);
            }

            return true;
        }
        else
        {
            return false;
        }
    }

    protected override int MaxNumberOfElements
    {
        get
        {
            return _maxNumberOfRows;
        }
    }

    void OnModelChanged()
    {
        RefreshMenu();
    }

    /// <summary>
    /// HideAll runs first, so only the containers chosen for this status end up visible.
    /// </summary>
    void Refresh(LeaderboardModelController.EStatus leaderboardStatus)
    {
        HideAll();

        switch (leaderboardStatus)
        {
            case LeaderboardModelController.EStatus.ERROR_UNKNOWN:
                ValbezoDebug.Log("[HUDPauseStage] ERROR_UNKNOWN");
                SafeActivate(_errorUnknownContainer, true);
                SafeActivate(_errorNoGameCenterContainer, true);
                InitNoGameCenter();
                break;

            // Shows only the unknown-error container, without the no-game-center best score.
            case LeaderboardModelController.EStatus.ERROR_NO_RESULT:
                ValbezoDebug.Log("[HUDPauseStage] ERROR_NO_RESULT");
                SafeActivate(_errorUnknownContainer, true);
                SafeActivate(_errorNoGameCenterContainer, false);
                SafeActivate(_errorNotSignedInContainer.gameObject, false);
                break;

            case LeaderboardModelController.EStatus.ERROR_NO_CONNECTION:
                ValbezoDebug.Log("[HUDPauseStage] ERROR_NO_CONNECTION");
                SafeActivate(_errorNoConnectionContainer, true);
                SafeActivate(_errorNoGameCenterContainer, true);
                InitNoGameCenter();
                break;

            // InitNoGameCenter activates the not-signed-in container, and InitNotSignedIn then
            // picks the object specific to the current game center.
            case LeaderboardModelController.EStatus.ERROR_NOT_SIGNED_IN:
                ValbezoDebug.Log("[HUDPauseStage] ERROR_NOT_SIGNED_IN");
                SafeActivate(_errorNotSignedInContainer.gameObject, true);
                SafeActivate(_errorNoGameCenterContainer, true);
                InitNoGameCenter();
                InitNotSignedIn();
                break;

            case LeaderboardModelController.EStatus.RETRIEVING_DATA:
                ValbezoDebug.Log("[HUDPauseStage] RETRIEVING_DATA");
                SafeActivate(_retrievingDataContainer, true);
                break;

            // Submitting reuses the retrieving-data container.
            case LeaderboardModelController.EStatus.SUBMITING_HIGH_SCORE:
                ValbezoDebug.Log("[HUDPauseStage] SUBMITING_HIGH_SCORE");
                SafeActivate(_retrievingDataContainer, true);
                break;

            case LeaderboardModelController.EStatus.READY:
                ValbezoDebug.Log("[HUDPauseStage] READY");
                SafeActivate(_leaderboardContainer, true);
                InitLeaderboardDisplay();
                break;

            case LeaderboardModelController.EStatus.ERROR_NO_GAME_CENTER:
                ValbezoDebug.Log("[HUDPauseStage] ERROR_NO_GAME_CENTER");
                SafeActivate(_errorNoGameCenterContainer, true);
                InitNoGameCenter();
                break;

            default:
                ValbezoDebug.LogError("[HUDPauseStage] unknown status : " + leaderboardStatus);
                break;
        }
    }

    void HideAll()
    {
        SafeActivate(_errorUnknownContainer, false);
        SafeActivate(_errorNoConnectionContainer, false);
        SafeActivate(_errorNotSignedInContainer.gameObject, false);
        SafeActivate(_retrievingDataContainer, false);
        SafeActivate(_leaderboardContainer, false);
        SafeActivate(_errorNoGameCenterContainer, false);
    }

    /// <summary>
    /// Activates the object only when its eGameCenter equals the current one, so with duplicate
    /// entries every match is shown.
    /// </summary>
    void InitNotSignedIn()
    {
        var currentGameCenter = UserGameCenter.Instance.Current;
        var allFalse = true;

        foreach (var genericNotSignedInContainer in _errorNotSignedInGameCenterSpecific)
        {
            var active = currentGameCenter == genericNotSignedInContainer.eGameCenter;

            SafeActivate(genericNotSignedInContainer.specificGameCenterObject, active);

            allFalse = allFalse && !active;
        }
    }

    /// <summary>
    /// The switch button is shown only when the next filter differs from the current one. Its label
    /// key is the next filter's Population name, and the current label reads "Menu_BestScores" + "
    /// - " + the localized current Population.
    /// </summary>
    void InitLeaderboardDisplay()
    {
        if (Model != null && Model.CurrentFilter != Model.NextFilter)
        {
            if (_switchFilterButton != null)
            {
                SafeActivate(_switchFilterButton.gameObject, true);
                _switchFilterButton.isEnabled = true;
            }

            if (_switchFilterLabel != null)
            {
                _switchFilterLabel.KeyLoc = Model.NextFilter.Population.ToString();
                _currentFilterLabel.text = ValbezoLocManager.GetLocalisation("Menu_BestScores") + " - " + ValbezoLocManager.GetLocalisation(Model.CurrentFilter.Population.ToString());
            }
        }
        else
        {
            SafeActivate(_switchFilterButton.gameObject, false);
        }
    }

    /// <summary>
    /// A negative level index is clamped to 0 for the lookup, and the larger of the stored best and
    /// the run's current score is shown. For example, a best of 1200 and a current score of 1500
    /// show "1500".
    /// </summary>
    void InitNoGameCenter()
    {
        var level = InGameStageOceanRun.Instance.CurrentLevelIndex;
        level = (level < 0) ? 0 : level;
        var score = Mathf.Max(HighLevelGameFlow.GetBestScore(level), InGameStageOceanRun.Instance.CurrentScore.currentScore);
     
        if (_bestScoreLabelNoGameCenter != null)
        {
            _bestScoreLabelNoGameCenter.text = score.ToString();
        }

        // Activates the not-signed-in container, hides its own best-score label, and switches it
        // to its leaderboard container.
        SafeActivate(_errorNotSignedInContainer.gameObject, true);
        _errorNotSignedInContainer.ActivateLabelBestScore(false);
        _errorNotSignedInContainer.ActivateLeaderboardContainer();
    }

    readonly static string _baseStageKeyLoc = "Stage_Title";

    void InitOtherThanLeaderboardStuffs()
    {
        //Stage
        var level = InGameStageOceanRun.Instance.CurrentLevelIndex;
        
        // For a negative level the key is the base plus level + 1, so -1 gives "Stage_Title0".
        // Otherwise the text is localized directly: level 2 looks up "Stage_Title2" and replaces
        // "$Number" with "3".
        if (level < 0)
        {
            _stageLabel.KeyLoc = _baseStageKeyLoc + (level + 1);
        }
        else
        {
            _stageLabel.KeyLoc = string.Empty;
            _stageLabel.text = ValbezoLocManager.GetLocalisation(_baseStageKeyLoc + level).Replace("$Number",(level + 1).ToString());
        }

        //Puzzle Pieces
        level = (level < 0) ? 0 : level;
        // From here a negative level counts as level 0 for pieces, best score and star thresholds.
        var piecesCollected = HighLevelGameFlow.GetNumberOfObjectivesCollected(level);

        for (int i = 0; i < _puzzlePieces.Count; i++)
        {
            // The first piecesCollected pieces are lit. With 2 collected, pieces 0 and 1 show and the
            // rest are hidden.
            SafeActivate(_puzzlePieces[i], (piecesCollected >= (i + 1)));
        }

        if(_puzzlePieceCollectedLabel != null)
            _puzzlePieceCollectedLabel.text = piecesCollected.ToString() + "/4";


        //Score
        var currentScore = InGameStageOceanRun.Instance.CurrentScore.currentScore;

        // The game-over screen starts at "0" because InitStuffAfterTransition counts up from 0 to
        // the score.
        if (_isGameOverStage)
        {
            if (_currentScoreNumberLabel != null)
            {
                _currentScoreNumberLabel.text = "0";
            }
        }
        else
        {
            if (_currentScoreNumberLabel != null)
            {
                _currentScoreNumberLabel.text = currentScore.ToString();
            }
        }

        if (_currentScoreLabel != null)
        {
            // The comparison is strict, so a score equal to the stored best shows "Menu_Score" and
            // hides the trophies.
            if (currentScore > HighLevelGameFlow.GetBestScore(level))
            {
                _currentScoreLabel.KeyLoc = "Menu_YourBestScore";

                foreach (var best in _bestScoreTrophySprite)
                {
                    SafeActivate(best, true);
                }

                if (_bestScoreEffect != null)
                {
                    _bestScoreEffect.LaunchTweeners();
                }
            }
            else
            {
                _currentScoreLabel.KeyLoc = "Menu_Score";

                foreach (var best in _bestScoreTrophySprite)
                {
                    SafeActivate(best, false);
                }

                if (_bestScoreEffect != null)
                {
                    _bestScoreEffect.StopAllTweeners();
                }
            }
        }

        //Gold Star
        if (HighLevelGameFlow.GetBestScore(level) < InGameStageOceanRun.Instance.GetGoldStarThreshold(level))
        {
            // While the stored best is below the gold threshold, both the "new" sprite and the
            // star follow the current score, marking a star earned this run. For example, with a
            // threshold of 5000, a best of 4000 and a score of 5200, both are shown.
            SafeActivate(_newSpriteGoldStar, (currentScore >= InGameStageOceanRun.Instance.GetGoldStarThreshold(level)));
            SafeActivate(_currentScoreGoldStarSprite, (currentScore >= InGameStageOceanRun.Instance.GetGoldStarThreshold(level)));
        }           
        else
        {
            SafeActivate(_newSpriteGoldStar, false);
            // The star was already earned, so "new" is hidden and the star is shown from the
            // stored best, which is at or above the threshold in this branch.
            SafeActivate(_currentScoreGoldStarSprite, (HighLevelGameFlow.GetBestScore(level) >= InGameStageOceanRun.Instance.GetGoldStarThreshold(level)));
        }

        // The effect plays whenever this run reaches the threshold, even when the star was already
        // earned before.
        if (_goldEffet != null && currentScore >= InGameStageOceanRun.Instance.GetGoldStarThreshold(level))
        {
            _goldEffet.LaunchTweeners();
        }


        //Silver Star
        if (HighLevelGameFlow.GetBestScore(level) < InGameStageOceanRun.Instance.GetSilverStarThreshold(level))
        {
            // Follows the same rule as gold: "new" and the star follow the current score only
            // while the stored best is below the silver threshold.
            SafeActivate(_newSpriteSilverStar, (currentScore >= InGameStageOceanRun.Instance.GetSilverStarThreshold(level)));
            SafeActivate(_currentScoreSilverStarSprite, (currentScore >= InGameStageOceanRun.Instance.GetSilverStarThreshold(level)));
        }
        else
        {
            SafeActivate(_newSpriteSilverStar, false);
            SafeActivate(_currentScoreSilverStarSprite, (HighLevelGameFlow.GetBestScore(level) >= InGameStageOceanRun.Instance.GetSilverStarThreshold(level)));
        }

        // The silver effect plays whenever this run reaches the silver threshold.
        if (_silverEffect != null && currentScore >= InGameStageOceanRun.Instance.GetSilverStarThreshold(level))
        {
            _silverEffect.LaunchTweeners();
        }

        //Bronze Star
        if (HighLevelGameFlow.GetBestScore(level) < InGameStageOceanRun.Instance.GetBronzeStarThreshold(level))
        {
            // Follows the same rule as gold, applied to the bronze threshold.
            SafeActivate(_newSpriteBronzeStar, (currentScore >= InGameStageOceanRun.Instance.GetBronzeStarThreshold(level)));
            SafeActivate(_currentScoreBronzeStarSprite, (currentScore >= InGameStageOceanRun.Instance.GetBronzeStarThreshold(level)));
        }
        else
        {
            SafeActivate(_newSpriteBronzeStar, false);
            SafeActivate(_currentScoreBronzeStarSprite, (HighLevelGameFlow.GetBestScore(level) >= InGameStageOceanRun.Instance.GetBronzeStarThreshold(level)));
        }

        // The bronze effect plays whenever this run reaches the bronze threshold.
        if (_bronzeEffet != null && currentScore >= InGameStageOceanRun.Instance.GetBronzeStarThreshold(level))
        {
            _bronzeEffet.LaunchTweeners();
        }
    }

    /// <summary>
    /// Applies only on the game-over screen. The score label must carry a TextCounter, which counts
    /// from 0 to the score over _scoreCounterDuration while the loop sound plays; setting the timer
    /// to 0 starts the sound swap in DoUpdate.
    /// </summary>
    void InitStuffAfterTransition()
    {
        var currentScore = InGameStageOceanRun.Instance.CurrentScore.currentScore;

        //Score
        if (_isGameOverStage && _currentScoreNumberLabel != null)
        {
            var counterScore = _currentScoreNumberLabel.GetComponent<TextCounter>();

            counterScore.StartCounting(0, currentScore, _scoreCounterDuration);

            PlaySound(_loopScoreSound, true);

            _scoreEffectTimer = 0f;
        }
    }

    [SerializeField]
    AudioClip _loopScoreSound;

    [SerializeField]
    AudioClip _endScoreSound;

    AudioSource _audioSourceScoreEffect;

    /// <summary>
    /// A null clip is ignored and the previous source reference is kept. Otherwise the returned
    /// source is stored so that StopSound can stop it; this covers the end sound too, so leaving
    /// the stage cuts it off.
    /// </summary>
    void PlaySound(AudioClip soundToPlay, bool loop)
    {
        if (soundToPlay == null)
        {
            return;
        }

        _audioSourceScoreEffect = OceanRunSoundManager.Instance.PlaySound(soundToPlay, loop);
    }

    /// <summary>
    /// Stops and forgets the stored source; it does nothing when no sound is tracked.
    /// </summary>
    void StopSound()
    {
        if (_audioSourceScoreEffect == null)
        {
            return;
        }
        
        _audioSourceScoreEffect.Stop();
        _audioSourceScoreEffect = null;
    }

    /// <summary>
    /// For example, with a duration of 2, once the frame deltas add up to more than 2 seconds the
    /// loop stops, the end sound plays once, and the timer returns to idle.
    /// </summary>
    void UpdateScoreEffectTimer(float deltaTime)
    {
        if (_scoreEffectTimer != -1f)
        {
            _scoreEffectTimer += deltaTime;

            if (_scoreEffectTimer > _scoreCounterDuration)
            {
                StopSound();
                PlaySound(_endScoreSound, false);
                _scoreEffectTimer = -1f;
            }
        }
    }

    /// <summary>
    /// Serializable so that the inspector can fill _errorNotSignedInGameCenterSpecific.
    /// </summary>
    [Serializable]
    struct SpecificGameCenterDisplay
    {
        public EGameCenter eGameCenter;
        public GameObject specificGameCenterObject;
    }

    /// <summary>
    /// The score timer advances only while the stage is active.
    /// </summary>
    protected override void DoUpdate()
    {
        if (_inStage)
        {
            UpdateScoreEffectTimer(Time.deltaTime);
        }
    }

    /// <summary>
    /// A null object is skipped, so unassigned inspector slots are allowed.
    /// </summary>
    static void SafeActivate(GameObject go, bool active)
    {
        if (go != null)
        {
            NGUITools.SetActive(go, active);
        }
    }
}
