/*
 * Keeps the game's persistent progression state (level and episode unlocks, lives, best scores,
 * tutorial flags) and reports gameplay, progress, purchase, ad and social events to analytics and
 * achievements. Nearly every value is read and written under string keys through
 * UserSettingsSystem.CurrentSave. The life count is held as the owned count of a shop item, and a
 * stored UTC timestamp drives the timed refills. Per-run analytics counters sit in static fields:
 * AnalitycsGameplaySessionHasStarted resets them, gameplay hooks fill them, and the level events
 * read them. Level unlocking chains the previous level's objectives, the episode gates and
 * gold-star counts derived from the stored best scores.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Valbezo;

public static class HighLevelGameFlow
{
	#region Constants

    /// <summary>
    /// Thresholds for the achievement checks below. Each is compared with &gt;= except the
    /// level-completion and distance level indexes, which must match exactly.
    /// </summary>
    private static readonly int achievementLevelIndexForLevelCompletion = 2; // + 1 -> level 3
    private static readonly int achievementNumberOfGoldStars = 5;
    private static readonly float achievementMediumHeight = 3.0f;
    private static readonly float achievementHighHeight = 10.0f;
    private static readonly int achievementLevelIndexOfFirstLevelOfEpisode = 6; // + 1 -> level 7
    private static readonly int achievementNumberOfSeaHorsesCollectedWithMagnet = 100;
    private static readonly int achievementNumberOfDaysInARow = 5;
    private static readonly int achievementNumberOfElements = 10;
    private static readonly int achievementNumberOfConsecutiveBounces = 6;
    private static readonly float achievementShieldDuration = 40.0f;
    private static readonly int achievementNumberOfSeaHorsesForCollectInOneRun = 400;
    private static readonly int achievementLevelIndexForDistanceAchievement = 21; // + 1 -> level 22
    private static readonly float achievementDistance = 4000.0f;

    /// <summary>
    /// Fallback interval for gaining one life, used only when the live variable
    /// Game.NumOfMinBetweenLifeGain is absent.
    /// </summary>
    private static readonly int numberOfMinutesBetweenLifeGain = 30;

    #endregion Constants

    #region Struct

	/// <summary>
	/// Gates for unlocking one episode, and any one of them is enough: owning the shop item,
	/// reaching the gold-star count over all earlier levels, or collecting the number of Facebook
	/// answers. IsLevelEpisodeUnlocked tests them in that order.
	/// </summary>
	public struct EpisodeUnlockInfo
	{
		public string shopGameItemName;
		public int numberOfGoldStars;
		public int numberOfFacebookResponses;

		public EpisodeUnlockInfo(string _shopGameItemName, int _numberOfGoldStars, int _numberOfFacebookResponses)
		{
			shopGameItemName = _shopGameItemName;
			numberOfGoldStars = _numberOfGoldStars;
			numberOfFacebookResponses = _numberOfFacebookResponses;
		}
	}

	#endregion Struct

	#region Fields

	/// <summary>
	/// Submitting while a leaderboard post started by SetBestScoreIfActuallyBetter or
	/// BestScoreSubmitted awaits its callback. It returns to Idle only in the callback of the
	/// total-score post.
	/// </summary>
	public enum BestScoreSubmitionState
	{
		Idle,
		Submitting
	}

	/// <summary>
	/// E_EPISODE_LOCKED is returned only for the first level of an episode whose previous level is
	/// complete but whose episode gate is not yet passed. Every other blocked level reads E_LOCKED.
	/// </summary>
	public enum ELevelUnlocked
	{
		E_LOCKED,
		E_EPISODE_LOCKED,
		E_UNLOCKED
	}

	/// <summary>
	/// Raised by AddFbAnswerForEpisode only when a new answer id is actually stored, so listeners
	/// can re-check episode unlocking.
	/// </summary>
	public static event System.Action OnHelpFromFbReceived;

	/// <summary>
	/// Raised from the callback of the total-score leaderboard post, after the submission state is
	/// back to Idle.
	/// </summary>
	public static event System.Action OnBestScoreSubmitted;

	/// <summary>
	/// Per-run analytics state. AnalitycsGameplaySessionHasStarted resets all of it together,
	/// gameplay hooks fill it during a run, and the level_started, level_lost, level_died and
	/// progress events read it. It is not persisted, so it only covers the current process.
	/// </summary>
	private static bool doublerIsAvailable = false;
	private static bool boostIsAvailable = false;
	private static bool hasUsedDoubler = false;
	private static bool hasUsedBoost = false;
	private static string patternName = string.Empty;
	private static string obstacleName = string.Empty;
	private static int nbObjectivesCollected = 0;
	private static bool lifeCollected = false;
	private static int nbUsedContinues = 0;
	private static int nbDeathInTutorial = 0;

	/// <summary>
	/// Indexed by episode index (level index / 6). The first entry has zero thresholds, so episode
	/// 0 passes the gold-star test with no stars at the latest. Episodes past the last entry never
	/// unlock.
	/// </summary>
	public static readonly HighLevelGameFlow.EpisodeUnlockInfo[] episodesUnlockInfos = 
	{
		new HighLevelGameFlow.EpisodeUnlockInfo("None", 0, 0), 
		new HighLevelGameFlow.EpisodeUnlockInfo("UnlockEpisode2Item", 3, 2), 
		new HighLevelGameFlow.EpisodeUnlockInfo("UnlockEpisode3Item", 10, 3), 
		new HighLevelGameFlow.EpisodeUnlockInfo("UnlockEpisode4Item", 17, 4), 
		new HighLevelGameFlow.EpisodeUnlockInfo("UnlockEpisode5Item", 24, 5)
	};

	#endregion Fields
	#region Social

	/// <summary>
	/// Called from SetNumberOfObjectivesCollected, so it fires when the stored count for level
	/// index 2 becomes exactly 4.
	/// </summary>
	private static void AchievementCompleteLevel(int levelIndex, int numberOfObjectives)
	{
		if (levelIndex == achievementLevelIndexForLevelCompletion && numberOfObjectives == 4)
		{
			AchievementUnlock("Achievement_01_CompleteLevelX");
		}
	}

	/// <summary>
	/// Recounts gold stars across all levels from the stored best scores on every call instead of
	/// keeping a tally. The unlock is requested once 5 or more levels are at or above their own
	/// threshold.
	/// </summary>
	private static void AchievementGetGoldStars()
	{
		InGameStageOceanRun inGameStageOceanRun = InGameStageOceanRun.Instance;
		int totalNumberOfLevels = inGameStageOceanRun.TotalNumberOfLevels;
		
		int numberOfLevelsWithGoldStar = 0;
		
		for (int i = 0; i < totalNumberOfLevels; ++i)
		{
			int bestScore = GetBestScore(i);
			
			if (bestScore >= inGameStageOceanRun.GetGoldStarThreshold(i))
			{
				++numberOfLevelsWithGoldStar;
			}
		}

		if (numberOfLevelsWithGoldStar >= achievementNumberOfGoldStars)
		{
            AchievementUnlock("Achievement_02_GetXGoldStar");
		}
	}

	/// <summary>
	/// Example: height 12 unlocks both the high and the medium achievement, 5 unlocks only the
	/// medium one, and 2.5 unlocks nothing.
	/// </summary>
	public static void AchievementCollectHeightItem(float height)
	{
		if (height >= achievementHighHeight)
		{
            AchievementUnlock("Achievement_10_CollectHighHeightItem");
			AchievementUnlock("Achievement_03_CollectMediumHeightItem");
		}
		else if (height >= achievementMediumHeight)
		{
            AchievementUnlock("Achievement_03_CollectMediumHeightItem");
		}
	}

	/// <summary>
	/// Any level index from 6 upward qualifies, which is the first level of the second episode or
	/// any later level.
	/// </summary>
	public static void AchievementUnlockEpisode(int levelIndex)
	{
		if (levelIndex >= achievementLevelIndexOfFirstLevelOfEpisode)
		{
            AchievementUnlock("Achievement_04_UnlockEpisodeX");
		}
	}

	public static void AchievementCollectSeaHorsesWithMagnet(int numberOfSeahorses)
	{
		if (numberOfSeahorses >= achievementNumberOfSeaHorsesCollectedWithMagnet)
		{
            AchievementUnlock("Achievement_05_CollectSeaHorsesWithMagnet");
		}
	}

	/// <summary>
	/// Tracks a streak of consecutive calendar days in local time under two save keys: the last day
	/// played, as DateTime binary, and the streak length. The first call starts the streak at 1, a
	/// second call on the same day leaves both keys untouched, the next day extends the streak, and
	/// any other gap restarts it at 1. Example: a stored count of 4 with yesterday as the last day
	/// becomes 5, and the achievement unlocks. The save is flushed at the end in every branch.
	/// </summary>
	public static void AchievementPlayTheGameSeveralDaysInARow()
	{
		DateTime now = DateTime.Now;
		long storedValue;

		if (!UserSettingsSystem.CurrentSave.GetStoredValue(EEnvDict.E_PRODUCTION, "AchievementPlayTheGameSeveralDaysInARowLastDay", out storedValue))
		{
			UserSettingsSystem.CurrentSave.SetStoredValue(EEnvDict.E_PRODUCTION, "AchievementPlayTheGameSeveralDaysInARowLastDay", SerializeTime(now));
			
			UserSettingsSystem.CurrentSave.SetStoredValue(EEnvDict.E_PRODUCTION, "AchievementPlayTheGameSeveralDaysInARowNumberOfDays", 1);
		}
		else
		{
			DateTime lastPlayedDate = DeserializeTime(storedValue);

			int dayComparison = LastPlayedDateIsOneDayAfterTheNow(lastPlayedDate, now);
			
			if (dayComparison == 0)
			{
				UserSettingsSystem.CurrentSave.SetStoredValue(EEnvDict.E_PRODUCTION, "AchievementPlayTheGameSeveralDaysInARowLastDay", SerializeTime(now));
				
				int numberOfDays;
				
				if (!UserSettingsSystem.CurrentSave.GetStoredValue(EEnvDict.E_PRODUCTION, "AchievementPlayTheGameSeveralDaysInARowNumberOfDays", out numberOfDays))
				{
					numberOfDays = 0;
				}

				// Tested against the incremented count before it is stored, so the unlock happens
				// on the day the streak reaches 5.
				if (numberOfDays + 1 >= achievementNumberOfDaysInARow)
				{
					AchievementUnlock("Achievement_06_PlayTheGameSeveralDaysInARow");
				}
				
				UserSettingsSystem.CurrentSave.SetStoredValue(EEnvDict.E_PRODUCTION, 
				                                              "AchievementPlayTheGameSeveralDaysInARowNumberOfDays", 
				                                              numberOfDays + 1);
			}
			else if (dayComparison > 0)
			{
				UserSettingsSystem.CurrentSave.SetStoredValue(EEnvDict.E_PRODUCTION, "AchievementPlayTheGameSeveralDaysInARowLastDay", SerializeTime(now));
				
				UserSettingsSystem.CurrentSave.SetStoredValue(EEnvDict.E_PRODUCTION, "AchievementPlayTheGameSeveralDaysInARowNumberOfDays", 1);
			}
		}
		
		UserSettingsSystem.Instance.Save();
	}

    /// <summary>
    /// ToBinary keeps the DateTime Kind together with the ticks, so FromBinary in DeserializeTime
    /// gives back a local-time value that compares with DateTime.Now.
    /// </summary>
    private static long SerializeTime(DateTime date)
    {
        return date.ToBinary();
	}

    private static DateTime DeserializeTime(long binaryDate)
    {
        return DateTime.FromBinary(binaryDate);
	}

	/// <summary>
	/// Returns -1 when both dates fall on the same calendar day, 0 when now is exactly the next
	/// calendar day, and 1 for anything else. That includes gaps of two or more days and a now that
	/// is earlier than the stored date. Only the Date parts are compared, so 23:59 followed by
	/// 00:01 counts as the next day.
	/// </summary>
	private static int LastPlayedDateIsOneDayAfterTheNow(DateTime lastPlayedDate, DateTime now)
	{
		if (lastPlayedDate.Date.CompareTo(now.Date) == 0)
		{
			return -1;
		}

		if (lastPlayedDate.AddDays(1.0).Date.CompareTo(now.Date) == 0)
		{
			return  0;
		}
		
		return  1;
	}

	public static void AchievementBreakElementsWithBoost(int numberOfElements)
	{
		if (numberOfElements >= achievementNumberOfElements)
		{
            AchievementUnlock("Achievement_07_BreakElementsWithBoost");
		}
	}

	public static void AchievementBounceOnHelpers(int numberOfConsecutiveBounces)
	{
		if (numberOfConsecutiveBounces >= achievementNumberOfConsecutiveBounces)
		{
            AchievementUnlock("Achievement_08_BounceOnJellyfishes");
		}
	}
	
	public static void AchievementLastingShield(float shieldDuration)
	{
		if (shieldDuration >= achievementShieldDuration)
		{
            AchievementUnlock("Achievement_09_LastingShield");
		}
	}

	public static void AchievementCollectSeaHorsesInOneGame(int numberOfSeaHorsesCollected)
	{
		if (numberOfSeaHorsesCollected >= achievementNumberOfSeaHorsesForCollectInOneRun)
		{
            AchievementUnlock("Achievement_11_CollectSeaHorsesInOneGame");
		}
	}

	/// <summary>
	/// Requires both the exact level index and a distance of at least the threshold; other levels
	/// never qualify, however far the run goes.
	/// </summary>
	public static void AchievementReachDistanceInLevel(int levelIndex, float distance)
	{
		if (levelIndex == achievementLevelIndexForDistanceAchievement && distance >= achievementDistance)
		{
            AchievementUnlock("Achievement_12_ReachXMetersInLevelY");
		}
	}

    /// <summary>
    /// Analytics is sent only while the achievement is still reported as locked, but the unlock
    /// request goes to the game-center layer on every call.
    /// </summary>
    private static void AchievementUnlock(string achievementName)
    {
        if (!UserGameCenter.Instance.IsAchievementUnlocked(achievementName))
        {
            AnalyticsSocialGetAchievement(achievementName);
        }

        UserGameCenter.Instance.UnlockAchievements(achievementName);
    }

	#endregion Social

	#region IG AnalyticsManager

	/* GAMEPLAY EVENTS : "level_started", "level_lost", "level_died", "level_quit" */

	public static void AnalitycsGameplaySessionHasStarted()
	{
		// Must run at the start of each run; otherwise flags and counters from the previous run
		// end up in the next level events.
		doublerIsAvailable = false;
		boostIsAvailable = false;
		hasUsedDoubler = false;
		hasUsedBoost = false;
		patternName = string.Empty;
		obstacleName = string.Empty;
		nbObjectivesCollected = 0;
		lifeCollected = false;
		nbUsedContinues = 0;
		nbDeathInTutorial = 0;
	}

	public static void AnalyticsLevelDoublerIsAvailable()
	{
		doublerIsAvailable = true;
	}
	
	public static void AnalyticsLevelSpeedIsAvailable()
	{
		boostIsAvailable = true;
	}
	
	public static void AnalyticsLevelDoublerIsUsed()
	{
		hasUsedDoubler = true;
	}
	
	public static void AnalyticsLevelSpeedIsUsed()
	{
		hasUsedBoost = true;
	}
	
	/// <summary>
	/// Keeps only the most recent killer, so a later death in the same session overwrites the names
	/// read by level_lost and level_died.
	/// </summary>
	public static void AnalyticsLevelPatternHasKilledTheUser(string killerPatternName, string killerObstacleName)
	{
		patternName = killerPatternName;
		obstacleName = killerObstacleName;
	}

	private static void AnalyticsLevelObjectiveHasBeenCollected()
	{
		++nbObjectivesCollected;
	}

	private static void AnalyticsLevelLifeHasBeenCollected()
	{
		lifeCollected = true;
	}

	public static void AnalyticsLevelContinueHasBeenUsed()
	{
		++nbUsedContinues;
	}

	public static void AnalyticsLevelStarted(int levelIndex)
    {
		HighLevelGameFlow.LifeInfo LifeInfo = GetCurrentLivesInfo();
		
		// Level numbers in events are 1-based: levelIndex 0 is sent as "1".
		Dictionary<string, string> parameters = new Dictionary<string, string>
		{
			{"level", (levelIndex + 1).ToString()},
			{"remaining_lives", GetRemainingLives()},
			{"starters_available", DoublerAndBoost(doublerIsAvailable, boostIsAvailable)},
		};
		
		Analytics.instance.LogEvent("level_started", parameters);
	}
	
	public static void AnalyticsLevelLost(int levelIndex, int runDuration, int score)
	{
		Dictionary<string, string> parameters = new Dictionary<string, string>
		{
			{"killer_pattern", patternName},
			{"killer_object", obstacleName},
			{"run_duration", runDuration.ToString()},
			{"score", score.ToString()},
			{"objective_collected", nbObjectivesCollected.ToString()},
			{"life_collected", lifeCollected.ToString()},
			{"continues_used", nbUsedContinues.ToString()},
			{"starters_used", DoublerAndBoost(hasUsedDoubler, hasUsedBoost)}
		};
		
		// The level number is part of the event name, zero-padded to two digits. For example,
		// levelIndex 2 gives "level_lost_03", and index 99 or above produces three digits.
		Analytics.instance.LogEvent("level_lost_" + (levelIndex+1).ToString("00"), parameters);
	}
	
	public static void AnalyticsLevelDied(int levelIndex, int runDuration)
	{
		Dictionary<string, string> parameters = new Dictionary<string, string>
		{
			{"level", (levelIndex + 1).ToString()},
			{"killer_pattern", patternName},
			{"run_duration", runDuration.ToString()}
		};
		
		Analytics.instance.LogEvent("level_died", parameters);
	}

	public static void AnalyticsLevelQuit(int levelIndex, int runDuration)
    {
		Dictionary<string, string> parameters = new Dictionary<string, string>
		{
			{"level", (levelIndex + 1).ToString()},
			{"run_duration", runDuration.ToString()}
		};
		
		Analytics.instance.LogEvent("level_quit", parameters);
	}

	/// <summary>
	/// Maps the two flags to one of four labels. For example, doubler true with boost false gives
	/// "Doubler", and both false gives "None".
	/// </summary>
	private static string DoublerAndBoost(bool doubler, bool boost)
	{
		return (doubler && boost) ? "Boost_and_Doubler" :
			(doubler && !boost) ? "Doubler" :
				(!doubler && boost) ? "Boost" : "None";
	}

	/* PROGRESS EVENTS : "progress_finish_tutorial_1", "progress_finish_tutorial_2", "progress_finish_tutorial_3", 
	 * "progress_skip_tutorials", "progress_finish_level_01", .. "progress_finish_level_xx" */

	public static void AnalyticsProgressSpendTimeInLevel(int levelIndex, int timeForThisRun)
	{
		// Accumulates per-level totals across runs in the save: the run time, the continues used
		// this run, and one life per call. ProgressTotalTime sums the time over all levels. These
		// keys use the unpadded index, for example "level7ProgressTime".
		AddIntSaveValue("level" + levelIndex + "ProgressTime", timeForThisRun);
		AddIntSaveValue("level" + levelIndex + "ProgressNbContinues", nbUsedContinues);
		AddIntSaveValue("level" + levelIndex + "ProgressNbLives", 1);
		AddIntSaveValue("ProgressTotalTime", timeForThisRun);
	}

	public static void AnalyticsProgressDiedInTutorial()
	{
		++nbDeathInTutorial;
	}

	/// <summary>
	/// Valid steps are 0 to 2 and are reported as tutorial 1 to 3. Steps outside that range log an
	/// error and send nothing. number_of_death is the session counter, so it counts deaths since
	/// the last AnalitycsGameplaySessionHasStarted.
	/// </summary>
	public static void AnalyticsProgressFinishTutorial(int tutorialStep, int duration)
    {
		if (tutorialStep < 0 || tutorialStep >= 3)
        {
			ValbezoDebug.LogError("[HighLevelGameFlow] Wrong tuorial step!");
            return;
        }

		Dictionary<string, string> parameters = new Dictionary<string, string>
		{
			{"duration", duration.ToString()},
			{"number_of_death", nbDeathInTutorial.ToString()}
		};
		
		Analytics.instance.LogEvent("progress_finish_tutorial_" + (tutorialStep+1).ToString(), parameters);
    }

	public static void AnalyticsProgressSkipTutorial()
	{
		string step = string.Empty;

		if (HasFinishedTutorialCrouch)
		{
			step = "crouch";
		}
		else if (HasFinishedTutorialJump)
		{
			step = "crouch";
		}
		else if (HasFinishedTutorialLeftAndRight)
		{
			step = "jump";
		}
		else
		{
			step = "left_and_right";
		}

		Dictionary<string, string> parameters = new Dictionary<string, string>
		{
			{"step", step}
		};
		
		Analytics.instance.LogEvent("progress_skip_tutorials", parameters);
	}

	/// <summary>
	/// Adds the current run on top of the totals that AnalyticsProgressSpendTimeInLevel stored for
	/// the same level. Example: a stored time of 300 and 120 for this run send total_run_duration
	/// 420. The event suffix is the unpadded 1-based level number, unlike level_lost.
	/// </summary>
	public static void AnalyticsProgressUnlockNextLevel(int levelIndex, int timeForThisRun)
	{
		Dictionary<string, string> parameters = new Dictionary<string, string>
		{
			{"total_run_duration", (timeForThisRun + GetIntSaveValue("level" + levelIndex + "ProgressTime")).ToString()},
			{"lives_used", (1 + GetIntSaveValue("level" + levelIndex + "ProgressNbLives")).ToString()},
			{"best_score", GetBestScore(levelIndex).ToString()},
            {"continues_used", (nbUsedContinues + GetIntSaveValue("level" + levelIndex + "ProgressNbContinues")).ToString()}
		};
		
		Analytics.instance.LogEvent("progress_finish_level_" + (levelIndex+1).ToString(), parameters);
	}

	/// <summary>
	/// A missing key starts from zero, so the first call stores the increment itself.
	/// </summary>
	private static void AddIntSaveValue(string saveKey, int increment)
    {
		int value;
				
		if (!UserSettingsSystem.CurrentSave.GetStoredValue(EEnvDict.E_PRODUCTION, saveKey, out value))
        {
			value = 0;
        }

		UserSettingsSystem.CurrentSave.SetStoredValue(EEnvDict.E_PRODUCTION, saveKey, value + increment);
    }

	/// <summary>
	/// Returns 0 for a key that was never written, which lets the progress sums treat a first run
	/// like any other.
	/// </summary>
	private static int GetIntSaveValue(string saveKey)
    {
		int value;
		
		if (!UserSettingsSystem.CurrentSave.GetStoredValue(EEnvDict.E_PRODUCTION, saveKey, out value))
        {
			value = 0;
        }
		
		return value;
    }

	/* IN APP EVENTS : "iap_unique_paying_user", "iap_purchase_item1", "iap_purchase_item2", 
	 * "iap_display_shop", "iap_display_life_popup", "iap_display_continue_popup" */

	public static void AnalyticsInAppDisplayShop()
	{
		Dictionary<string, string> parameters = new Dictionary<string, string>
		{
			{"current_level", GetCurrentLevel()}
		};
		
		Analytics.instance.LogEvent("iap_display_shop", parameters);
	}

	public static void AnalyticsInAppDisplayLifePopup()
	{
		Dictionary<string, string> parameters = new Dictionary<string, string>
		{
			{"remaining_lives", GetRemainingLives()}
		};
		
		Analytics.instance.LogEvent("iap_display_life_popup", parameters);
	}

	public static void AnalyticsInAppDisplayContinuePopup()
	{
		Dictionary<string, string> parameters = new Dictionary<string, string>
		{
			{"current_level", GetCurrentLevel()}
		};
		
		Analytics.instance.LogEvent("iap_display_continue_popup", parameters);
	}

	/// <summary>
	/// Handles purchase callbacks from InAppPrice once AnalyticsInit has subscribed it, and ignores
	/// any result other than SUCCESS. The first successful purchase ever sets UniquePayingUser and
	/// sends iap_unique_paying_user with that item's name. Every success then increments the stored
	/// purchase count and sends an event named "iap_purchase_" followed by the item name.
	/// </summary>
	private static void OnInAppPurchase(string inAppName, Valbezo.Shop.EPurchaseResult result)
	{
		if (result != Valbezo.Shop.EPurchaseResult.SUCCESS)
		{
			return;
		}
		
		bool isUniquePayingUserSent = false;
		int numberOfInAppPurchased = 0;

		if (!UserSettingsSystem.CurrentSave.GetStoredValue(EEnvDict.E_PRODUCTION, "UniquePayingUser", out isUniquePayingUserSent) || !isUniquePayingUserSent)
		{
			UserSettingsSystem.CurrentSave.SetStoredValue(EEnvDict.E_PRODUCTION, "UniquePayingUser", true);
			
			Dictionary<string, string> payingUserParameters = new Dictionary<string, string>
			{
				{"current_level", GetCurrentLevel()},
				{"total_play_time", GetTotalPlayTime()},
				{"first_in_app", inAppName}
			};
			
			Analytics.instance.LogEvent("iap_unique_paying_user", payingUserParameters);
		}

		if (!UserSettingsSystem.CurrentSave.GetStoredValue(EEnvDict.E_PRODUCTION, "NumberOfInAppPurchased", out numberOfInAppPurchased))
        {
			numberOfInAppPurchased = 0;
        }
		
		// Incremented before it is reported, so the first purchase sends total_purchases "1".
		++numberOfInAppPurchased;
		
		UserSettingsSystem.CurrentSave.SetStoredValue(EEnvDict.E_PRODUCTION, "NumberOfInAppPurchased", numberOfInAppPurchased);

		Dictionary<string, string> inAppParameters = new Dictionary<string, string>
		{
			{"current_level", GetCurrentLevel()},
			{"total_play_time", GetTotalPlayTime()},
			{"total_purchases", numberOfInAppPurchased.ToString()},
			{"remaining_lives", GetRemainingLives()}
		};

		Analytics.instance.LogEvent("iap_purchase_" + inAppName, inAppParameters);
	}

	/* ADS EVENTS : "ads_display_interstitial", "ads_display_offerwall", "ads_succeed_offerwall" */
	
	public static void AnalyticsAdsDisplayInterstitial(bool interstitialResult)
	{
		Dictionary<string, string> parameters = new Dictionary<string, string>
		{
			{"current_level", GetCurrentLevel()},
			{"total_play_time", GetTotalPlayTime()}
		};

		Analytics.instance.LogEvent("ads_display_interstitial", parameters);
	}

	/// <summary>
	/// Reads the success count without changing it; only AnalyticsAdsSucceedOfferWall increments
	/// it.
	/// </summary>
	public static void AnalyticsAdsDisplayOfferWall()
	{
		int numberOfTimesSucceed;
		
		if (!UserSettingsSystem.CurrentSave.GetStoredValue(EEnvDict.E_PRODUCTION, "SuccessfullOfferWallUse", out numberOfTimesSucceed))
        {
			numberOfTimesSucceed = 0;
        }
			
		Dictionary<string, string> parameters = new Dictionary<string, string>
		{
			{"current_level", GetCurrentLevel()},
			{"total_play_time", GetTotalPlayTime()},
			{"total_offerwall_use", numberOfTimesSucceed.ToString()},
			{"remaining_lives", GetRemainingLives()}
		};
		
		Analytics.instance.LogEvent("ads_display_offerwall", parameters);
	}

	/// <summary>
	/// Increments the stored success count first, so the event reports a count that includes this
	/// success.
	/// </summary>
	public static void AnalyticsAdsSucceedOfferWall()
	{
		int numberOfTimesSucceed;
		
		if (!UserSettingsSystem.CurrentSave.GetStoredValue(EEnvDict.E_PRODUCTION, "SuccessfullOfferWallUse", out numberOfTimesSucceed))
        {
			numberOfTimesSucceed = 0;
		}

		++numberOfTimesSucceed;
		
		UserSettingsSystem.CurrentSave.SetStoredValue(EEnvDict.E_PRODUCTION , "SuccessfullOfferWallUse", numberOfTimesSucceed);

		Dictionary<string, string> parameters = new Dictionary<string, string>
		{
			{"current_level", GetCurrentLevel()},
			{"total_play_time", GetTotalPlayTime()},
			{"total_offerwall_use", numberOfTimesSucceed.ToString()},
			{"remaining_lives", GetRemainingLives()}
		};

		Analytics.instance.LogEvent("ads_succeed_offerwall", parameters);
	}

	private static void AnalyticsAdsDisplayGetMoreGame()
	{
		Dictionary<string, string> parameters = new Dictionary<string, string>
		{
			{"current_level", GetCurrentLevel()},
			{"total_play_time", GetTotalPlayTime()},
		};

		Analytics.instance.LogEvent("ads_display_get_more_game", parameters);
	}

	/* SOCIAL EVENTS : "social_get_badge", "social_get_achievement", "social_gift", "social_gift_sent", "social_display_achievements", "social_display_leaderboards", "social_display_badges" */

	public static void AnalyticsSocialGetAchievement(string achievementName)
	{
		Dictionary<string, string> parameters = new Dictionary<string, string>
		{
			{"current_level", GetCurrentLevel()},
			{"total_play_time", GetTotalPlayTime()}
		};
		
		Analytics.instance.LogEvent("social_get_achievement_" + achievementName, parameters);
	}

	private static void AnalyticsSocialDisplayAchievements()
	{
		Dictionary<string, string> parameters = new Dictionary<string, string>
		{
			{"current_level", GetCurrentLevel()},
			{"total_play_time", GetTotalPlayTime()}
		};
		
		Analytics.instance.LogEvent("social_display_achievements", parameters);
	}

	private static void AnalyticsSocialDisplayLeaderboards()
	{
		Dictionary<string, string> parameters = new Dictionary<string, string>
		{
			{"current_level", GetCurrentLevel()},
			{"total_play_time", GetTotalPlayTime()}
		};
		
		Analytics.instance.LogEvent("social_display_leaderboards", parameters);
	}

	/* SYSTEM */

	public static void AnalyticsInit()
	{
		// Each call adds another handler to these events, so calling this more than once would log
		// every callback event that many times.
		InAppPrice.onInAppPurchase += OnInAppPurchase;
        UserGameCenter.onShowExternalAchievementUI += AnalyticsSocialDisplayAchievements;
        UserGameCenter.onShowExternalLeaderboardsUI += AnalyticsSocialDisplayLeaderboards;

		GetMoreGames.OnGetMoreGamesClicked += AnalyticsAdsDisplayGetMoreGame;
	}

	/// <summary>
	/// Folds this session's realtimeSinceStartup into the stored total and flushes the save.
	/// Between such calls, GetTotalPlayTime adds the live session time on the fly instead.
	/// </summary>
	public static void ApplicationWillQuit()
	{
		float totalTimePlayed;
		
		if (!UserSettingsSystem.CurrentSave.GetStoredValue(EEnvDict.E_PRODUCTION, "TotalTimePlayed", out totalTimePlayed))
        {
			totalTimePlayed = 0.0f;
        }
		
		totalTimePlayed += Time.realtimeSinceStartup;
		
		UserSettingsSystem.CurrentSave.SetStoredValue(EEnvDict.E_PRODUCTION, "TotalTimePlayed", totalTimePlayed);
		UserSettingsSystem.Instance.Save();
	}

	/// <summary>
	/// Example: a stored total of 1200 plus 300 seconds since startup gives "1500". The stored
	/// value is not changed here.
	/// </summary>
	private static string GetTotalPlayTime()
	{
		float totalTimePlayed;
		
		if (!UserSettingsSystem.CurrentSave.GetStoredValue(EEnvDict.E_PRODUCTION, "TotalTimePlayed", out totalTimePlayed))
		{
			totalTimePlayed = 0.0f;
		}
		
		return (totalTimePlayed + Time.realtimeSinceStartup).ToString();
	}

	/// <summary>
	/// Goes through GetCurrentLivesInfo, so reading the count for analytics also applies any
	/// pending time refill and shop refill items. Infinite lives are reported as "999".
	/// </summary>
	private static string GetRemainingLives()
	{
		HighLevelGameFlow.LifeInfo LifeInfo = GetCurrentLivesInfo();
		return LifeInfo.infiniteNumberOfLives ? "999" : LifeInfo.numberOfLives.ToString();
	}

	/// <summary>
	/// The 1-based number of the highest level reached by walking up from level 0. Example: "3"
	/// when levels 0 to 2 are unlocked and level 3 is not.
	/// </summary>
	private static string GetCurrentLevel()
	{
		return (GetLastUnlockedLevelIndex()+1).ToString();
	}

	#endregion IG AnalyticsManager
	#region Unlocking Logic

    /// <summary>
    /// Return true if the level is unlocked, based on the  following :
    /// Level 01 is always unlocked. A level's previous level need to be completed.
    /// A level might not be unlocked because of the Episode lock. To unlock, it need the gold consumable, the Facebook challenge, or the In-App2 depending on the episode.
    /// </summary>
    /// <param name="levelIndex"></param>
    /// <returns></returns>
	public static ELevelUnlocked IsLevelUnlocked(int levelIndex)
	{
		if (levelIndex == 0)
		{
			return ELevelUnlocked.E_UNLOCKED;
		}

		// Checked after the level-0 shortcut, so level 0 reads as unlocked even if the stage
		// reports no levels.
		if (levelIndex < 0 || levelIndex >= InGameStageOceanRun.Instance.TotalNumberOfLevels)
		{
			ValbezoDebug.LogError("[Gameplay.HighLevelGameFlow] levelIndex (" + levelIndex + ") is out of range!");
			return ELevelUnlocked.E_LOCKED;
		}

        // Can play the level if the previous one is complete.
		if (GetNumberOfObjectivesCollected(levelIndex - 1) >= 4)
        {
            // If the level is unlocked because of episode logic
			if (IsLevelEpisodeUnlocked(levelIndex))
			{
				return ELevelUnlocked.E_UNLOCKED;
			}
			// If not but is the first level of an episode, then says the episode is locked; an
			// episode past episodesUnlockInfos can never unlock, so its levels stay locked.
			else if (IsLevelFirstOfItsEpisode(levelIndex) && GetEpisodeIndex(levelIndex) < episodesUnlockInfos.Length)
			{
				return ELevelUnlocked.E_EPISODE_LOCKED;
			}

			return ELevelUnlocked.E_LOCKED;
		}
		
        // Level can't be unlocked for one reason or another. (Previous level not complete, episode locked...)
        return ELevelUnlocked.E_LOCKED;
	}
	
	/// <summary>
	/// Episodes are fixed blocks of six levels: indexes 0 to 5 are episode 0, 6 to 11 are episode
	/// 1, and so on. GetEpisodeIndex and GetFirstLevelIndex use the same divisor, so level 13 lies
	/// in episode 2, whose first level is 12.
	/// </summary>
	private static bool IsLevelFirstOfItsEpisode(int levelIndex)
	{
		return levelIndex % 6 == 0;
	}

	public static int GetEpisodeIndex(int levelIndex)
	{
		return levelIndex / 6;
	}

	public static int GetFirstLevelIndex(int episodeIndex)
	{
		return episodeIndex * 6;
	}

    /// <summary>
    /// Returns true if the episode has just been unlocked!
    /// </summary>
    /// <param name="currentMaxLevelIndex"></param>
    /// <returns></returns>
	public static bool HasJustUnlockEpisode(int currentMaxLevelIndex)
	{
        // Is the higher level unlocked
        if (IsLevelEpisodeUnlocked(currentMaxLevelIndex))
		{
			// Returns true at most once per episode. The first call after the episode passes its
			// gate sets episodeNConfirmedUnlocked, and later calls see the flag. The gate check
			// itself may already have stored an unlock type.
			int episodeIndex = GetEpisodeIndex(currentMaxLevelIndex);

			bool hasConfirmedAlready;

            // And the episode has been confirmed before...(ie: PopUp shown)
            if (!UserSettingsSystem.CurrentSave.GetStoredValue(EEnvDict.E_PRODUCTION, "episode" + episodeIndex + "ConfirmedUnlocked", out hasConfirmedAlready) ||
				!hasConfirmedAlready)
			{
                // Means the episode is being unlocked now.
				UserSettingsSystem.CurrentSave.SetStoredValue(EEnvDict.E_PRODUCTION, 
                    "episode" + episodeIndex + "ConfirmedUnlocked", true);
				return true;
			}
            else
                return false;
		}
		
		return false;
	}

    /// <summary>
    /// Calculates if a level is unlocked because of Episode Logic or because the user has already been told that the episode is active and not shown the related PopUp.
    /// </summary>
    /// <param name="levelIndex">The level to look for</param>
    /// <returns></returns>
	private static bool IsLevelEpisodeUnlocked(int levelIndex)
	{
		// Once an unlock type is stored for the episode, every later call returns true without
		// re-checking, even if the shop item, stars or answers would no longer qualify.
		int episodeIndex = GetEpisodeIndex(levelIndex);
		
		if (episodeIndex >= episodesUnlockInfos.Length)
		{
			return false;
		}

		HighLevelGameFlow.EpisodeUnlockInfo episodeUnlockInfo = episodesUnlockInfos[episodeIndex];

		// Ask the save system to know if the episode is unlocked through any mean. (In-App/GoldRing/Facebook)
		string unlockedType;
		bool hasBeenAlreadyInformedOfEpisodeUnlocking = UserSettingsSystem.CurrentSave.GetStoredValue(EEnvDict.E_PRODUCTION, "episode" + episodeIndex + "UnlockedType", out unlockedType);
		
		if (hasBeenAlreadyInformedOfEpisodeUnlocking)
		{
			return true;
		}

		// Check if the Item was purchased...
		GameItem gameItem = Valbezo.Shop.Instance.GetGameItem(episodeUnlockInfo.shopGameItemName);
		
		if (gameItem != null && gameItem.IsOwned)
		{
			UserSettingsSystem.CurrentSave.SetStoredValue(EEnvDict.E_PRODUCTION, "episode" + episodeIndex + "UnlockedType", "InApp");
			return true;
		}
		
		// Counts gold stars on all levels before levelIndex. For the first level of episode 1
		// (index 6), levels 0 to 5 count, and 3 of them at gold gives 3 >= 3, an unlock with type
		// "GoldStar". For later levels of the same episode, the stored type returns earlier.
		if (GetNumberOfGoldStars(levelIndex) >= episodeUnlockInfo.numberOfGoldStars)
		{
			UserSettingsSystem.CurrentSave.SetStoredValue(EEnvDict.E_PRODUCTION, "episode" + episodeIndex + "UnlockedType", "GoldStar");
			return true;
		}
		
		// Compared with the number of distinct answer ids that AddFbAnswerForEpisode stored for
		// this episode.
		if (GetFbAnswerCountForEpisode(episodeIndex) >= episodeUnlockInfo.numberOfFacebookResponses)
		{
			UserSettingsSystem.CurrentSave.SetStoredValue(EEnvDict.E_PRODUCTION, "episode" + episodeIndex + "UnlockedType", "Facebook");
			return true;
		}
		
		return false;
	}

	/// <summary>
	/// One gold star is available per level, so the total equals the level count.
	/// </summary>
	public static int GetTotalNumberOfGoldStars()
	{
		return InGameStageOceanRun.Instance.TotalNumberOfLevels;
	}

	/// <summary>
	/// Loops over levels 0 to maxLevelIndex − 1, so maxLevelIndex 0 or less returns 0. Each best
	/// score is compared with its own level's threshold.
	/// </summary>
	public static int GetNumberOfGoldStars(int maxLevelIndex)
	{
		int nNbGoldStars = 0;

		int levelIter = 0;
		
		while (levelIter < maxLevelIndex)
		{
			int nScore = GetBestScore(levelIter);
			
			if (nScore >= InGameStageOceanRun.Instance.GetGoldStarThreshold(levelIter))
			{
				++nNbGoldStars;
			}

			++levelIter;
		}
		
		return nNbGoldStars;
	}

    /// <summary>
    /// Increments the number of piece for the completion of the level, and returns the value.
    /// </summary>
    /// <param name="levelIndex"></param>
    /// <returns></returns>
	public static int CollectObjective(int levelIndex)
	{
		// Reads, increments and stores the per-level count. It also bumps the session's
		// collected-objectives counter that level_lost reports.
		int currentNumberOfObjectives = GetNumberOfObjectivesCollected(levelIndex);
		int newNumberOfObjectives = currentNumberOfObjectives + 1;
		
		// Save it in the settings
		SetNumberOfObjectivesCollected(levelIndex, newNumberOfObjectives);
		
		AnalyticsLevelObjectiveHasBeenCollected();

		return newNumberOfObjectives;
	}
	
    /// <summary>
    /// Returns the number of objectives (0->4) collected for the level passed in parameters
    /// </summary>
    /// <param name="levelIndex"></param>
    /// <returns></returns>
	public static int GetNumberOfObjectivesCollected(int levelIndex)
	{
        // Access the user settings to get the data.
		int numberOfObjectives;
		// The key uses the unpadded index, for example "level7NumberOfPiecesCollected"; a level
		// never played returns 0.
		if (UserSettingsSystem.CurrentSave.GetStoredValue(EEnvDict.E_PRODUCTION, "level" + levelIndex + "NumberOfPiecesCollected", out numberOfObjectives))
		{
			return numberOfObjectives;
		}
		
		return 0;
	}

    /// <summary>
    /// Set the value of the number of collected piece and trigger the level completion achievement.
    /// </summary>
    /// <param name="levelIndex"></param>
    /// <param name="numberOfObjectives"></param>
	private static void SetNumberOfObjectivesCollected(int levelIndex, int numberOfObjectives)
	{
		UserSettingsSystem.CurrentSave.SetStoredValue(EEnvDict.E_PRODUCTION, "level" + levelIndex + "NumberOfPiecesCollected", numberOfObjectives);
		
		// Check achievements
		AchievementCompleteLevel(levelIndex, numberOfObjectives);
	}

    /// <summary>
    /// Returns the max level index.
    /// </summary>
    /// <returns></returns>
	private static int GetLastUnlockedLevelIndex()
	{
		// Starts at −1 and walks upward while the next index is fully unlocked. Level 0 is always
		// unlocked, so the result is at least 0. The walk stops at the first locked or
		// episode-locked level, or at the range check past the last level. Each step runs
		// IsLevelUnlocked, which may read shop items and store unlock types.
		int maxLevelUnlocked = -1;
		
		while (IsLevelUnlocked(maxLevelUnlocked+1) == ELevelUnlocked.E_UNLOCKED)
		{
			++maxLevelUnlocked;
		}
		
		return maxLevelUnlocked;
	}

	/// <summary>
	/// Keeps the Facebook ids a help request went to, per episode, as one '|'-separated string
	/// under FbHelpSent_N. An id found by substring search on that string is not added again.
	/// Example: adding "a" and then "b" stores "a|b".
	/// </summary>
	public static void AddFbHelpSentForEpisode(int nEpisodeIndex, string sFbId)
	{
		string savedValue = string.Empty;
		UserSettingsSystem.CurrentSave.GetStoredValue(EEnvDict.E_PRODUCTION, "FbHelpSent_" + nEpisodeIndex, out savedValue);

		if (savedValue == null || !savedValue.Contains(sFbId))
		{
			// not found. Add the new one
			if (string.IsNullOrEmpty(savedValue))
			{
				savedValue = sFbId;
			}
			else
			{
				savedValue += "|" + sFbId;
			}

			UserSettingsSystem.CurrentSave.SetStoredValue(EEnvDict.E_PRODUCTION, "FbHelpSent_" + nEpisodeIndex, savedValue);
		}
	}

	/// <summary>
	/// Uses the same substring search on the joined string as AddFbHelpSentForEpisode; a missing or
	/// empty record returns false.
	/// </summary>
	public static bool HasAlreasyFbHelpSentForEpisode(int nEpisodeIndex, string sFbId)
	{
		string savedValue = string.Empty;
		UserSettingsSystem.CurrentSave.GetStoredValue(EEnvDict.E_PRODUCTION, "FbHelpSent_" + nEpisodeIndex, out savedValue);
		
		if (!string.IsNullOrEmpty(savedValue))
		{
			return savedValue.Contains(sFbId);
		}

		return false;
	}

    /// <summary>
    /// Add a new Facebook answer corresponding to a User unlocking the Episode.
    /// If the answer was already there, does nothing.
    /// </summary>
    /// <param name="nEpisodeIndex">The index of the Episode</param>
    /// <param name="sFbId">The ID of the new answer</param>
	public static void AddFbAnswerForEpisode(int nEpisodeIndex, string sFbId)
	{
        string savedValue = string.Empty;
        UserSettingsSystem.CurrentSave.GetStoredValue(EEnvDict.E_PRODUCTION, "FbAnswer_" + nEpisodeIndex, out savedValue);

        // Add the new one
        if (savedValue == null || !savedValue.Contains(sFbId))
		{
			// not found. Add the new one
			if (string.IsNullOrEmpty(savedValue))
			{
				savedValue = sFbId;
			}
			else
			{
				savedValue += "|" + sFbId;
			}
			
			UserSettingsSystem.CurrentSave.SetStoredValue(EEnvDict.E_PRODUCTION, "FbAnswer_" + nEpisodeIndex, savedValue);

			// We may need to unlock a new episode, since we have eventually add an answer
			if (OnHelpFromFbReceived != null)
			{
				// Raised only after the new answer is stored, so handlers that call
				// IsLevelEpisodeUnlocked see the updated count.
				OnHelpFromFbReceived();
			}
		}
	}

    /// <summary>
    /// Returns a list of id corresponding to all the Facebook answers of the given Episode
    /// </summary>
    /// <param name="nEpisodeIndex"></param>
    /// <returns></returns>
	public static List<string> GetFbAnswerListForEpisode(int nEpisodeIndex)
	{
		string savedValue = string.Empty;
		UserSettingsSystem.CurrentSave.GetStoredValue(EEnvDict.E_PRODUCTION, "FbAnswer_" + nEpisodeIndex, out savedValue);

		if (string.IsNullOrEmpty(savedValue))
		{
			return new List<string>();
		}
		
		// Splits on '|' into one entry per stored id. Example: "a|b|c" gives a list of three,
		// which is the count that IsLevelEpisodeUnlocked compares.
		return savedValue.Split(new char[] {'|'}).ToList();
	}

	public static int GetFbAnswerCountForEpisode(int nEpisodeIndex)
	{
		return GetFbAnswerListForEpisode(nEpisodeIndex).Count;
	}

    /// <summary>
    /// Returns the info of the Lives for the user. Call to refill Life if needed from the time. (Every 30min)
    /// </summary>
    /// <returns></returns>
    public static HighLevelGameFlow.LifeInfo GetCurrentLivesInfo()
    {
        if (HasInfiniteLives)
            return HighLevelGameFlow.LifeInfo.GetInfiniteLifeInfo();
        
        // 1) Refills the lives (depending on 30 minutes elapsed)
        RefillLives();
        
        // 2) Gets Info from the system
        int maxNumberOfLives = MaxNumberOfLives;
        int numberOfLives = NumberOfRefillOneLifeItem;
        // Seconds left on the current timer, not clamped at zero; −1 means lives are full.
        // Example: with a 30-minute interval and 400 seconds since LastLifeUse this is 1800 − 400
        // = 1400. RefillLives has just run, so LastLifeUse already reflects any lives gained.
        int numberOfSecondsBeforeNextLife = (numberOfLives >= maxNumberOfLives) ? -1 : NumberOfMinutesBetweenLifeGain * 60 - GetNumberOfSecondsSinceLastDate(DateTime.UtcNow, false);

        // 3) Makes the struct to return the info
        return new HighLevelGameFlow.LifeInfo(numberOfLives, numberOfSecondsBeforeNextLife, maxNumberOfLives);
    }

	/// <summary>
	/// Refused with a logged error when lives are infinite or already at the maximum. Otherwise the
	/// refreshed count rises by one, and the session flag that level_lost reports is set.
	/// </summary>
	public static void CollectLife()
	{
		HighLevelGameFlow.LifeInfo lifeInfo = GetCurrentLivesInfo();
		
		if (lifeInfo.infiniteNumberOfLives)
		{
			ValbezoDebug.LogError("[HighLevelGameFlow] Gaining a life while infinite number of life is purchased....");
			return;
		}

		const int bonusNumberOfLives = 1;

        int maxNumberOfLives = MaxNumberOfLives;

		if (lifeInfo.numberOfLives >= maxNumberOfLives)
		{
			ValbezoDebug.LogError("[HighLevelGameFlow] Gaining a life while already at max lives....");
			return;
		}

		// When bonus life is won, do not update the lastUseTime!
		NumberOfRefillOneLifeItem = lifeInfo.numberOfLives + bonusNumberOfLives;

		AnalyticsLevelLifeHasBeenCollected();
    }

    /// <summary>
    /// Returns true without spending when lives are infinite, and false when none remain. The timer
    /// restarts only when the count leaves the maximum: 5/5 to 4 stores now as LastLifeUse, while 4
    /// to 3 keeps the countdown already running.
    /// </summary>
    public static bool UseLife()
    {
        HighLevelGameFlow.LifeInfo lifeInfo = GetCurrentLivesInfo();
		
		if (lifeInfo.infiniteNumberOfLives)
        {
			return true;
        }

		if (lifeInfo.numberOfLives <= 0)
        {
			ValbezoDebug.LogError("[HighLevelGameFlow] Should not use a life since current number of lives is " + lifeInfo.numberOfLives);
            return false;
        }
		
		NumberOfRefillOneLifeItem = lifeInfo.numberOfLives - 1;

        if (lifeInfo.numberOfLives == lifeInfo.maxNumberOfLives) // only refill time if we used a life from the refill
        {
            SetTimeNow();
        }

        return true;
    }

    /// <summary>
    /// Says what is the user confition for Lives relatively to the time passed...
    /// </summary>
    private static void RefillLives()
    {
		int maxNumberOfLives = MaxNumberOfLives;
		int currentNumberOfLives;
		DateTime lastTime;

        // With no stored timestamp this is the first run. The start count comes from the live
        // variable Game.StartLivesNumber, or 20, and the timer starts now. That count may exceed
        // MaxNumberOfLives, in which case the time-based gain below is skipped until lives drop
        // under the maximum.
        if (!TryGetLastTime(out lastTime))
        {
			long numberOfFreeLives;

            // If no time found...

			if (!LiveVariablesSystem.Current.GetVariable<long>("Game.StartLivesNumber", out numberOfFreeLives))
			{
				numberOfFreeLives = 20;
			}
			
			// This is the very first time! Set the values...
			SetTimeNow();

			NumberOfRefillOneLifeItem = (int)numberOfFreeLives;
			
			currentNumberOfLives = (int)numberOfFreeLives;
        }
        else
        {
            // Else get the time
			currentNumberOfLives = NumberOfRefillOneLifeItem;
        }

		// Time-based gain applies only below the maximum and is capped at it.
		// CalculateNumberOfLivesGainedUsingTime also moves LastLifeUse forward, so the same
		// minutes are not counted twice.
		if (currentNumberOfLives < maxNumberOfLives)
		{
			// Gain new ones depending on time since last time...

			currentNumberOfLives = Mathf.Min(maxNumberOfLives, currentNumberOfLives + CalculateNumberOfLivesGainedUsingTime(lastTime));
			NumberOfRefillOneLifeItem = currentNumberOfLives;
		}
		
		// The full-refill shop item is consumed here: its owned count is reset to 0 and lives jump
		// to the maximum, so each purchase refills once.
		GameItem refillItem = Valbezo.Shop.Instance.GetGameItem("RefillLivesItem");
		
		if (refillItem != null && refillItem.IsOwned)
		{
			refillItem.SetOwnedCount(0);
			
			NumberOfRefillOneLifeItem = maxNumberOfLives;
			currentNumberOfLives = maxNumberOfLives;
		}

		// Owning this item raises the maximum to 10. The RefilledAfterImproving flag makes the
		// fill to the new maximum happen only once.
		GameItem improvedLifeItem = Valbezo.Shop.Instance.GetGameItem("ImprovedNumberOfLivesItem");

		if (improvedLifeItem != null && improvedLifeItem.IsOwned)
		{
			bool hasBeenAlreadyRefilled;
			
			if (!UserSettingsSystem.CurrentSave.GetStoredValue(EEnvDict.E_PRODUCTION, "RefilledAfterImproving", out hasBeenAlreadyRefilled) || !hasBeenAlreadyRefilled)
			{
				NumberOfRefillOneLifeItem = maxNumberOfLives;
				currentNumberOfLives = maxNumberOfLives;

				UserSettingsSystem.CurrentSave.SetStoredValue(EEnvDict.E_PRODUCTION, "RefilledAfterImproving", true);
			}
		}
    }

	/// <summary>
	/// The live variable, when present, overrides the 30-minute default on every read.
	/// </summary>
	public static int NumberOfMinutesBetweenLifeGain
	{
		get
		{
			long iNbMinutes;
			if (LiveVariablesSystem.Current.GetVariable<long>("Game.NumOfMinBetweenLifeGain", out iNbMinutes))
			{
				return (int)iNbMinutes;
			}
			else 
			{
				return numberOfMinutesBetweenLifeGain;
			}
		}
	}

	/// <summary>
	/// Rounds up to whole seconds. With no stored timestamp, lastTime is now, which gives about 0.
	/// Clamping is on by default, so a clock set backwards yields 0; GetCurrentLivesInfo turns the
	/// clamp off.
	/// </summary>
	private static int GetNumberOfSecondsSinceLastDate(DateTime now, bool clampAboveZero = true)
    {
        DateTime lastTime;
        TryGetLastTime(out lastTime);

        TimeSpan timeSpanSinceLastLifeUse = now - lastTime;

        int numberOfSecondsSinceLastLifeUse = Mathf.CeilToInt((float)timeSpanSinceLastLifeUse.TotalSeconds);
		
		if (clampAboveZero)
		{
        	numberOfSecondsSinceLastLifeUse = Mathf.Max(0, numberOfSecondsSinceLastLifeUse);
		}
		
        return numberOfSecondsSinceLastLifeUse;
    }

    /// <summary>
    /// Returns the number of lives gained and modifies the last time so that it doesn't count the same time more than once
    /// </summary>
    /// <param name="lastTime"></param>
    /// <returns></returns>
	private static int CalculateNumberOfLivesGainedUsingTime(DateTime lastTime)
	{
		DateTime now = DateTime.UtcNow;
		int numberOfSecondsSinceLastLifeUse = GetNumberOfSecondsSinceLastDate(now);
		
		// Example with a 30-minute interval: 4000 seconds elapsed give 4000 / 1800 = 2 lives with
		// 400 seconds left over. LastLifeUse is then set to now − 400 s, which keeps the partial
		// progress toward the next life. When no whole life is gained, the timestamp is left
		// unchanged.
		int numberOfLifeGained = numberOfSecondsSinceLastLifeUse / (NumberOfMinutesBetweenLifeGain * 60);
		int numberOfSecondsRemaining = numberOfSecondsSinceLastLifeUse % (NumberOfMinutesBetweenLifeGain * 60);
		
		if (numberOfLifeGained > 0)
		{
			TimeSpan timeLeftForNextLife = new TimeSpan(0, 0, numberOfSecondsRemaining);
			DateTime newLastTime = now - timeLeftForNextLife;
			UserSettingsSystem.CurrentSave.SetStoredValue(EEnvDict.E_PRODUCTION, "LastLifeUse", newLastTime.ToBinary());
		}
		
		return numberOfLifeGained;
	}
	
	private static void SetTimeNow()
	{
		UserSettingsSystem.CurrentSave.SetStoredValue(EEnvDict.E_PRODUCTION, "LastLifeUse", DateTime.UtcNow.ToBinary());
	}

	/// <summary>
	/// The life count is the owned count of the RefillOneLifeItem shop item. If the shop has no
	/// such item, reads give 0 and writes are dropped.
	/// </summary>
	private static int NumberOfRefillOneLifeItem
    {
        get 
        {
            GameItem refillOneLifeGameItem = Valbezo.Shop.Instance.GetGameItem("RefillOneLifeItem");
            if (refillOneLifeGameItem != null)
            {
                return refillOneLifeGameItem.OwnedCount;
            }
            else
            {
                return 0;
            }
        }
        set
        {
            GameItem refillOneLifeGameItem = Valbezo.Shop.Instance.GetGameItem("RefillOneLifeItem");
            if (refillOneLifeGameItem != null)
            {
                refillOneLifeGameItem.OwnedCount = value;
            }
        }
    }

    /// <summary>
    /// Falls back to now when no timestamp is stored, so elapsed-time calculations then yield about
    /// zero. The returned bool tells RefillLives to initialise.
    /// </summary>
    private static bool TryGetLastTime(out DateTime lastTime)
    {
        long lastLifeUseTime;
		if (!UserSettingsSystem.CurrentSave.GetStoredValue(EEnvDict.E_PRODUCTION, "LastLifeUse", out lastLifeUseTime))
		{
            ValbezoDebug.LogWarning("[HighLevelGameFlow] Could not parse the last life use time... First time?");
			lastTime = DateTime.UtcNow;
			return false;
		}
		else
		{
			lastTime = DateTime.FromBinary(lastLifeUseTime);
            return true;
		}
    }

	/// <summary>
	/// Lives are unlimited in any build not configured as freemium, or when the infinite-lives item
	/// is owned.
	/// </summary>
	private static bool HasInfiniteLives
	{
		get
		{
			GameItem InfiniteLivesItem = Valbezo.Shop.Instance.GetGameItem("InfiniteLivesItem");
			return !IsFreemium || (InfiniteLivesItem != null && InfiniteLivesItem.IsOwned);
		}
	}

	private static int MaxNumberOfLives
	{
		get
		{
            GameItem ImprovedNumberOfLivesItem = Valbezo.Shop.Instance.GetGameItem("ImprovedNumberOfLivesItem");
            return (ImprovedNumberOfLivesItem != null && ImprovedNumberOfLivesItem.IsOwned) ? 10 : 5;
        }
	}

    /// <summary>
    /// "NotAsked" marks the cache as unfilled. The build config is queried on the first read only,
    /// and a null answer is cached too. Only the exact value "freemium" counts.
    /// </summary>
    private static string _applicationType = "NotAsked";
    public static bool IsFreemium
    {
        get
        {
            if (_applicationType == "NotAsked")
            {
                _applicationType = PlatformBridge.Instance.GetBuildConfigVariable("valbezo.application.type");
            }

            return _applicationType != null && _applicationType.Equals("freemium");
        }
    }


	#endregion Unlocking Logic

	#region Tutorial

	/// <summary>
	/// All three tutorial parts must be stored as finished; a missing key counts as not finished.
	/// </summary>
	public static bool HasFinishedTutorial
	{
		get
		{
			return HasFinishedTutorialCrouch && HasFinishedTutorialJump && HasFinishedTutorialLeftAndRight;
		}
	}
	
	public static bool HasFinishedTutorialLeftAndRight
	{
		get
		{
			return GetTutoSettingsValue("hasFinishedTutoLeftAndRight");
		}
		set
		{
			SetTutoSettingsValue("hasFinishedTutoLeftAndRight", value);
		}
	}

	public static bool HasFinishedTutorialJump
	{
		get
		{
			return GetTutoSettingsValue("hasFinishedTutoJump");
		}
		set
		{
			SetTutoSettingsValue("hasFinishedTutoJump", value);
		}
	}

	public static bool HasFinishedTutorialCrouch
	{
		get
		{
			return GetTutoSettingsValue("hasFinishedTutoCrouch");
		}
		set
		{
			SetTutoSettingsValue("hasFinishedTutoCrouch", value);
		}
	}

	private static bool GetTutoSettingsValue(string tutoName)
    {
		bool tutoValue;

		if (!UserSettingsSystem.CurrentSave.GetStoredValue(EEnvDict.E_PRODUCTION, tutoName, out tutoValue))
		{
			return false;
		}
		
		return tutoValue;
	}

	/// <summary>
	/// Each set flushes the save immediately, unlike most other writes in this class.
	/// </summary>
	private static void SetTutoSettingsValue(string tutoName, bool value)
    {
		UserSettingsSystem.CurrentSave.SetStoredValue(EEnvDict.E_PRODUCTION, tutoName, value);
		UserSettingsSystem.Instance.Save();
	}

	#endregion Tutorial

	#region MonetizationManager

	/// <summary>
	/// Held in memory only; nothing in this class reads or persists it.
	/// </summary>
	public static bool WatchVideoHasBeenProposedToContinue { get; set; }

	#endregion MonetizationManager;

	#region BestScore
	
	/// <summary>
	/// Keys use a three-digit padded index, for example levelIndex 7 reads "level007BestScore",
	/// unlike the unpadded objective keys. The same string names the per-level leaderboard.
	/// </summary>
	public static int GetBestScore(int levelIndex)
	{
		int score;
		
		if (UserSettingsSystem.CurrentSave.GetStoredValue(EEnvDict.E_PRODUCTION, "level" + levelIndex.ToString("000") + "BestScore", out score))
		{
			return score;
		}
        else
        {
            return 0;
        }

	}

    private static BestScoreSubmitionState _currentBestScoreSubmitionState = BestScoreSubmitionState.Idle;
    public static BestScoreSubmitionState CurrentBestScoreSubmitionState { get { return _currentBestScoreSubmitionState; } }

	/// <summary>
	/// Stores and submits only a strictly higher score; a tie or a lower score leaves the save
	/// untouched. The gold-star achievement is re-checked on every call regardless.
	/// </summary>
	public static void SetBestScoreIfActuallyBetter(int levelIndex, int score)
	{
		int currentBestScore = GetBestScore(levelIndex);
		
		if (currentBestScore < score)
		{
            UserSettingsSystem.CurrentSave.SetStoredValue(EEnvDict.E_PRODUCTION, "level" + levelIndex.ToString("000") + "BestScore", score);

            UserGameCenter ugc = UserGameCenter.Instance;
            if (ugc != null && ugc.HasFeature(EUserGameCenterFeatures.LeaderboardsWriter))
            {
                // The state stays Submitting across both posts. BestScoreSubmitted chains the
                // total-score post, and only that post's callback resets the state to Idle.
                _currentBestScoreSubmitionState = BestScoreSubmitionState.Submitting;
                ugc.SubmitRanking("level" + levelIndex.ToString("000") + "BestScore", score, BestScoreSubmitted);
            }
		}
	    
        AchievementGetGoldStars();
	}

    /// <summary>
    /// Callback of the per-level post, whatever its result. It sums the stored best scores of level
    /// indexes 0 to 29, skipping levels with no stored score, and submits the sum as
    /// "totalBestScore". Example: stored scores of 1000 and 2500 give 3500.
    /// </summary>
    private static void BestScoreSubmitted(EUserGameCenterResult result)
    {
        int totalBestScore = 0;
        
        for (int levelIndex = 0; levelIndex < 30; ++levelIndex)
        {
            int score;
            
            if (UserSettingsSystem.CurrentSave.GetStoredValue(EEnvDict.E_PRODUCTION, "level" + levelIndex.ToString("000") + "BestScore", out score))
            {
                totalBestScore += score;
            }
        }

        UserGameCenter ugc = UserGameCenter.Instance;

        if (ugc != null && ugc.HasFeature(EUserGameCenterFeatures.LeaderboardsWriter))
        {
            _currentBestScoreSubmitionState = BestScoreSubmitionState.Submitting;
            ugc.SubmitRanking("totalBestScore", totalBestScore, delegate(EUserGameCenterResult result2) 
            {
                _currentBestScoreSubmitionState = BestScoreSubmitionState.Idle;
                // Raised whatever the result: leaderboards read during the submission wait for it.
                if (OnBestScoreSubmitted != null)
                {
                    OnBestScoreSubmitted();
                }
            });
        }
    }

	#endregion BestScore

    #region LifeInfo 

    /// <summary>
    /// Snapshot of the life state built by GetCurrentLivesInfo; numberOfSecondsBeforeNextLife is −1
    /// when lives are full or infinite.
    /// </summary>
    public struct LifeInfo
    {
        public bool infiniteNumberOfLives;
        
        public int numberOfLives;
        
        public int numberOfSecondsBeforeNextLife;
        
        public int maxNumberOfLives;

        public LifeInfo(int _numberOfLives, int _numberOfSecondsBeforeNextLife, int _maxNumberOfLives)
        {
            infiniteNumberOfLives = false;
            numberOfLives = _numberOfLives;
            numberOfSecondsBeforeNextLife = _numberOfSecondsBeforeNextLife;
            maxNumberOfLives = _maxNumberOfLives;
        }

        /// <summary>
        /// Infinite lives are marked by the flag plus int.MaxValue for both counts. The callers in
        /// this class check infiniteNumberOfLives rather than the numbers.
        /// </summary>
        public static HighLevelGameFlow.LifeInfo GetInfiniteLifeInfo()
        {
            HighLevelGameFlow.LifeInfo lifeInfo = new HighLevelGameFlow.LifeInfo(int.MaxValue, -1, int.MaxValue);
            lifeInfo.infiniteNumberOfLives = true;
            return lifeInfo;
        }

        /// <summary>
        /// Example: 3 of 5 lives with 1400 seconds left gives "3/5 next in 1400 seconds".
        /// </summary>
        public override string ToString()
        {
            return string.Empty + numberOfLives + "/" + maxNumberOfLives + " next in " + numberOfSecondsBeforeNextLife + " seconds";
        }
    }

    #endregion
}
