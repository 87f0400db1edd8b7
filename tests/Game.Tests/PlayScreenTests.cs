/*
 * Tests the level list and the lives rules by writing progress and lives straight into the save
 * and the shop. It then reads what HighLevelGameFlow computes and what the list shows.
 * OpenLevelList boots to the title and EnterLevelList runs the setup before clicking Play, so the
 * list is built from that state. ReopenLevelList goes back and in again, because the list is
 * refreshed only on entry. Dispose clears the stub billing flag that some tests set so their
 * purchases succeed.
 */
using System;
using System.Linq;
using StubsAndroid;
using UnityEngine;
using Valbezo;
using Xunit;

/// <summary>The level list (HUDPlayStage) entered from the title, its popups, and the lives of HighLevelGameFlow.</summary>
public class PlayScreenTests : MenuTest, IDisposable
{
	public void Dispose()
	{
		// With Paid false, the stub billing fails purchases, and the buy popup then shows the
		// canceled message.
		BillingGooglePlayPlugin.Paid = false;
	}

	#region Helpers
	static UserSettings Save { get { return UserSettingsSystem.CurrentSave; } }

	/// <summary>The title with the tutorial done and the setup run, then Play: the list, its transition done.</summary>
	static void OpenLevelList(Action setup = null)
	{
		BootToTitle();
		EnterLevelList(setup);
	}

	static void EnterLevelList(Action setup)
	{
		HighLevelGameFlow.HasFinishedTutorialLeftAndRight = true;
		HighLevelGameFlow.HasFinishedTutorialJump = true;
		HighLevelGameFlow.HasFinishedTutorialCrouch = true;
		if(setup != null)
			setup();
		// Play is given 30 frames to become clickable after the setup.
		Assert.True(RunUntil(() => Find("PlayButton").collider.enabled, 30));
		Click("PlayButton");
		Assert.True(RunUntil(() => GameScene.Play.StageIsActive && Find("PlayBackButton").collider.enabled, 60), "the level list never opened");
	}

	/// <summary>Back to the title and in again: the list is refreshed on each entry.</summary>
	static void ReopenLevelList()
	{
		Click("PlayBackButton");
		Assert.True(RunUntil(() => Find("PlayButton") != null, 60));
		EnterLevelList(null);
	}

	/// <summary>Runs of a level as the game ends them: pieces collected and the score.</summary>
	static void Played(int level, int pieces, int score)
	{
		// Each piece is one CollectObjective call, and four pieces complete a level.
		for(int i = 0; i < pieces; ++i)
			HighLevelGameFlow.CollectObjective(level);
		// Played(level, n, 0) adds pieces without giving a score worth a star.
		HighLevelGameFlow.SetBestScoreIfActuallyBetter(level, score);
	}

	static GameObject LevelButton(int level)
	{
		// Buttons are named with a three-digit level index, so level 1 is "LevelButton(Clone)001".
		// Find returns null when there is no button for that level.
		return Find("LevelButton(Clone)" + level.ToString("000"));
	}

	static bool Shown(int level, string part)
	{
		// GetComponentsInChildren without true skips inactive children, so only visible parts
		// count.
		return LevelButton(level).GetComponentsInChildren<Transform>().Any(t => t.name == part);
	}

	static string Text(string name)
	{
		return Find(name).GetComponent<UILabel>().text;
	}

	/// <summary>The lives count, the last life used minutes ago (as the save holds it).</summary>
	static void Lives(int count, double minutesAgo)
	{
		// The last life use is stored as UTC now minus the given minutes, in DateTime.ToBinary
		// form.
		Save.SetStoredValue(EEnvDict.E_PRODUCTION, "LastLifeUse", DateTime.UtcNow.AddMinutes(-minutesAgo).ToBinary());
		// The lives count is the owned count of RefillOneLifeItem.
		Shop.Instance.GetGameItem("RefillOneLifeItem").OwnedCount = count;
	}

	static double MinutesSinceLastLifeUse()
	{
		long stored;
		Assert.True(Save.GetStoredValue(EEnvDict.E_PRODUCTION, "LastLifeUse", out stored));
		return (DateTime.UtcNow - DateTime.FromBinary(stored)).TotalMinutes;
	}
	#endregion

