/*
 * Runs level 1 end to end through the real scene, mostly by clicking buttons and advancing frames
 * rather than calling stage methods. StartRun boots to the title with a fixed random seed, marks
 * the three tutorials done and enters the delayed in-game stage. Die and DieAndLetTheOfferRunOut
 * then place a stone block in front of the runner to reach the continue offer and the game over.
 * Waits go through RunUntil with a frame limit, so a stuck flow fails with a message instead of
 * hanging. Tests that change process-wide state, such as an environment variable or the sound
 * volume, restore it in a finally block.
 */
using System;
using System.Linq;
using UnityEngine;
using Valbezo;
using Xunit;

/// <summary>
/// The in-game flow around a run: the HUD, pause and its countdown, quitting, the continue offer,
/// game over with retry and shop, the music and the sounds, driven through the compound's menus.
/// </summary>
public class InGameFlowTests : EngineTest
{
	/// <summary>
	/// These properties are read again on every access, so after a retry or a new run they return
	/// the current world's objects, not ones captured earlier.
	/// </summary>
	static InGameStageOceanRun Stage { get { return GameScene.World; } }
	static MainCharacterOceanRun Runner { get { return Stage.MainCharacter; } }
	static GameItem ContinueItem { get { return Shop.Instance.GetGameItem("ContinueItem"); } }

	#region Helpers
	/// <summary>Boots to the title, runs the setup, then enters level 1 as a level button does, the tutorial done.</summary>
	static void StartRun(Action setup = null)
	{
		// A fixed seed makes the random draws repeat from one test run to the next.
		UnityEngine.Random.seed = 12345;
		BootUntil(GameScene.TitleStageName);
		if(setup != null)
			setup();
		// The tutorial flags are set after the setup, so they end up true whatever the setup did
		// to them.
		HighLevelGameFlow.HasFinishedTutorialLeftAndRight = true;
		HighLevelGameFlow.HasFinishedTutorialJump = true;
		HighLevelGameFlow.HasFinishedTutorialCrouch = true;
		Stage.SetLevelIndex(0);
		((SubStageInterface)GameScene.Menus).GoToStage("InGameStageDelayed");
		// Up to 2000 frames are allowed for the delayed stage to load and the HUD to appear
		// unpaused.
		Assert.True(RunUntil(() => GameScene.InGameHud.StageIsActive && !Stage.Paused, 2000), "the run never started");
	}

	/// <summary>Clicks the active object of that name once its menu's transition has turned it on.</summary>
	static void Click(string name)
	{
		GameObject button = null;
		// The lambda reassigns button on every poll. The wait therefore finds the object and also
		// waits for its collider, and it skips inactive objects of the same name.
		Assert.True(RunUntil(() => (button = EngineHost.AllObjects.FirstOrDefault(go => go.name == name && go.activeInHierarchy)) != null
			&& button.collider.enabled, 120), name + " never clickable");
		UICamera.SimulateClick(button);
		// Two frames give the click's handlers time to run before the caller checks their effect.
		Frames(2);
	}

	/// <summary>A stone block 10 ahead of the runner, as a pattern places it.</summary>
	static void PlaceBlock()
	{
		GameObject holder = Scene.Object("TestPlaceholder");
		// The block is placed at ground height, 10 units ahead of the runner along z, on the
		// runner's lane.
		holder.transform.position = new Vector3(Runner.transform.position.x, 0f, Runner.transform.position.z + 10f);
		SimpleItemPlaceholder placeholder = holder.AddComponent<SimpleItemPlaceholder>();
		// The private _prefab field is set to the inactive root StoneBlock object, not to any
		// placed copy.
		Scene.Set(placeholder, "_prefab", EngineHost.AllObjects.First(go => go.name == "StoneBlock" && go.transform.parent == null && !go.activeSelf));
		holder.SetActive(true);
		placeholder.Populate(1f, 15f, "TestPattern");
	}

	/// <summary>The runner meets a block; its death opens the continue offer.</summary>
	static void Die()
	{
		PlaceBlock();
		// The runner must reach the block and die within 200 frames.
		Assert.True(RunUntil(() => GameScene.ContinueMenu.StageIsActive, 200), "no continue offer");
	}

