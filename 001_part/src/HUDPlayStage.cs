/*
 * Runs the level-select screen: on entry it loads the settings cache, then asks for at most one
 * prompt, with a pending Facebook help-response check first, else a rate-this-app popup after a
 * newly opened milestone level, else an interstitial ad. RefreshMenu resets _maxLevelIndex to 0
 * before the base refresh and reads it afterwards, so it relies on InitContentAtIndex raising it
 * for each unlocked or episode-locked entry in between. That index drives the episode
 * congratulation popup and the star label. RefreshMenu stays subscribed to OnHelpFromFbReceived
 * only between OnEnterStage and OnLeaveStage.
 */
using Valbezo;
using System;
using System.Collections.Generic;
using UnityEngine;

public class HUDPlayStage : SlidableMenuStage
{
    /// <summary>
    /// Shown by PlayLevel when no lives are left; if unassigned, PlayLevel only logs an error.
    /// </summary>
    [SerializeField]
    private BuyPopup _buyMoreLivesPopup;
    [SerializeField]
    private AbstractValbezoPopup _episodePopup;
    [SerializeField]
    private AbstractValbezoPopup _congratulationPopup;
    [SerializeField]
    private AbstractValbezoPopup _rewardFbPopup;
    [SerializeField]
    private FbValidateSendHelpPopup _fbValidateSendHelp;
    [SerializeField]
    private YesNoPopup _rateThisAppPopup;
    [SerializeField]
    private UILabel _labelStarsColledted;
    /// <summary>
    /// Highest level index listed as unlocked or episode-locked during the last refresh.
    /// </summary>
    private int _maxLevelIndex;
    /// <summary>
    /// One-shot request shared by every instance; ShowInterstitialIfNecessary clears it after
    /// showing an ad, so each set gives at most one interstitial.
    /// </summary>
    public static bool willShowInterstitial = false;
    protected override int MaxNumberOfElements
    {
        get { return InGameStageOceanRun.Instance.TotalNumberOfLevels; }
    }


    /// <summary>
    /// Invoked on both entering and leaving the stage, so a handler sees two calls per visit.
    /// </summary>
    public static System.Action PlayStageChangeController;

    protected override void OnEnterStage()
    {
        // The result callback is empty, so the outcome of the load is ignored here.
        DistantUserSettingsSystem.Instance.LoadFromCacheAndAutoResolveConflicts((res) => { });

        base.OnEnterStage();

        // When the requests system exists, a pending help response takes priority and suppresses
        // the rate popup and the ad for this entry.
        if(EpisodeUnlockAppRequests.Instance != null)
        {
            List<string> idFbList;
            if(EpisodeUnlockAppRequests.Instance.CheckHelpResponseDialog(out idFbList))
            {
                FbValidateSendHelpArgs fbValidateSendHelpArgs = new FbValidateSendHelpArgs();
                // Yes opens the help-response dialog with OpenPopupFbHelpReward as its
                // continuation; no discards those requests.
                fbValidateSendHelpArgs.CallBack = (bool res) =>
                {
                    if(res)
                    {
                        EpisodeUnlockAppRequests.Instance.OpenHelpResponseDialog(idFbList, OpenPopupFbHelpReward);
                    }
                    else
                    {
                        EpisodeUnlockAppRequests.Instance.DiscardHelpResponseDialog(idFbList);
                    }
                };
                fbValidateSendHelpArgs.IdsFb = idFbList;

                NotificationsManager.AskForPopup(_fbValidateSendHelp,fbValidateSendHelpArgs);
            }
            else
            {
                EpisodeUnlockAppRequests.Instance.CheckOtherPlayersHelpRequests();

                if(ShouldShowRateThisApp())
                {
                    ShowRateThisApp();
                }
                else
                {
                    ShowInterstitialIfNecessary();
                }
            }
        }
        else if(ShouldShowRateThisApp())
        {
            ShowRateThisApp();
        }
        else
        {
            ShowInterstitialIfNecessary();
        }

        if(PlayStageChangeController != null ) {
            PlayStageChangeController();
        }

        DisplayStarsCollected();

        // Paired with the removal in OnLeaveStage; without that removal, each later entry would
        // add another handler and RefreshMenu would run several times per event.
        HighLevelGameFlow.OnHelpFromFbReceived += RefreshMenu;
        GetComponentInChildren<UIScrollView>().ResetPosition();
    }


    protected override void OnEnterStageAfterTransition()
    {
        base.OnEnterStageAfterTransition();
        GetComponentInChildren<UIScrollView>().ResetPosition();
    }

    /// <summary>
    /// Null or empty friend lists show no reward popup.
    /// </summary>
    public void OpenPopupFbHelpReward(List<string> friendsId)
    {
        if(friendsId != null && friendsId.Count > 0)
        {
            NotificationsManager.AskForPopup(_rewardFbPopup, new object[] {friendsId});
        }
    }