	#region Jobs
	[Fact]
	public void ListShowsTheUnlockedLevelsWithStarsAndBestScoresAndFourPiecesUnlockTheNext()
	{
		OpenLevelList(() =>
		{
			// Level 0 gets four pieces and 1100 points, which earns gold and the fourth piece
			// (PuzzlePiece3). Level 1 gets two pieces and 800 points, which earns silver and
			// PuzzlePiece1, so level 2 stays hidden.
			Played(0, 4, 1100);
			Played(1, 2, 800);
		});

		Assert.Equal("1100", LevelButton(0).GetComponentsInChildren<UILabel>().First(l => l.name == "ScoreLabel").text);
		Assert.True(Shown(0, "GoldStar") && Shown(0, "PuzzlePiece3"));
		Assert.True(Shown(1, "SilverStar") && Shown(1, "PuzzlePiece1"));
		Assert.False(Shown(1, "GoldStar") || Shown(1, "PuzzlePiece2"));
		Assert.Null(LevelButton(2));
		Assert.Equal("1 / 2", Text("StarsCollectedLabel"));

		// Two more pieces bring level 1 to four, and after a reopen level 2 appears while level 3
		// does not.
		Played(1, 2, 0);
		ReopenLevelList();

		Assert.NotNull(LevelButton(2));
		Assert.Null(LevelButton(3));
	}

	[Fact]
	public void ChoosingALevelSpendsALifeAndStartsIt()
	{
		OpenLevelList(() => Played(0, 4, 500));
		// A first start gives 20 lives, and choosing a level leaves 19.
		Assert.Equal("20", Text("LifeCounterLabel"));

		Click("LevelButton(Clone)001");

		Assert.NotNull(ActiveStage("InGameStageDelayed"));
		Assert.Equal(1, GameScene.World.CurrentLevelIndex);
		Assert.True(RunUntil(() => GameScene.World.StageIsActive, 600), "the level never started");
		Assert.Equal(19, HighLevelGameFlow.GetCurrentLivesInfo().numberOfLives);
	}

	[Fact]
	public void WithNoLivesChoosingALevelOpensTheBuyPopup()
	{
		// With no lives, the level does not start, and the buy popup's failed purchase leaves the
		// lives at 0.
		OpenLevelList(() => Lives(0, 0));

		Click("LevelButton(Clone)000");

		Assert.IsType<BuyPopup>(NotificationsManager.CurrentPopup);
		Assert.Null(ActiveStage("InGameStageDelayed"));
		Assert.Equal(ValbezoLocManager.GetLocalisation("RefillLives_Title"), Text("BuyPopupTitleLabel"));
		Click("BuyPopupBuyButton");
		Frames(5);
		Assert.Equal(ValbezoLocManager.GetLocalisation("InApp_Error_Canceled"), Text("BuyPopupStatusLabel"));
		Assert.Equal(0, HighLevelGameFlow.GetCurrentLivesInfo().numberOfLives);
	}

	[Fact]
	public void LivesComeBackAsTimePasses()
	{
		// With 2 lives and the last used 75 minutes ago, two 30-minute periods have passed, giving
		// 4 lives. The 15 minutes left show as "15 : 00", which is 900 seconds.
		OpenLevelList(() => Lives(2, 75));
		Frames(2);

		Assert.Equal("4", Text("LifeCounterLabel"));
		string[] time = Text("NextLifeTimeLabel").Split(new[] { " : " }, StringSplitOptions.None);
		Assert.InRange(int.Parse(time[0]) * 60 + int.Parse(time[1]), 895, 900);
	}

	[Fact]
	public void EpisodeUnlocksByGoldStarsAndItsCongratulationShows()
	{
		OpenLevelList(() =>
		{
			// All six first levels have four pieces and the first three are gold. That unlocks
			// episode 2 at level 6 and shows its stars congratulation.
			for(int level = 0; level < 6; ++level)
				Played(level, 4, level < 3 ? 5000 : 0);
		});

		Assert.IsType<CongratulationsPopup>(NotificationsManager.CurrentPopup);
		Assert.True(Find("CongratulationsStars") != null && Find("CongratulationsFacebook") == null);
		Assert.Equal(ValbezoLocManager.GetLocalisation("Popup_EpisodeUnlocked_Stars_Desc").Replace("@EpisodeNumber@", "2"), Text("CongratulationsStarsLabel"));
		Assert.True(Shown(6, "LevelPlayButton") && !Shown(6, "StarsNeeded"));

		Click("CongratulationsPlayButton");

		Assert.NotNull(ActiveStage("InGameStageDelayed"));
		Assert.Equal(6, GameScene.World.CurrentLevelIndex);
	}