	static void DieAndLetTheOfferRunOut()
	{
		Die();
		// No button is clicked, so the offer times out on its own and must hand over to the game
		// over within 300 frames.
		Assert.True(RunUntil(() => GameScene.GameOverMenu.StageIsActive, 300), "no game over");
	}

	static AudioSource Music(string field)
	{
		// Reads one of MusicManager's private AudioSource fields by its name.
		return (AudioSource)Scene.Get(MusicManager.Instance, field);
	}

	static GameObject Named(string name)
	{
		// Unlike Click, this also returns inactive objects, and First throws when no object has
		// that name.
		return EngineHost.AllObjects.First(go => go.name == name);
	}
	#endregion

	#region Jobs
	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void PauseShowsThePauseMenuAndResumeCountsDownBeforeTheRunGoesOn(bool applicationPause)
	{
		StartRun();
		// Going to the background and coming back, in that order, must open the pause menu just as
		// the pause button does.
		if(applicationPause)
		{
			EngineHost.SendApplicationPause(true);
			EngineHost.SendApplicationPause(false);
		}
		else
			Click("PauseButton");
		Assert.True(GameScene.PauseMenu.StageIsActive);
		Assert.True(Stage.Paused && InGameStageHelper.Paused);
		float z = Runner.transform.position.z;
		// If the runner's z stays the same over 30 frames, the run is really frozen and not just
		// showing a menu.
		Frames(30);
		Assert.Equal(z, Runner.transform.position.z);

		Click("PauseResumeButton");
		Assert.True(GameScene.Countdown.StageIsActive);
		float start = Time.time;
		Assert.True(RunUntil(() => GameScene.InGameHud.StageIsActive, 300), "the countdown never ended");
		// With the HUD back, between 3.5 and 4.5 seconds of game time must have passed during the
		// countdown.
		Assert.InRange(Time.time - start, 3.5f, 4.5f);
		Assert.False(Stage.Paused || InGameStageHelper.Paused);
	}

	[Fact]
	public void QuitFromThePauseMenuAsksThenOpensTheLevelList()
	{
		StartRun();
		Click("PauseButton");
		// Quit only opens a confirmation popup, so the pause menu stays active until Yes is
		// clicked.
		Click("PauseQuitButton");
		Assert.True(GameScene.PauseMenu.StageIsActive);
		Click("QuitRunPopupYesButton");
		Assert.True(RunUntil(() => ActiveStage(GameScene.PlayStageName) != null, 60), "the level list never showed");
		Assert.False(GameScene.Compound.StageIsActive || Stage.StageIsActive);
	}

	[Fact]
	public void DeathEndsInGameOverCountingTheScoreUpWithTheNewBestAndTheStar()
	{
		StartRun();
		// Three mega sea horses, plus whatever the run adds before the death, must put the score
		// between 300 and 599.
		for(int i = 0; i < 3; ++i)
			Stage.EarnSeaHorse(PickUpItem.EPickUp.MEGA_SEA_HORSE);
		Frames(1);
		Assert.Equal(Stage.CurrentScore.currentScore.ToString(), ((UILabel)Scene.Get(GameScene.InGameHud, "_scoreLabel")).text);

		DieAndLetTheOfferRunOut();
		int score = Stage.CurrentScore.currentScore;
		Assert.InRange(score, 300, 599);
		UILabel counter = Named("GameOverScoreNumberLabel").GetComponent<UILabel>();
		// At first the game over counter reads "0", and it then climbs to the final score within
		// 120 frames.
		Assert.Equal("0", counter.text);
		Assert.True(RunUntil(() => counter.text == score.ToString(), 120), "the score was not counted up");
		Assert.Equal(ValbezoLocManager.GetLocalisation("Menu_YourBestScore"), Named("GameOverScoreLabel").GetComponent<UILabel>().text);
		Assert.True(Named("GameOverBestScoreTrophy").activeSelf);
		// This score earns the bronze star, shown as new, but not the silver one.
		Assert.True(Named("GameOverNewBronzeStar").activeSelf && Named("GameOverBronzeStar").activeSelf);
		Assert.False(Named("GameOverNewSilverStar").activeSelf);
		// The new best score is stored under level index 0.
		Assert.Equal(score, HighLevelGameFlow.GetBestScore(0));
	}