    protected override void OnLeaveStage()
    {
        base.OnLeaveStage();
        if(PlayStageChangeController != null) {
            PlayStageChangeController();
        }
        HighLevelGameFlow.OnHelpFromFbReceived -= RefreshMenu;
    }

    /// <summary>
    /// No ad is shown unless the flag is set and the "NoAdsItem" entry exists and is not owned; a
    /// missing item also blocks the ad.
    /// </summary>
    private void ShowInterstitialIfNecessary()
    {
  
        Valbezo.GameItem noAds = Shop.Instance.GetGameItem("NoAdsItem");

        if(willShowInterstitial && noAds != null && noAds.IsOwned==false)
        {
            Ads.Instance.ShowInterstitial(string.Empty,HighLevelGameFlow.AnalyticsAdsDisplayInterstitial);
            willShowInterstitial = false;
        }

    }

    /// <summary>
    /// Not a pure check: each milestone (levels 4, 8 and 30, at indices 3, 7 and 29) is marked
    /// confirmed as soon as it is seen open, even when the popup ends up not shown. Example: level
    /// 8 just opened with its flag false gives bIsUnlockBuilt true and stores the flag, so the next
    /// entry returns false until level 30 opens.
    /// </summary>
    private bool ShouldShowRateThisApp()
    {
        bool hasClickedYesInRateThisAppPopup;

        // A value that was never stored counts as false.
        if(UserSettingsSystem.CurrentSave.GetStoredValue(EEnvDict.E_SCORE, "HasClickedYesInRateThisAppPopup", out hasClickedYesInRateThisAppPopup) == false)
        {
            hasClickedYesInRateThisAppPopup = false;
        }


        bool bHasConfirmUnlockLevel4;
        if(UserSettingsSystem.CurrentSave.GetStoredValue(EEnvDict.E_SCORE, "HasConfirmUnlockLevel4", out bHasConfirmUnlockLevel4)==false)
        {
            bHasConfirmUnlockLevel4 = false;
        }

        bool bHasConfirmUnlockLevel8;
        if(UserSettingsSystem.CurrentSave.GetStoredValue(EEnvDict.E_SCORE, "HasConfirmUnlockLevel8", out bHasConfirmUnlockLevel8)==false)
        {
            bHasConfirmUnlockLevel8 = false;
        }

        bool bHasConfirmUnlockLevel30;
        if(UserSettingsSystem.CurrentSave.GetStoredValue(EEnvDict.E_SCORE, "HasConfirmUnlockLevel30", out bHasConfirmUnlockLevel30)==false)
        {
            bHasConfirmUnlockLevel30 = false;
        }


            
        bool bIsLevel4Open = (HighLevelGameFlow.IsLevelUnlocked(3) == HighLevelGameFlow.ELevelUnlocked.E_UNLOCKED);
        bool bIsLevel8Open = (HighLevelGameFlow.IsLevelUnlocked(7) == HighLevelGameFlow.ELevelUnlocked.E_UNLOCKED);
        bool bIsLevel30Open = (HighLevelGameFlow.IsLevelUnlocked(29) == HighLevelGameFlow.ELevelUnlocked.E_UNLOCKED);
        
        bool bIsUnlockBuilt = (bIsLevel4Open && !bHasConfirmUnlockLevel4) || (bIsLevel8Open && !bHasConfirmUnlockLevel8) || (bIsLevel30Open && !bHasConfirmUnlockLevel30);

        if(bIsLevel4Open && !bHasConfirmUnlockLevel4)
        {
            UserSettingsSystem.CurrentSave.SetStoredValue(EEnvDict.E_SCORE, "HasConfirmUnlockLevel4", true );
        }

        if(bIsLevel8Open && !bHasConfirmUnlockLevel8)
        {
            UserSettingsSystem.CurrentSave.SetStoredValue(EEnvDict.E_SCORE, "HasConfirmUnlockLevel8", true);
        }

        if(bIsLevel30Open && !bHasConfirmUnlockLevel30)
        {
            UserSettingsSystem.CurrentSave.SetStoredValue(EEnvDict.E_SCORE, "HasConfirmUnlockLevel30", true);
        }    
        
        // Also requires the popup to be assigned and the player never to have accepted it.
        return RateThisApp.Instance.IsEnable() && !hasClickedYesInRateThisAppPopup && _rateThisAppPopup != null && bIsUnlockBuilt;
    }

    private void ShowRateThisApp()
    {
        // Arguments are title key, description key, yes action and no action; yes stores true and
        // opens the rating, while no stores false so a later milestone can ask again.
        NotificationsManager.AskForPopup(_rateThisAppPopup, new object[] 
            {"RateThisAppPopup_Title","RateThisAppPopup_Desc",(System.Action)delegate() 
            {
                UserSettingsSystem.CurrentSave.SetStoredValue(EEnvDict.E_SCORE, "HasClickedYesInRateThisAppPopup", true); 
                RateThisApp.Instance.LaunchRateThisApp();
            },(System.Action)delegate() 
                {
                    UserSettingsSystem.CurrentSave.SetStoredValue(EEnvDict.E_SCORE, "HasClickedYesInRateThisAppPopup", false); 
                } 
            });
    }