	[Fact]
	public void LockedEpisodeShowsWhatItNeedsAndItsPurchaseUnlocksIt()
	{
		// Stored as true, this flag keeps the rate prompt from opening, so the episode popup is
		// the current one.
		BillingGooglePlayPlugin.Paid = true;
		OpenLevelList(() =>
		{
			for(int level = 0; level < 6; ++level)
				Played(level, 4, level < 2 ? 5000 : 0);
			Save.SetStoredValue(EEnvDict.E_SCORE, "HasConfirmUnlockLevel4", true);
		});
		Assert.True(Shown(6, "StarsNeeded") && !Shown(6, "Stars"));
		// Only two of the needed three gold levels are done.
		Assert.Equal("2/3", LevelButton(6).GetComponentsInChildren<UILabel>().First(l => l.name == "StarsNeededLabel").text);

		Click("LevelButton(Clone)006");
		Assert.IsType<EpisodePopup>(NotificationsManager.CurrentPopup);
		Assert.Equal("2/3", Text("EpisodeStarsCount"));
		// The purchase succeeds because Paid is true. Closing the buy popup then leaves the in-app
		// congratulation.
		Click("EpisodePurchaseButton");
		Frames(5);
		Click("BuyPopupCloseButton");

		Assert.Equal(HighLevelGameFlow.ELevelUnlocked.E_UNLOCKED, HighLevelGameFlow.IsLevelUnlocked(6));
		Assert.IsType<CongratulationsPopup>(NotificationsManager.CurrentPopup);
		Assert.NotNull(Find("CongratulationsInApp"));
		Assert.True(Shown(6, "Stars"));
	}
	#endregion

	#region Rules
	/// <summary>
	/// For example, the row (6, 4, 2, 1) has two gold levels and one friend, which is short of both
	/// the three stars and the two friends, so the result is E_EPISODE_LOCKED. Three gold levels,
	/// two friends or the bought item unlock the level. Level 7 stays locked while its episode is
	/// locked.
	/// </summary>
	[Theory]
	[InlineData(0, 0, 0, 0, null, HighLevelGameFlow.ELevelUnlocked.E_UNLOCKED)]
	[InlineData(1, 3, 0, 0, null, HighLevelGameFlow.ELevelUnlocked.E_LOCKED)]
	[InlineData(1, 4, 0, 0, null, HighLevelGameFlow.ELevelUnlocked.E_UNLOCKED)]
	[InlineData(6, 4, 2, 1, null, HighLevelGameFlow.ELevelUnlocked.E_EPISODE_LOCKED)]
	[InlineData(6, 4, 3, 0, null, HighLevelGameFlow.ELevelUnlocked.E_UNLOCKED)]
	[InlineData(6, 4, 0, 2, null, HighLevelGameFlow.ELevelUnlocked.E_UNLOCKED)]
	[InlineData(6, 4, 0, 0, "UnlockEpisode2Item", HighLevelGameFlow.ELevelUnlocked.E_UNLOCKED)]
	[InlineData(7, 4, 2, 0, null, HighLevelGameFlow.ELevelUnlocked.E_LOCKED)]
	public void LevelNeedsFourPiecesOnThePreviousAndAnEpisodeStarsAFriendsHelpOrItsPurchase(int level, int piecesOnPrevious, int goldLevels, int friends, string bought, HighLevelGameFlow.ELevelUnlocked expected)
	{
		BootToTitle();
		for(int i = 0; i < level; ++i)
			Played(i, i == level - 1 ? piecesOnPrevious : 4, i < goldLevels ? 5000 : 0);
		for(int i = 0; i < friends; ++i)
			HighLevelGameFlow.AddFbAnswerForEpisode(HighLevelGameFlow.GetEpisodeIndex(level), "friend" + i);
		if(bought != null)
			Shop.Instance.GetGameItem(bought).Give(1);

		Assert.Equal(expected, HighLevelGameFlow.IsLevelUnlocked(level));
	}

	[Fact]
	public void AnUnlockedEpisodeStaysUnlockedAndIsAnnouncedOnce()
	{
		BootToTitle();
		for(int level = 0; level < 6; ++level)
			Played(level, 4, level < 3 ? 5000 : 0);
		Assert.Equal(HighLevelGameFlow.ELevelUnlocked.E_UNLOCKED, HighLevelGameFlow.IsLevelUnlocked(6));

		// Wiping level 0's best score removes a gold star, yet the episode stays unlocked.
		Save.SetStoredValue(EEnvDict.E_PRODUCTION, "level000BestScore", 0);

		Assert.Equal(HighLevelGameFlow.ELevelUnlocked.E_UNLOCKED, HighLevelGameFlow.IsLevelUnlocked(6));
		// The unlock is reported once: the first call returns true and the second returns false.
		Assert.True(HighLevelGameFlow.HasJustUnlockEpisode(6));
		Assert.False(HighLevelGameFlow.HasJustUnlockEpisode(6));
	}

