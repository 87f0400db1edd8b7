/*
 * Checks the game center on two back ends chosen by GAME_PLUGINS at boot. It covers sign-in from
 * the title, best scores submitted to a per-level board and a total board, leaderboard pages
 * around the player, achievements and the play-days streak. Helpers read scores back with
 * ReadRankingPage and store play days as the game does, and Logged captures the log so submissions
 * and unlocks can be counted. Some tests hold the plug-in's reply receiver so that submission and
 * read replies arrive by hand, in a chosen order. Dispose clears GAME_PLUGINS and
 * GAME_LEADERBOARD_PLAYERS.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Valbezo;
using Xunit;

/// <summary>
/// The game center from the title and the run, on each back end: the Google Play Games plug-in
/// stand-in (google = true) or the debug back end (its plug-in turned off by GAME_PLUGINS). The
/// title's game-center buttons take both back ends; on the debug back end the tests call the
/// title's handlers by name, as its buttons do.
/// </summary>
public class GameCenterTests : MenuTest, IDisposable
{
	/// <summary>
	/// Name of the GameObject that receives the plug-in's replies; HoldReplies finds it by this
	/// name.
	/// </summary>
	const string Manager = "ValbezoGooglePlayServiceAndroidManager";
	/// <summary>
	/// Prefix of the two stored keys, LastDay and NumberOfDays, and also the name of the flow
	/// method that updates them.
	/// </summary>
	const string PlayDays = "AchievementPlayTheGameSeveralDaysInARow";
	const string PlayDaysAchievement = "Achievement_06_PlayTheGameSeveralDaysInARow";

	public void Dispose()
	{
		Environment.SetEnvironmentVariable("GAME_PLUGINS", null);
		Environment.SetEnvironmentVariable("GAME_LEADERBOARD_PLAYERS", null);
	}

	#region Helpers
	static UserGameCenter Center { get { return UserGameCenter.Instance; } }

	static void Boot(bool google)
	{
		// null keeps the Google plug-in on. The off setting leaves the debug back end, which the
		// next assertion checks.
		Environment.SetEnvironmentVariable("GAME_PLUGINS", google ? null : "com.valbezo.googleplaygameservice=off");
		BootToTitle();
		Assert.Equal(google ? EGameCenter.GoogleGameServices : EGameCenter.DebugGameCenter, Center.Current);
	}

	static void SignIn()
	{
		// No frames run, so sign-in must complete within the click.
		Click("SignInButton");
		Assert.True(Center.IsSignedIn());
	}

	static int Count(string log, string text)
	{
		// Regex.Escape makes the text match literally; occurrences are counted without overlap.
		return Regex.Matches(log, Regex.Escape(text)).Count;
	}

	/// <summary>Enters a run of the level as the level list does.</summary>
	static void StartRun(int level)
	{
		// Tutorials are marked done before entering. The run counts as started once the world
		// stage is active and not paused, within 2000 frames.
		HighLevelGameFlow.HasFinishedTutorialLeftAndRight = true;
		HighLevelGameFlow.HasFinishedTutorialJump = true;
		HighLevelGameFlow.HasFinishedTutorialCrouch = true;
		GameScene.World.SetLevelIndex(level);
		GameScene.Menus.GoToStage("InGameStageDelayed");
		Assert.True(RunUntil(() => GameScene.World.StageIsActive && !GameScene.World.Paused, 2000), "the run never started");
	}

	static RankingReaderFilter Filter(ERankingReaderPopulationFilter population, ERankingReaderSpanFilter span = ERankingReaderSpanFilter.All)
	{
		return new RankingReaderFilter(population, span);
	}

	static List<RankingRow> Rows(RankingReaderPage page)
	{
		List<RankingRow> rows = new List<RankingRow>();
		RankingRow row;
		// GetRow answers false past the last row, which ends the loop.
		for(int i = 0; page.GetRow(i, out row); ++i)
			rows.Add(row);
		return rows;
	}

	/// <summary>The player's score on the board, read from the page around the player; -1 without one.</summary>
	static long MyScore(string board)
	{
		long score = -1;
		// The score is returned right after the call, so this relies on the reader answering
		// during it; a later answer would leave -1.
		Center.ReadRankingPage(board, Filter(ERankingReaderPopulationFilter.WorldAroundMe), 20, (result, page) =>
		{
			RankingRow me = Rows(page).FirstOrDefault(r => r.userLinkType == EUserLinkType.Me);
			// rating is text, so "500" parses to 500.
			score = me == null ? -1 : long.Parse(me.rating);
		});
		return score;
	}

	/// <summary>Play days saved as the game writes them: the last one daysAgo days ago, and the streak.</summary>
	static void SetPlayDays(int daysAgo, int streak)
	{
		// Uses local time, stored with DateTime.ToBinary; a negative daysAgo puts the last day in
		// the future.
		UserSettingsSystem.CurrentSave.SetStoredValue(EEnvDict.E_PRODUCTION, PlayDays + "LastDay", DateTime.Now.AddDays(-daysAgo).ToBinary());
		UserSettingsSystem.CurrentSave.SetStoredValue(EEnvDict.E_PRODUCTION, PlayDays + "NumberOfDays", streak);
	}

	static int PlayDaysStreak()
	{
		int days;
		Assert.True(UserSettingsSystem.CurrentSave.GetStoredValue(EEnvDict.E_PRODUCTION, PlayDays + "NumberOfDays", out days));
		return days;
	}

	/// <summary>The plug-in's reply receiver, taken off so that the plug-in's replies wait for the test.</summary>
	static ValbezoGooglePlayServiceAndroidManager HoldReplies()
	{
		GameObject manager = GameObject.Find(Manager);
		// Deactivated so that replies wait. The test then calls the handlers directly and turns
		// the receiver back on when replies should flow again.
		manager.SetActive(false);
		return manager.GetComponent<ValbezoGooglePlayServiceAndroidManager>();
	}
	#endregion

	#region Jobs
	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void SignInFromTheTitle(bool google)
	{
		Boot(google);
		Assert.False(Center.IsSignedIn());

		SignIn();

		Assert.NotNull(Find("LeaderboardButton"));
		// Once signed in, the title drops SignInButton and shows LeaderboardButton.
		Assert.Null(Find("SignInButton"));
	}

	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void ANewBestScoreAtTheEndOfARunGoesToItsLevelsBoardAndToTheTotal(bool google)
	{
		Boot(google);
		SignIn();
		StartRun(2);
		LeaderboardModelController model = GameScene.Compound.LeaderboardModel;
		// What the game-over screen offers on each change: the filter switch, once the page is ready.
		List<bool> switchable = new List<bool>();
		// At each change that leaves the model READY, records whether the next filter differs from
		// the current one.
		model.modelHasChangedEvent += () => { if(model.Status == LeaderboardModelController.EStatus.READY) switchable.Add(model.CurrentFilter != model.NextFilter); };
		// Sixty frames of play, so the run has a best score above zero.
		Frames(60);

		// Ends the run; the best score then appears on both boards.
		GameScene.Compound.ReallyGameOver();

		int best = HighLevelGameFlow.GetBestScore(2);
		Assert.True(best > 0);
		// Board names carry the level index on three digits, so level 2 gives level002BestScore.
		Assert.Equal(best, MyScore("level002BestScore"));
		Assert.Equal(best, MyScore("totalBestScore"));
		// With both submissions done, the flow is back to Idle.
		Assert.Equal(HighLevelGameFlow.BestScoreSubmitionState.Idle, HighLevelGameFlow.CurrentBestScoreSubmitionState);
		Assert.NotEmpty(switchable);
		Assert.All(switchable, Assert.True);
		Assert.Contains(Rows(model.CurrentFilterRankingPage), r => r.userLinkType == EUserLinkType.Me && r.rating == best.ToString());
	}

	[Theory]
	[InlineData(true, 2, 1)]
	[InlineData(false, 10, 18)]
	public void TheRunsLeaderboardShowsFriendsThenTheCountryOnSwitch(bool google, int friends, int others)
	{
		// The plug-in's other players, one of them on another board only; the debug back end has its own.
		string players = Path.Combine(DataDir, "players.json");
		// Alice and Bruno are friends on level000, Chloe is a friend on level001 only, and Damien
		// is not a friend. On Google this gives the level 0 friends page 2 friends and the world
		// page 1 other, while the debug back end uses its own 10 and 18.
		File.WriteAllText(players, "[{\"name\": \"Alice\", \"friend\": true, \"scores\": {\"level000BestScore\": 3000}}, {\"name\": \"Bruno\", \"friend\": true, \"scores\": {\"level000BestScore\": 100}},"
			+ " {\"name\": \"Chloe\", \"friend\": true, \"scores\": {\"level001BestScore\": 900}}, {\"name\": \"Damien\", \"friend\": false, \"scores\": {\"level000BestScore\": 2000}}]");
		Environment.SetEnvironmentVariable("GAME_LEADERBOARD_PLAYERS", players);
		Boot(google);
		SignIn();
		// The player's own 2500 is set before the run, which is why the Me row reads it.
		HighLevelGameFlow.SetBestScoreIfActuallyBetter(0, 2500);
		StartRun(0);
		LeaderboardModelController model = GameScene.Compound.LeaderboardModel;
		int changes = 0;
		model.modelHasChangedEvent += () => ++changes;

		// The page is ready as soon as the run has started, with no further frames.
		Assert.Equal(LeaderboardModelController.EStatus.READY, model.Status);
		Assert.Equal(ERankingReaderPopulationFilter.FriendsAroundMe, model.CurrentFilter.Population);
		List<RankingRow> rows = Rows(model.CurrentFilterRankingPage);
		Assert.Equal(friends, rows.Count(r => r.userLinkType == EUserLinkType.Friend));
		Assert.Equal("2500", Assert.Single(rows, r => r.userLinkType == EUserLinkType.Me).rating);
		Assert.DoesNotContain(rows, r => r.userLinkType == EUserLinkType.Other);

		model.SwitchRankingFilter();

		// The switch raises exactly one change. A second switch goes back to friends, so the
		// filter toggles between the two populations.
		Assert.Equal(1, changes);
		Assert.Equal(ERankingReaderPopulationFilter.WorldAroundMe, model.CurrentFilter.Population);
		rows = Rows(model.CurrentFilterRankingPage);
		Assert.Equal(others, rows.Count(r => r.userLinkType == EUserLinkType.Other));
		Assert.Single(rows, r => r.userLinkType == EUserLinkType.Me);
		model.SwitchRankingFilter();
		Assert.Equal(ERankingReaderPopulationFilter.FriendsAroundMe, model.CurrentFilter.Population);
	}

	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void ThePlayDaysAchievementUnlocksOnTheFifthDayInARowOnce(bool google)
	{
		Boot(google);
		SignIn();
		// Last play was yesterday with 4 days, so the run's start makes today the fifth.
		SetPlayDays(1, 4);

		string log = Logged(() => StartRun(0));

		Assert.True(Center.IsAchievementUnlocked(PlayDaysAchievement));
		Assert.Equal(5, PlayDaysStreak());
		// Sent once; on Google the plug-in also logs the unlock.
		Assert.Equal(1, Count(log, "social_get_achievement_" + PlayDaysAchievement));
		if(google)
			Assert.Contains("achievement unlocked: " + PlayDaysAchievement, log);

		// A sixth day raises the streak but sends nothing, since the achievement is already
		// unlocked.
		SetPlayDays(1, 5);
		log = Logged(HighLevelGameFlow.AchievementPlayTheGameSeveralDaysInARow);
		Assert.Equal(6, PlayDaysStreak());
		Assert.DoesNotContain(PlayDaysAchievement, log);
	}

	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void TheTitlesLeaderboardsAndAchievementsButtonsOpenThePlatformsScreens(bool google)
	{
		Boot(google);
		SignIn();
		string log;
		if(google)
		{
			// The buttons shown by the sign-in keep the colliders the title turned off on entering:
			// they take clicks from the title's next entry.
			Click("OptionsButton");
			// Options and then Escape re-enter the title, after which the buttons' colliders take
			// clicks.
			Frames(30);
			Key(KeyCode.Escape);
			Assert.True(RunUntil(() => Find("LeaderboardButton").collider.enabled, 60));
			log = Logged(() => { Click("LeaderboardButton"); Click("AchievementButton"); });
			Assert.Contains("[Plugin GooglePlayGameService] showAllLeaderboardsUI", log);
			Assert.Contains("[Plugin GooglePlayGameService] showAchievementsUI", log);
		}
		else
		{
			// SendMessage calls the title's handlers by name, as its buttons would.
			log = Logged(() => { GameScene.Title.SendMessage("OnLeaderboardClick"); GameScene.Title.SendMessage("OnAchievementClick"); });
			Assert.Contains("[UserGameCenter] ShowAllLeaderboardsUI", log);
			Assert.Contains("[UserGameCenter] ShowAchievementsUI", log);
		}
		// Both back ends log these social events.
		Assert.Contains("social_display_leaderboards", log);
		Assert.Contains("social_display_achievements", log);
	}
	#endregion

	#region Rules
	/// <summary>
	/// Google reads leaderboards but neither achievements nor more rows. The debug back end reads
	/// achievements and has a system leaderboard UI.
	/// </summary>
	[Theory]
	[InlineData(true, EUserGameCenterFeatures.LeaderboardsReader, true)]
	[InlineData(true, EUserGameCenterFeatures.AchievementsReader, false)]
	[InlineData(false, EUserGameCenterFeatures.AchievementsReader, true)]
	[InlineData(false, EUserGameCenterFeatures.LeaderboardsSystemUI, true)]
	[InlineData(true, EUserGameCenterFeatures.LeaderboardsReaderGetMore, false)]
	public void FeaturesAreThoseOfTheBackEnd(bool google, EUserGameCenterFeatures feature, bool expected)
	{
		Boot(google);

		Assert.Equal(expected, Center.HasFeature(feature));
	}

	/// <summary>
	/// Google keeps WorldTop over all time but drops FriendsAroundMe by week; the debug back end
	/// drops both WorldTop and FriendsAroundMe by day. A dropped filter shows ERROR_NO_GAME_CENTER
	/// even when signed in.
	/// </summary>
	[Theory]
	[InlineData(true, ERankingReaderPopulationFilter.WorldTop, ERankingReaderSpanFilter.All, LeaderboardModelController.EStatus.READY)]
	[InlineData(false, ERankingReaderPopulationFilter.WorldTop, ERankingReaderSpanFilter.All, LeaderboardModelController.EStatus.ERROR_NO_GAME_CENTER)]
	[InlineData(true, ERankingReaderPopulationFilter.FriendsAroundMe, ERankingReaderSpanFilter.Week, LeaderboardModelController.EStatus.ERROR_NO_GAME_CENTER)]
	[InlineData(false, ERankingReaderPopulationFilter.FriendsAroundMe, ERankingReaderSpanFilter.Day, LeaderboardModelController.EStatus.ERROR_NO_GAME_CENTER)]
	public void AFilterTheBackEndLacksIsDropped(bool google, ERankingReaderPopulationFilter population, ERankingReaderSpanFilter span, LeaderboardModelController.EStatus expected)
	{
		Boot(google);
		SignIn();
		RankingReaderFilter filter = Filter(population, span);

		LeaderboardModelController model = new LeaderboardModelController("level000BestScore", 20, filter);

		Assert.Equal(expected, model.Status);
		// The model is READY exactly when the back end lists the filter.
		Assert.Equal(expected == LeaderboardModelController.EStatus.READY, Center.HasRankingReaderFilter(filter));
		// A model built by the test is disposed by the test itself.
		model.Dispose();
	}

	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void TheTotalIsTheSumOfTheLevelsBestScoresAndALowerScoreSubmitsNothing(bool google)
	{
		Boot(google);
		SignIn();

		HighLevelGameFlow.SetBestScoreIfActuallyBetter(0, 300);
		HighLevelGameFlow.SetBestScoreIfActuallyBetter(1, 200);
		// 300 + 200.
		Assert.Equal(500, MyScore("totalBestScore"));

		// A lower score logs no SubmitRanking and keeps 200.
		string log = Logged(() => HighLevelGameFlow.SetBestScoreIfActuallyBetter(1, 100));
		Assert.DoesNotContain("SubmitRanking", log);
		Assert.Equal(200, HighLevelGameFlow.GetBestScore(1));

		HighLevelGameFlow.SetBestScoreIfActuallyBetter(1, 400);
		Assert.Equal(400, MyScore("level001BestScore"));
		// 300 + 400, once level 1's best becomes 400.
		Assert.Equal(700, MyScore("totalBestScore"));
	}

	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void AnAchievementIsSentOnceOnlyOnceSignedInAndOnlyIfConfigured(bool google)
	{
		Boot(google);
		// Called before sign-in, it unlocks nothing.
		HighLevelGameFlow.AchievementLastingShield(50f);
		Assert.False(Center.IsAchievementUnlocked("Achievement_09_LastingShield"));
		SignIn();

		string log = Logged(() =>
		{
			HighLevelGameFlow.AchievementLastingShield(50f);
			// Two qualifying calls, but only one unlock is logged.
			HighLevelGameFlow.AchievementLastingShield(60f);
			// An id missing from the configuration is only logged, not unlocked.
			Center.UnlockAchievements("achievement_kill_100_stuff");
		});

		Assert.True(Center.IsAchievementUnlocked("Achievement_09_LastingShield"));
		Assert.Equal(1, Count(log, "UnlockAchievement Achievement_09_LastingShield"));
		Assert.Equal(1, Count(log, "social_get_achievement_Achievement_09_LastingShield"));
		Assert.False(Center.IsAchievementUnlocked("achievement_kill_100_stuff"));
		Assert.Contains("\"achievement_kill_100_stuff\" is not in the game center configuration", log);
	}

	/// <summary>
	/// Last play today keeps 3, yesterday raises 3 to 4, two days ago restarts at 1, and a future
	/// date also restarts at 1. None of these counts reaches the unlock, as checked below.
	/// </summary>
	[Theory]
	[InlineData(0, 3, 3)]
	[InlineData(1, 3, 4)]
	[InlineData(2, 4, 1)]
	[InlineData(-1, 4, 1)]
	public void PlayDaysCountOncePerDayAndRestartAfterAGap(int daysAgo, int streak, int expected)
	{
		Boot(true);
		SignIn();
		SetPlayDays(daysAgo, streak);

		HighLevelGameFlow.AchievementPlayTheGameSeveralDaysInARow();

		Assert.Equal(expected, PlayDaysStreak());
		Assert.False(Center.IsAchievementUnlocked(PlayDaysAchievement));
	}

	/// <summary>The level's board answers at once; the total's answer is the one given.</summary>
	[Theory]
	[InlineData("success")]
	[InlineData("errorNoNetworkConnection")]
	public void AReadDuringASubmissionWaitsForItsEndWhateverItsResult(string totalReply)
	{
		Boot(true);
		SignIn();
		// Held before the score is set, so both submissions, level and total, wait for the calls
		// below.
		ValbezoGooglePlayServiceAndroidManager manager = HoldReplies();
		HighLevelGameFlow.SetBestScoreIfActuallyBetter(0, 900);
		LeaderboardModelController model = new LeaderboardModelController("level000BestScore", 20, Filter(ERankingReaderPopulationFilter.FriendsAroundMe));
		int changes = 0;
		model.modelHasChangedEvent += () => ++changes;
		// A model made during a submission waits in SUBMITING_HIGH_SCORE instead of reading.
		Assert.Equal(LeaderboardModelController.EStatus.SUBMITING_HIGH_SCORE, model.Status);

		// The level board's answer alone does not end the wait.
		manager.OnSubmitRanking("success");
		Assert.Equal(LeaderboardModelController.EStatus.SUBMITING_HIGH_SCORE, model.Status);
		manager.gameObject.SetActive(true);
		// The total's answer, whether success or a network error, ends the submission. The model
		// then reads and is READY, with the player's 900 on the level board.
		manager.OnSubmitRanking(totalReply);

		Assert.Equal(HighLevelGameFlow.BestScoreSubmitionState.Idle, HighLevelGameFlow.CurrentBestScoreSubmitionState);
		Assert.Equal(LeaderboardModelController.EStatus.READY, model.Status);
		Assert.True(changes > 0);
		Assert.Equal("900", Rows(model.CurrentFilterRankingPage).Single(r => r.userLinkType == EUserLinkType.Me).rating);
		model.Dispose();
	}

	[Theory]
	[InlineData("errorNoNetworkConnection/0", LeaderboardModelController.EStatus.ERROR_NO_CONNECTION)]
	[InlineData("errorInternalError/0", LeaderboardModelController.EStatus.ERROR_UNKNOWN)]
	public void AFailedReadTellsTheScreen(string reply, LeaderboardModelController.EStatus expected)
	{
		Boot(true);
		SignIn();
		// Replies are held, so the model stays in RETRIEVING_DATA until the reply below.
		ValbezoGooglePlayServiceAndroidManager manager = HoldReplies();
		LeaderboardModelController model = new LeaderboardModelController("level000BestScore", 20, Filter(ERankingReaderPopulationFilter.FriendsAroundMe));
		int changes = 0;
		model.modelHasChangedEvent += () => ++changes;
		Assert.Equal(LeaderboardModelController.EStatus.RETRIEVING_DATA, model.Status);

		// A network error gives ERROR_NO_CONNECTION and an internal error gives ERROR_UNKNOWN,
		// each with one change event.
		manager.OnReadRanking(reply);

		Assert.Equal(expected, model.Status);
		Assert.Equal(1, changes);
		model.Dispose();
	}
	#endregion
}