    public override void RefreshMenu()
    {
        _maxLevelIndex = 0;
        base.RefreshMenu();

        // Uses the highest listed index from this refresh; the congratulation popup also needs an
        // episode index above 0 and a stored unlock type for that episode.
        if(HighLevelGameFlow.HasJustUnlockEpisode(_maxLevelIndex))
        {
            int episodeIndex = HighLevelGameFlow.GetEpisodeIndex(_maxLevelIndex);

            if(_congratulationPopup != null)
            {
                string episodeType;
                if(episodeIndex > 0 && UserSettingsSystem.CurrentSave.GetStoredValue(EEnvDict.E_PRODUCTION, "episode" + episodeIndex + "UnlockedType", out episodeType))
                {
                    NotificationsManager.AskForPopup(_congratulationPopup, new object[] {
                        episodeIndex,
                        (Action<bool>)(res =>
                        {
                            if(res)
                            {
                                // The closure reads the field when the popup is answered, so a
                                // refresh in between changes which level is played.
                                PlayLevel(_maxLevelIndex);
                            }
                        }),
                        episodeType});
                }
            }
            else
            {
                ValbezoDebug.LogError("[HUDPlayStage] No congratulation popup!");
            }
        }

        DisplayStarsCollected();
    }

    protected override bool InitContentAtIndex(int index, GameObject content)
    {
        // Locked levels return false without touching the content; the true flag to Init marks an
        // episode-locked level, which still counts toward _maxLevelIndex.
        switch(HighLevelGameFlow.IsLevelUnlocked(index))
        {
            case HighLevelGameFlow.ELevelUnlocked.E_UNLOCKED:
                _maxLevelIndex = Mathf.Max(_maxLevelIndex, index);
                content.GetComponent<LevelSelectionButton>().Init(this,index,false);
                break;
            case HighLevelGameFlow.ELevelUnlocked.E_EPISODE_LOCKED:
                _maxLevelIndex = Mathf.Max(_maxLevelIndex, index);
                content.GetComponent<LevelSelectionButton>().Init(this,index,true);
                break;
            case HighLevelGameFlow.ELevelUnlocked.E_LOCKED:
                return false;
        }
        return true;
    }

    public void PlayLevel(int levelIndex)
    {
        // Guards against a second tap after the stage has already been left.
        if(!Active)
        {
            ValbezoDebug.LogError("[HUDPlayStage] stage has already been left... Probably attempting a multiple button click.");
            return;
        }

        // With zero or negative lives the level index is not set; the refill popup opens and the
        // display is reported to analytics.
        if(HighLevelGameFlow.GetCurrentLivesInfo().numberOfLives <= 0)
        {
            if(_buyMoreLivesPopup == null)
            {
                ValbezoDebug.LogError("[HUDPlayStage] No buy more lives Popup!");
                return;
            }

            NotificationsManager.AskForPopup(_buyMoreLivesPopup, new object[] {"RefillLives"});

            HighLevelGameFlow.AnalyticsInAppDisplayLifePopup();
        }
        else
        {
            // The level index must be set before switching to "InGameStageDelayed"; the parent
            // stage is cast to SubStageInterface.
            InGameStageOceanRun.Instance.SetLevelIndex(levelIndex);
            ((SubStageInterface)ParentStage).GoToStage("InGameStageDelayed");
        }
    }

    public void PlayLevelLockedEpisode(int levelIndex)
    {
        if(_episodePopup != null)
        {
            // RefreshMenu is passed along so the popup can rebuild the list after an episode
            // unlock.
            NotificationsManager.AskForPopup(_episodePopup, new object[] {levelIndex, (Action)RefreshMenu});
        }
        else
        {
            ValbezoDebug.LogError("[HUDPlayStage] No episode popup!");
        }
    }

    private void DisplayStarsCollected()
    {
        int lastPlayableLevelIndex = 0;
        // When the top listed level is episode-locked, the count stops one level below it.
        // Example: _maxLevelIndex 8 locked gives lastPlayableLevelIndex 7, so the label reads gold
        // stars over 8.
        if(HighLevelGameFlow.IsLevelUnlocked(_maxLevelIndex) == HighLevelGameFlow.ELevelUnlocked.E_UNLOCKED)
        {
            lastPlayableLevelIndex = _maxLevelIndex;
        }
        else
        {
            lastPlayableLevelIndex = _maxLevelIndex - 1;
        }
        // Example: _maxLevelIndex 5 unlocked counts gold stars over 6 levels and shows them as
        // "stars / 6".
        _labelStarsColledted.text = HighLevelGameFlow.GetNumberOfGoldStars(lastPlayableLevelIndex + 1) + " / " + (lastPlayableLevelIndex + 1);
    }
}