	[Fact]
	public void PastTheEpisodeTableALevelStaysLockedAndTheListEndsBeforeIt()
	{
		GameScene.Build();
		// Before the boot, the level list is padded to 31 entries. At a count of 30, 30 % 30
		// copies Levels[0] as level 30.
		while(GameScene.World.Levels.Count < 31)
			GameScene.World.Levels.Add(GameScene.World.Levels[GameScene.World.Levels.Count % 30]);
		Assert.True(RunUntil(() => ActiveStage(GameScene.TitleStageName) != null, 3000));
		// If a popup shows within 5 frames, it is dismissed so Play can be reached.
		if(RunUntil(() => NotificationsManager.DisplayingPopup, 5))
			Click("GooglePopupNoButton");
		EnterLevelList(() =>
		{
			// All 30 levels have four pieces and episodes 1 to 4 are bought and confirmed. Level
			// 30 must still be locked, and the list must end at 29.
			for(int level = 0; level < 30; ++level)
				Save.SetStoredValue(EEnvDict.E_PRODUCTION, "level" + level + "NumberOfPiecesCollected", 4);
			for(int episode = 1; episode < 5; ++episode)
			{
				Save.SetStoredValue(EEnvDict.E_PRODUCTION, "episode" + episode + "UnlockedType", "InApp");
				Save.SetStoredValue(EEnvDict.E_PRODUCTION, "episode" + episode + "ConfirmedUnlocked", true);
			}
		});

		Assert.Equal(HighLevelGameFlow.ELevelUnlocked.E_LOCKED, HighLevelGameFlow.IsLevelUnlocked(30));
		Assert.NotNull(LevelButton(29));
		Assert.Null(LevelButton(30));
	}

	[Fact]
	public void RatePromptComesAtEachNewMilestoneUntilThePlayerSaysYes()
	{
		OpenLevelList(() =>
		{
			// Three completed levels reach the first milestone, and the rate prompt opens when the
			// list is entered.
			for(int level = 0; level < 3; ++level)
				Played(level, 4, 0);
		});
		Assert.IsType<YesNoPopup>(NotificationsManager.CurrentPopup);
		Assert.Equal(ValbezoLocManager.GetLocalisation("RateThisAppPopup_Title"), Text("RateThisAppPopupTitleLabel"));
		Click("RateThisAppPopupNoButton");
		bool confirmed;
		// Answering No stores the milestone as confirmed, so the prompt does not come back for it.
		Assert.True(Save.GetStoredValue(EEnvDict.E_SCORE, "HasConfirmUnlockLevel4", out confirmed) && confirmed);

		ReopenLevelList();
		Assert.False(NotificationsManager.DisplayingPopup);

		for(int level = 3; level < 7; ++level)
			Played(level, 4, 5000);
		// Episode 1 is stored as confirmed unlocked, and the popup shown on the reopen is the rate
		// prompt.
		Save.SetStoredValue(EEnvDict.E_PRODUCTION, "episode1ConfirmedUnlocked", true);
		ReopenLevelList();
		Assert.IsType<YesNoPopup>(NotificationsManager.CurrentPopup);
		// Yes opens the store page through OpenURL and records the answer.
		Assert.Contains("[Application] OpenURL market://details?id=com.studio.example.game", Logged(() => Click("RateThisAppPopupYesButton")));
		bool yes;
		Assert.True(Save.GetStoredValue(EEnvDict.E_SCORE, "HasClickedYesInRateThisAppPopup", out yes) && yes);

		// After a Yes, no prompt comes back even when a milestone flag is set to false.
		Save.SetStoredValue(EEnvDict.E_SCORE, "HasConfirmUnlockLevel8", false);
		ReopenLevelList();
		Assert.False(NotificationsManager.DisplayingPopup);
	}

