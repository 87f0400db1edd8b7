/*
 * Debug console module whose public methods take raw object[] arguments. They rewrite the stored
 * level progress in the current save, unlock an episode, open help-request and reward popups,
 * switch the analytics-event HUD stage and its filter, and flip sound effects or main-character
 * immortality. GetCommands returns an empty list, and RelevantAsCategory always returns true. Each
 * action writes through UserSettingsSystem.CurrentSave or acts directly on a scene singleton.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Valbezo;

public class DebugConsoleOceanRunCheats : MonoBehaviour, IDebugConsoleModule
{
    public string NameAsCategory { get { return "OceanRunCheats"; } }
    public bool RelevantAsCategory() { return true; }
    public List<string> GetCommands() { return new List<string>(); }

    /// <summary>
    /// Expects args[0] as the count of completed levels and args[1] as the pieces collected in the
    /// next level, so args must hold at least two elements. If either value fails to parse, an
    /// error is logged and the save is left untouched. Example: with 10 levels and the arguments
    /// "3" and "2", levels 0 to 2 get 4, level 3 gets 2, and levels 4 to 9 get 0.
    /// </summary>
    public void SetProgression(object[] args)
    {
        int totalLevelCompleted;
        if (!Int32.TryParse(args[0].ToString(), out totalLevelCompleted))
        {
            ValbezoDebug.LogError("[DebugConsoleCheats] unable to parse args[0] : " + args[0]);
            return;
        }

        int levelProgression;
        if (!Int32.TryParse(args[1].ToString(), out levelProgression))
        {
            ValbezoDebug.LogError("[DebugConsoleCheats] unable to parse args[1] : " + args[1]);
            return;
        }

        // Levels below the count get 4 pieces, bounded by the total number of levels.
        for (int i = 0; i < totalLevelCompleted && i < InGameStageOceanRun.Instance.TotalNumberOfLevels; i++)
        {
            UserSettingsSystem.CurrentSave.SetStoredValue(EEnvDict.E_PRODUCTION, "level" + i + "NumberOfPiecesCollected", 4);
        }

        // Skipped when the count reaches the number of levels, so no key past the last level is
        // written.
        if (totalLevelCompleted < InGameStageOceanRun.Instance.TotalNumberOfLevels)
        {
            UserSettingsSystem.CurrentSave.SetStoredValue(EEnvDict.E_PRODUCTION, "level" + totalLevelCompleted + "NumberOfPiecesCollected", levelProgression);
        }

        // Starts one past the partly completed level so the value written just above is kept, and
        // resets every later level to 0.
        for (int i = totalLevelCompleted + 1; i < InGameStageOceanRun.Instance.TotalNumberOfLevels; i++)
        {
            UserSettingsSystem.CurrentSave.SetStoredValue(EEnvDict.E_PRODUCTION, "level" + i + "NumberOfPiecesCollected", 0);
        }
    }

    public void UnLockEpisode(object[] args)
    {
        // args[0] goes into the key as text without parsing, so any value produces a key.
        UserSettingsSystem.CurrentSave.SetStoredValue(EEnvDict.E_PRODUCTION, "episode" + args[0].ToString() + "UnlockedType", "InApp");
    }

    public void TestFbRequestForHelp(object[] args)
    {
        EpisodeUnlockAppRequests.Instance.FillRequestForDebug();
    }

    public void TestRewards(object[] args)
    {
        // FindObjectOfType returns the first active HUDPlayStage. The popup receives three fixed
        // ids.
        HUDPlayStage hudPlayStage = GameObject.FindObjectOfType<HUDPlayStage>();

        hudPlayStage.OpenPopupFbHelpReward(new List<string>{"100000001", "100000002", "100000003"});
    }

    public void ToggleAnalyticsEvents(object[] args)
    {
        SetAnalyticsFilterOrHideIfFilterIsIdentical(HUDAnalyticsEventStage.EEventFilter.ALL);
    }

    public void ToggleAnalyticsProgressEvents(object[] args)
    {
        SetAnalyticsFilterOrHideIfFilterIsIdentical(HUDAnalyticsEventStage.EEventFilter.PROGRESS);
    }

    /// <summary>
    /// Works as a toggle. If the stage is shown with the same filter, it leaves with a Sonar
    /// transition. If it is shown with another filter, only the filter changes. If it is hidden,
    /// the filter is set before entering, so the stage opens on it. Nothing happens when no
    /// instance exists.
    /// </summary>
    private void SetAnalyticsFilterOrHideIfFilterIsIdentical(HUDAnalyticsEventStage.EEventFilter eFilter)
    {
        HUDAnalyticsEventStage analyticsEventStage = HUDAnalyticsEventStage.Instance;
        if (analyticsEventStage != null)
        {
            if (analyticsEventStage.Active)
            {
                if (analyticsEventStage.CurrentFilter != eFilter)
                {
                    analyticsEventStage.CurrentFilter = eFilter;
                }
                else
                {
                    // The transition is chosen before LeaveStage or EnterStage is called, so it is
                    // in place when the stage changes.
                    MenuTransitionManager.Instance.SetTransition(MenuTransitionManager.EMenuTransition.Sonar);
                    analyticsEventStage.LeaveStage();
                }
            }
            else
            {
                analyticsEventStage.CurrentFilter = eFilter;
                MenuTransitionManager.Instance.SetTransition(MenuTransitionManager.EMenuTransition.Sonar);
                analyticsEventStage.EnterStage();
            }
        }
    }
    
    public void HideAnalyticsEvents(object[] args)
    {
        HUDAnalyticsEventStage analyticsEventStage = HUDAnalyticsEventStage.Instance;
        if(analyticsEventStage != null)
        {
            if (analyticsEventStage.Active)
            {
                MenuTransitionManager.Instance.SetTransition(MenuTransitionManager.EMenuTransition.Sonar);
                analyticsEventStage.LeaveStage();
            }
        }
    }

    public void DisableSoundEffects(object[] args)
    {
        // Flips the current flag rather than only disabling. The arguments are ignored.
        OceanRunSoundManager.Instance.SoundEffectEnabled = ! OceanRunSoundManager.Instance.SoundEffectEnabled;
    }

    public void MainCharImmortal(object[] args)
    {
        // Also a flip, so calling it twice restores mortality.
        InGameStageOceanRun.Instance.MainCharacter.DebugImmortal = !InGameStageOceanRun.Instance.MainCharacter.DebugImmortal;
    }
}