	/// <summary>
	/// Retry goes back into a run and costs one life. The shop is opened for free.
	/// </summary>
	[Theory]
	[InlineData("GameOverRetryButton", "InGameHUD", 1)]
	[InlineData("GameOverShopButton", GameScene.ShopStageName, 0)]
	public void GameOverRetriesSpendingALifeOrOpensTheShop(string button, string stage, int livesSpent)
	{
		StartRun();
		DieAndLetTheOfferRunOut();
		int lives = HighLevelGameFlow.GetCurrentLivesInfo().numberOfLives;
		Click(button);
		Assert.True(RunUntil(() => ActiveStage(stage) != null, 60), stage + " never showed");
		Assert.False(GameScene.GameOverMenu.StageIsActive);
		Assert.Equal(lives - livesSpent, HighLevelGameFlow.GetCurrentLivesInfo().numberOfLives);
	}

	[Fact]
	public void ContinueItemResumesTheRunAndOnlyOneIsSpent()
	{
		StartRun();
		// Two continue items are given, and the death must use exactly one of them, with no offer
		// left waiting.
		ContinueItem.Give(2);
		Die();
		Assert.True(RunUntil(() => GameScene.InGameHud.StageIsActive && !Stage.Paused, 60), "the run did not go on");
		Assert.False(GameScene.GameOverMenu.StageIsActive);
		Assert.Equal(1, ContinueItem.OwnedCount);
	}

	[Fact]
	public void MusicSwitchesBetweenMenuAndGameAndPausesWithTheGame()
	{
		StartRun();
		// The game music has taken over once the menu source has stopped and the in-game source is
		// at full volume.
		Assert.True(RunUntil(() => !Music("_menuMusicAudioSource").isPlaying && Music("_inGameMusicAudioSource").volume == 1f, 200), "the game music never took over");

		Click("PauseButton");
		Frames(40);
		// After 40 frames of pause, the in-game music must sit at 0.4, checked to three decimals.
		Assert.Equal(0.4f, Music("_inGameMusicAudioSource").volume, 3);
		Assert.False(Music("_loadingMusicAudioSource").isPlaying);

		Click("PauseQuitButton");
		Click("QuitRunPopupYesButton");
		Assert.True(RunUntil(() => Music("_menuMusicAudioSource").volume == 1f && !Music("_inGameMusicAudioSource").isPlaying, 200), "the menu music never came back");
	}

	[Fact]
	public void SoundsPausedWithTheGameGoOnAfterTheResumeAndAfterAQuit()
	{
		StartRun();
		// The clip lasts 10 seconds, long enough to still be playing after the pause and the
		// resume.
		AudioClip clip = new AudioClip();
		clip.length = 10f;
		AudioSource sound = OceanRunSoundManager.Instance.PlaySound(clip);
		Click("PauseButton");
		Frames(30);
		Click("PauseResumeButton");
		Assert.True(sound.isPlaying, "the sound was lost in the pause");

		Click("PauseButton");
		Click("PauseQuitButton");
		Click("QuitRunPopupYesButton");
		// Level 1's button is clicked again, so a second run starts after the quit.
		Click("LevelButton(Clone)000");
		Assert.True(RunUntil(() => GameScene.InGameHud.StageIsActive && !Stage.Paused, 2000), "the next run never started");
		// A 0.1 second clip is played 20 times, 5 frames apart. PlaySound must return a source
		// every time in the new run.
		clip.length = 0.1f;
		for(int i = 0; i < 20; ++i, Frames(5))
			Assert.NotNull(OceanRunSoundManager.Instance.PlaySound(clip));
	}