	/// <summary>
	/// One life comes back per 30 minutes, up to a maximum of 5. For example, 29 minutes gives no
	/// life and 60 seconds to the next. 30 minutes from 0 lives gives 1 life, with a full 1800
	/// seconds to the next. At the maximum the seconds read -1. The range allows 3 seconds of
	/// elapsed test time.
	/// </summary>
	[Theory]
	[InlineData(2, 75, 4, 900)]
	[InlineData(2, 29, 2, 60)]
	[InlineData(0, 30, 1, 1800)]
	[InlineData(4, 95, 5, -1)]
	[InlineData(5, 300, 5, -1)]
	public void LivesComeBackOnePerPeriodUpToTheMaximumKeepingTheRemainder(int lives, double minutesAgo, int expectedLives, int expectedSecondsToNext)
	{
		BootToTitle();
		Lives(lives, minutesAgo);

		HighLevelGameFlow.LifeInfo info = HighLevelGameFlow.GetCurrentLivesInfo();

		Assert.Equal(expectedLives, info.numberOfLives);
		Assert.Equal(5, info.maxNumberOfLives);
		if(expectedSecondsToNext < 0)
			Assert.Equal(-1, info.numberOfSecondsBeforeNextLife);
		else
			Assert.InRange(info.numberOfSecondsBeforeNextLife, expectedSecondsToNext - 3, expectedSecondsToNext);
		// The periods counted are not counted again.
		Assert.Equal(expectedLives, HighLevelGameFlow.GetCurrentLivesInfo().numberOfLives);
	}

	[Fact]
	public void FirstStartGivesTheStartLivesAndOnlyALifeUsedFromAFullStockRestartsTheClock()
	{
		BootToTitle();
		HighLevelGameFlow.LifeInfo first = HighLevelGameFlow.GetCurrentLivesInfo();
		// The 20 start lives are above the maximum of 5, so no life is pending.
		Assert.Equal(20, first.numberOfLives);
		Assert.Equal(-1, first.numberOfSecondsBeforeNextLife);

		// Using a life from a full stock restarts the clock at now.
		Lives(5, 100);
		Assert.True(HighLevelGameFlow.UseLife());
		Assert.InRange(MinutesSinceLastLifeUse(), 0, 0.1);

		// Using a life below the maximum keeps the stored time, which stays 10 minutes old.
		Lives(3, 10);
		Assert.True(HighLevelGameFlow.UseLife());
		Assert.Equal(2, HighLevelGameFlow.GetCurrentLivesInfo().numberOfLives);
		Assert.InRange(MinutesSinceLastLifeUse(), 9.9, 10.1);

		Lives(0, 0);
		Assert.False(HighLevelGameFlow.UseLife());
	}

	/// <summary>
	/// Refill sets lives to 5. The improved item raises both the lives and the maximum to 10.
	/// Infinite lives sit at int.MaxValue, and using one does not lower it.
	/// </summary>
	[Theory]
	[InlineData("RefillLivesItem", 5, 5, 4)]
	[InlineData("ImprovedNumberOfLivesItem", 10, 10, 9)]
	[InlineData("InfiniteLivesItem", int.MaxValue, int.MaxValue, int.MaxValue)]
	public void LivesItemsRefillRaiseTheMaximumOnceOrMakeLivesInfinite(string item, int lives, int max, int livesAfterUse)
	{
		BootToTitle();
		Lives(1, 0);
		Shop.Instance.GetGameItem(item).Give(1);

		HighLevelGameFlow.LifeInfo info = HighLevelGameFlow.GetCurrentLivesInfo();
		Assert.Equal(lives, info.numberOfLives);
		Assert.Equal(max, info.maxNumberOfLives);

		Assert.True(HighLevelGameFlow.UseLife());
		Assert.Equal(livesAfterUse, HighLevelGameFlow.GetCurrentLivesInfo().numberOfLives);
	}

	[Fact]
	public void RefillBoughtInTheBuyPopupFillsTheLivesAndInfiniteLivesHideTheCounter()
	{
		// With Paid true, the refill bought from the buy popup succeeds, and the counter shows 5
		// once the popup is closed.
		BillingGooglePlayPlugin.Paid = true;
		OpenLevelList(() => Lives(0, 0));
		Click("LevelButton(Clone)000");

		Click("BuyPopupBuyButton");
		Frames(5);
		Click("BuyPopupCloseButton");

		Assert.False(NotificationsManager.DisplayingPopup);
		Frames(2);
		Assert.Equal("5", Text("LifeCounterLabel"));

		Shop.Instance.GetGameItem("InfiniteLivesItem").Give(1);
		Frames(2);
		// With infinite lives, the Lives object is gone and Find returns null.
		Assert.Null(Find("Lives"));
	}
	#endregion
}