	[Fact]
	public void SoundPlaysAtItsClipVolumeAndFollowsTheSoundSetting()
	{
		StartRun();
		Click("PauseButton");
		Click("PauseResumeButton");
		AudioSource beep = null;
		Assert.True(RunUntil(() => (beep = UnityEngine.Object.FindObjectsOfType<AudioSource>().FirstOrDefault(s => s.isPlaying && s.clip.name == "CountdownBeep")) != null, 60), "no countdown beep");
		float volume = SystemAudio.GetSoundVolume();
		try
		{
			// The beep plays at 0.8 times the sound setting times 0.5. With a setting of 1, that
			// is 0.4. Halving the setting must bring it to 0.2 on the next frame.
			Assert.Equal(0.8f * volume * 0.5f, beep.volume, 3);
			SystemAudio.SetSoundVolume(volume / 2f);
			Frames(1);
			Assert.Equal(0.8f * volume / 2f * 0.5f, beep.volume, 3);
		}
		finally
		{
			// The stored sound volume is put back even when an assertion fails.
			SystemAudio.SetSoundVolume(volume);
		}
	}
	#endregion

	#region Rules
	[Theory]
	[InlineData("title")]
	[InlineData("dying")]
	[InlineData("continue offer")]
	public void PauseIsRefusedOutsideARunningGame(string when)
	{
		if(when == "title")
			BootUntil(GameScene.TitleStageName);
		else
		{
			StartRun();
			PlaceBlock();
			// The block is placed so that the pause request comes either while the runner is dying
			// or while the continue offer is shown.
			Assert.True(RunUntil(() => when == "dying" ? Runner.Dying : GameScene.ContinueMenu.StageIsActive, 200), "never " + when);
		}
		// Only the pause is sent, with no resume, and it must be ignored in each of the three
		// cases.
		EngineHost.SendApplicationPause(true);
		Frames(2);
		Assert.False(GameScene.PauseMenu.StageIsActive);
		Assert.False(GameScene.Compound.Paused);
	}

	[Fact]
	public void StartingARunReallyLeavesTheMenus()
	{
		bool left = false;
		StartRun(() =>
		{
			// The subscription happens inside the setup, after 15 frames, while the menus stage is
			// still active and before StartRun leaves it.
			Frames(15);
			ActiveStage("Menus").onReallyLeaveStageEvent += stage => left = true;
		});
		Assert.True(left);
	}

	[Fact]
	public void VideoContinueIsOfferedOncePerRun()
	{
		// This environment variable turns the video plugin on, so the continue menu can offer a
		// video.
		Environment.SetEnvironmentVariable("GAME_PLUGINS", "valbezo.applifier=on");
		try
		{
			StartRun();
			GameObject video = (GameObject)Scene.Get(GameScene.ContinueMenu, "_watchAVideoContainer");
			ContinueItem.Give(1);
			Die();
			// The first death shows the video choice, and the owned continue item then resumes the
			// run.
			Assert.True(video.activeSelf);
			Assert.True(RunUntil(() => !Stage.Paused, 60), "the continue item was not used");

			// The second death is triggered directly. Within the same run the video choice must be
			// hidden.
			Stage.CharacterHasBeenKilled();
			Assert.True(RunUntil(() => GameScene.ContinueMenu.StageIsActive, 10), "no second offer");
			Assert.False(video.activeSelf);

			Assert.True(RunUntil(() => GameScene.GameOverMenu.StageIsActive, 300), "no game over");
			// A retry starts a new run, and the next death must show the video choice again.
			Click("GameOverRetryButton");
			Stage.CharacterHasBeenKilled();
			Assert.True(RunUntil(() => GameScene.ContinueMenu.StageIsActive, 10), "no offer in the new run");
			Assert.True(video.activeSelf);
		}
		finally
		{
			Environment.SetEnvironmentVariable("GAME_PLUGINS", null);
		}
	}

	/// <summary>The boss fish's end goes straight to the game over, not through the continue offer.</summary>
	[Fact]
	public void GameOverStraightFromPlayReadsTheOldBestBeforeTheRunsScoreIsSaved()
	{
		StartRun();
		Stage.EarnSeaHorse(PickUpItem.EPickUp.MEGA_SEA_HORSE);
		// Calling ReallyGameOver skips the continue offer. The trophy must still show a new best,
		// and the best score must equal this run's score.
		GameScene.Compound.ReallyGameOver();
		Assert.True(GameScene.GameOverMenu.StageIsActive);
		Assert.True(Named("GameOverBestScoreTrophy").activeSelf, "no new best shown");
		Assert.Equal(Stage.CurrentScore.currentScore, HighLevelGameFlow.GetBestScore(0));
	}
	#endregion
}
