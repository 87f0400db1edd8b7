/*
 * xUnit tests that boot the game through its engine host, enter the title, then a run the way the
 * Play button does, and check the run's behaviour by stepping frames and feeding keys and mouse
 * moves. Private fields are read and set by name through Scene.Get and Scene.Set, so a renamed
 * field breaks these tests at run time, not at compile time. Most tests depend on StartRun, which
 * fixes the random seed, boots and waits for an active, unpaused stage. Place and its helpers drop
 * single items ahead of the runner. The Rules and Regressions regions test pools, queues,
 * sequences and effects, some without starting a run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Valbezo;
using Xunit;

/// <summary>
/// The in-game world the host builds: a run on the track, its items, the boss fish and the
/// tutorial, entered from the title as the Play button does.
/// </summary>
public class WorldTests : EngineTest
{
	/// <summary>
	/// These accessors re-read GameScene.World on every use, so they always follow the world of the
	/// current boot. Z, the runner's forward position, is the distance measure for the tests.
	/// </summary>
	static InGameStageOceanRun Stage { get { return GameScene.World; } }
	static MainCharacterOceanRun Runner { get { return Stage.MainCharacter; } }
	static float Z { get { return Runner.transform.position.z; } }

	#region Helpers
	/// <summary>
	/// Boots to the title, runs the setup, then enters the run (level -1: the tutorial) as the Play
	/// button does.
	/// </summary>
	static void StartRun(int levelIndex, Action setup = null)
	{
		// The seed is set before booting so that random choices made during boot and the run
		// repeat from test to test.
		UnityEngine.Random.seed = 12345;
		BootUntil(GameScene.TitleStageName);
		// Setup runs at the title, before the level is chosen, so items given or best scores set
		// here are in place when the run starts.
		if(setup != null)
			setup();
		// For a real level all three tutorial flags are marked finished; level -1 leaves them as
		// the boot left them.
		if(levelIndex >= 0)
		{
			HighLevelGameFlow.HasFinishedTutorialLeftAndRight = true;
			HighLevelGameFlow.HasFinishedTutorialJump = true;
			HighLevelGameFlow.HasFinishedTutorialCrouch = true;
		}
		Stage.SetLevelIndex(levelIndex);
		GameScene.Menus.GoToStage("InGameStageDelayed");
		// Fails the test if the stage is not active and unpaused within the limit of 2000.
		Assert.True(RunUntil(() => Stage.StageIsActive && !Stage.Paused, 2000), "the run never started");
	}

	static AbstractStage CompoundStage(string field)
	{
		// The compound's stages are private fields, read by name and cast so that StageIsActive
		// can be checked.
		return (AbstractStage)Scene.Get(GameScene.Compound, field);
	}

	static void Key(KeyCode key)
	{
		EngineHost.PressKey(key);
		// Two frames after the press give the game time to read the input before the caller checks
		// anything.
		Frames(2);
	}

	/// <summary>A press, a move over four frames and a release, as the host's swipe command.</summary>
	static void Swipe(Vector2 direction)
	{
		Vector2 start = new Vector2(Screen.width / 2f, Screen.height / 2f);
		// With a screen 900 pixels high, the swipe is 300 pixels long and the four steps reach 75,
		// 150, 225 and 300 pixels from the centre.
		float length = Screen.height / 3f;
		EngineHost.SetMouse(start, true);
		Frames(1);
		for(int i = 1; i <= 4; ++i)
		{
			EngineHost.SetMouse(start + direction * (length * i / 4f), true);
			Frames(1);
		}
		// The release happens at the full length, after the four held steps.
		EngineHost.SetMouse(start + direction * length, false);
		Frames(2);
	}

	static GameObject Template(string name)
	{
		// Prefab templates are root objects kept inactive; First throws if no such object exists.
		return EngineHost.AllObjects.First(go => go.name == name && go.transform.parent == null && !go.activeSelf);
	}

	/// <summary>Puts one item of the world's prefab dz ahead of the runner, as a pattern's placeholder does.</summary>
	static ItemPlaceholder Place(string prefab, float x, float dz)
	{
		GameObject holder = Scene.Object("TestPlaceholder");
		holder.transform.position = new Vector3(x, 0f, Z + dz);
		SimpleItemPlaceholder placeholder = holder.AddComponent<SimpleItemPlaceholder>();
		// The placeholder's private prefab field is set before the holder is activated and
		// populated.
		Scene.Set(placeholder, "_prefab", Template(prefab));
		holder.SetActive(true);
		placeholder.Populate(1f, 15f, "TestPattern");
		// The run's own items may lie there: the item moves on until it meets none of them.
		GameObject item = ((List<GameObject>)Scene.Get(placeholder, "_population"))[0];
		while(Overlaps(item))
			item.transform.position += 2f * Vector3.forward;
		return placeholder;
	}

	static bool Overlaps(GameObject item)
	{
		// Only the item's own trigger colliders take part, and any other active, enabled trigger
		// outside the item counts as an overlap. The test uses world-space bounding boxes, so
		// boxes that touch count even if the shapes do not.
		Collider[] own = item.GetComponentsInChildren<Collider>().Where(c => c.isTrigger).ToArray();
		return EngineHost.AllObjects.Where(go => go.activeInHierarchy && !go.transform.IsChildOf(item.transform))
			.SelectMany(go => go.GetComponents<Collider>())
			.Any(other => other.enabled && other.isTrigger && own.Any(c => c.bounds.Intersects(other.bounds)));
	}

	static T PlacedItem<T>(ItemPlaceholder placeholder) where T : Component
	{
		// Takes the first object in the placeholder's population and its first T component,
		// inactive children included.
		return ((List<GameObject>)Scene.Get(placeholder, "_population"))[0].GetComponentsInChildren<T>(true)[0];
	}

	/// <summary>The items' part of the run's score (without the distance part and the doubler).</summary>
	static int ItemScore
	{
		get
		{
			object score = Scene.Get(Stage, "_score");
			// The score object is private and its CurrentItemScore property is read through
			// reflection on its runtime type.
			return (int)score.GetType().GetProperty("CurrentItemScore").GetValue(score);
		}
	}
	#endregion

	#region Jobs
	[Fact]
	public void RunnerGoesAlongTheTrackChangesLaneJumpsAndCrouches()
	{
		StartRun(0);
		float z = Z;
		Frames(30);
		// About half a unit per frame: 30 frames must cover 14 to 16 units.
		Assert.InRange(Z - z, 14f, 16f);

		Key(KeyCode.LeftArrow);
		Frames(10);
		Assert.Equal(MainCharacterOceanRun.ELane.LEFT, Runner.CurrentLane);
		// Lanes lie at x = -3, 0 and 3.
		Assert.Equal(-3f, Runner.transform.position.x);
		Swipe(Vector2.right);
		Frames(10);
		Assert.Equal(MainCharacterOceanRun.ELane.CENTER, Runner.CurrentLane);
		Assert.Equal(0f, Runner.transform.position.x);

		Swipe(Vector2.up);
		// Checked right after the swipe's frames, while the jump is still in the air.
		Assert.True(Runner.transform.position.y > 1f, "no jump");
		Assert.True(RunUntil(() => Runner.transform.position.y == 0f, 60), "no landing");

		Transform body = (Transform)Scene.Get(Runner, "_characterBodyCollision");
		Swipe(-Vector2.up);
		// Crouching lowers the body collider's local height from 1 to 0.5, and the wait below
		// expects it back at 1.
		Assert.Equal(0.5f, body.localPosition.y);
		Assert.True(RunUntil(() => body.localPosition.y == 1f, 60), "the crouch never ends");
		Assert.False(Runner.Dying);
	}

	[Fact]
	public void SeaHorsesRaiseTheScoreAndTheDoublerDoublesIt()
	{
		StartRun(0, () => Shop.Instance.GetGameItem("StarterX2Item").Give(1));
		Assert.True(RunUntil(() => Stage.CurrentScore.hasMultiplier, 120), "the starter doubler was not picked");
		// The starter doubler given at the title is used up when the run starts.
		Assert.False(Shop.Instance.GetGameItem("StarterX2Item").IsOwned);

		int before = ItemScore;
		ItemPlaceholder horse = Place("SeaHorse", 0f, 10f);
		Frames(30);
		Assert.True(PlacedItem<PickUpItem>(horse).HasBeenPicked);
		Assert.Equal(before + 5, ItemScore);
		Assert.Equal(0, Stage.CurrentScore.currentScore % 2);
		// The doubled total must be even and above twice the item score, and the distance part is
		// at most one point per ten units. With ItemScore 5 and Z 45, the allowed range is 11 to
		// 18.
		Assert.InRange(Stage.CurrentScore.currentScore, 2 * ItemScore + 1, 2 * (ItemScore + Mathf.FloorToInt(Z * 0.1f)));
	}

	[Fact]
	public void MagnetPullsSeaHorsesFromTheOtherLanes()
	{
		StartRun(0);
		ItemPlaceholder left = Place("SeaHorse", -3f, 12f);
		Frames(30);
		// Without a magnet, the runner in the centre lane leaves a sea horse in the left lane.
		Assert.False(PlacedItem<PickUpItem>(left).HasBeenPicked);

		Runner.PickUp(PickUpItem.EPickUp.POWERUP_MAGNET);
		ItemPlaceholder right = Place("SeaHorse", 3f, 10f);
		Frames(30);
		Assert.True(PlacedItem<PickUpItem>(right).HasBeenPicked);
		// After the magnet, the right-lane horse is picked while the runner stays at x = 0.
		Assert.Equal(0f, Runner.transform.position.x);
	}

	[Fact]
	public void ShieldSavesFromOneHit()
	{
		StartRun(0);
		Runner.PickUp(PickUpItem.EPickUp.POWERUP_INVULNERABILITY);
		Place("StoneBlock", 0f, 10f);
		Place("StoneBlock", 0f, 30f);
		Frames(30);
		Assert.False(Runner.Dying);
		// The shield's hit on the first block is not counted as breaking it; the second block, 30
		// ahead, kills.
		Assert.False(Runner.BreakObstacle);
		Frames(30);
		Assert.True(Runner.Dying);
	}

	[Fact]
	public void BoostBreaksElements()
	{
		StartRun(0);
		Runner.PickUp(PickUpItem.EPickUp.POWERUP_BOOST);
		Assert.Equal(45f, Runner.CharacterSpeed);
		int before = ItemScore;
		Place("StoneBlock", 0f, 20f);
		Place("StoneWallLow", 0f, 40f);
		Frames(30);
		Assert.False(Runner.Dying);
		// Boost sets the speed to 45, and breaking the two elements adds 40 to the item score in
		// all.
		Assert.Equal(before + 40, ItemScore);
	}

	[Fact]
	public void ObstacleKillsTheRunnerAndTheDeathEndsInTheContinueOfferThenGameOver()
	{
		StartRun(0);
		Place("StoneBlock", 0f, 10f);
		Assert.True(RunUntil(() => Runner.Dying, 60), "the runner did not die");
		// The continue offer does not open at the moment of death, only some frames later.
		Assert.False(CompoundStage("_continueStage").StageIsActive);
		Assert.True(RunUntil(() => CompoundStage("_continueStage").StageIsActive, 120), "no continue offer");
		Assert.True(Stage.Paused);

		// Game over is called directly on the compound instead of through a button.
		GameScene.Compound.CheckGameOver();
		Assert.True(CompoundStage("_gameOverStage").StageIsActive);
	}

	[Fact]
	public void BossFishComesInItsSequenceAndEatsTheRunner()
	{
		StartRun(0);
		// Immortal while waiting for the boss fish, so obstacles met on the way cannot end the run
		// first.
		Runner.DebugImmortal = true;
		Assert.True(RunUntil(() => Stage.BossFishIsActive, 3000), "the boss fish never came");
		BossFish fish = (BossFish)Scene.Get(Stage, "_bossFish");
		Assert.True(fish.gameObject.activeSelf);
		Frames(60);
		Assert.InRange(Z - fish.transform.position.z, 0f, 10f);

		// Waits until the runner is on the ground and not breaking obstacles, so that the block
		// placed next kills it.
		Assert.True(RunUntil(() => Runner.transform.position.y == 0f && !Runner.BreakObstacle, 300), "the runner never landed");
		Runner.DebugImmortal = false;
		Place("StoneBlock", Runner.transform.position.x, 10f);
		Assert.True(RunUntil(() => CompoundStage("_continueStage").StageIsActive, 200), "no continue offer");
		GameScene.Compound.CheckGameOver();
		// With the boss fish active, game over first goes through the boss fish's own ending, and
		// only afterwards opens the game-over stage.
		Assert.True(Stage.InBossFishGameOver);
		Assert.True(RunUntil(() => CompoundStage("_gameOverStage").StageIsActive, 200), "the boss fish never ended its meal");
		Assert.False(Runner.gameObject.activeSelf);
	}

	[Fact]
	public void PuzzlePiecesAreCollectedAndSaved()
	{
		StartRun(0);
		Place("PuzzlePiece", 0f, 10f);
		Frames(30);
		Assert.Equal(1, HighLevelGameFlow.GetNumberOfObjectivesCollected(0));

		Place("StoneBlock", 0f, 10f);
		Assert.True(RunUntil(() => CompoundStage("_continueStage").StageIsActive, 200), "no continue offer");
		GameScene.Compound.CheckGameOver();
		// Reloading the settings after game over shows that the collected piece for level 0 was
		// saved.
		UserSettingsSystem.Instance.Load();
		Assert.Equal(1, HighLevelGameFlow.GetNumberOfObjectivesCollected(0));
	}

	[Fact]
	public void TutorialRunsItsThreeLessonsAndSetsItsFlags()
	{
		StartRun(-1);
		Runner.DebugImmortal = true;
		// The lessons come in pairs: left and right, then two jumps, then two crouches. Each one
		// stops the runner, and the key sets it running again.
		KeyCode[] lessons = { KeyCode.LeftArrow, KeyCode.RightArrow, KeyCode.UpArrow, KeyCode.UpArrow, KeyCode.DownArrow, KeyCode.DownArrow };
		foreach(KeyCode key in lessons)
		{
			Assert.True(RunUntil(() => Stage.CharacterSpeed < 0.5f, 1000), "no lesson for " + key);
			Key(key);
			Assert.True(Stage.CharacterSpeed > 10f, key + " did not end the lesson");
		}
		Assert.True(HighLevelGameFlow.HasFinishedTutorialLeftAndRight && HighLevelGameFlow.HasFinishedTutorialJump);
		Assert.True(RunUntil(() => HighLevelGameFlow.HasFinishedTutorialCrouch, 1000), "the crouch lesson never ended");
		Assert.True(Stage.Paused);
		// After the lessons the stage is paused, the level index is 0, and the OK button resumes
		// the run.
		Assert.Equal(0, Stage.CurrentLevelIndex);
		UICamera.SimulateClick(EngineHost.AllObjects.First(go => go.name == "ButtonOk" && go.activeInHierarchy));
		Frames(2);
		Assert.False(Stage.Paused);
	}
	#endregion

	#region Rules
	[Theory]
	[InlineData("LLL", MainCharacterOceanRun.ELane.LEFT)]
	[InlineData("RRR", MainCharacterOceanRun.ELane.RIGHT)]
	[InlineData("LRR", MainCharacterOceanRun.ELane.RIGHT)]
	[InlineData("RLL", MainCharacterOceanRun.ELane.LEFT)]
	public void LanesStopAtTheEdges(string moves, MainCharacterOceanRun.ELane lane)
	{
		StartRun(0);
		foreach(char move in moves)
		{
			Key(move == 'L' ? KeyCode.LeftArrow : KeyCode.RightArrow);
			Frames(10);
		}
		Assert.Equal(lane, Runner.CurrentLane);
		// Assumes LEFT, CENTER and RIGHT convert to 0, 1 and 2, giving x = -3, 0 and 3; extra
		// presses at an edge change nothing.
		Assert.Equal(((int)lane - 1) * 3f, Runner.transform.position.x);
	}

	[Fact]
	public void OnlyTheEnabledSwitchMoves()
	{
		StartRun(0);
		// With the first switch off, a left press leaves the runner in the centre while a right
		// press still moves it.
		Runner.EnableInput(false, true, true, true);
		Key(KeyCode.LeftArrow);
		Frames(10);
		Assert.Equal(MainCharacterOceanRun.ELane.CENTER, Runner.CurrentLane);
		Key(KeyCode.RightArrow);
		Frames(10);
		Assert.Equal(MainCharacterOceanRun.ELane.RIGHT, Runner.CurrentLane);
	}

	[Fact]
	public void HeldArrowRepeatsAfterOneSecond()
	{
		StartRun(0);
		Key(KeyCode.RightArrow);
		// Starting from the right lane, the key going down moves the runner once to the centre.
		// Twenty frames later it is still there; by forty frames the repeat has taken it left.
		EngineHost.KeyDown(KeyCode.LeftArrow);
		Frames(20);
		Assert.Equal(MainCharacterOceanRun.ELane.CENTER, Runner.CurrentLane);
		Frames(20);
		EngineHost.KeyUp(KeyCode.LeftArrow);
		Assert.Equal(MainCharacterOceanRun.ELane.LEFT, Runner.CurrentLane);
	}

	[Fact]
	public void PoolReusesGivenBackCopiesAndGrowsOnceStarted()
	{
		GameObject owner = Scene.Object("Owner");
		owner.SetActive(true);
		Pool pool = new Pool();
		Scene.Set(pool, "_prefab", Scene.Object("Prefab"));
		pool.PoolSize = 2;
		int initialized = 0;
		// Starting creates PoolSize copies under the owner and calls the counting initializer once
		// for each copy.
		pool.Start(owner, go => ++initialized, Pool.ActivateBasicFunction, Pool.DeactivateBasicFunction);

		GameObject first = pool.GetInstance();
		Assert.NotNull(pool.GetInstance());
		// With both copies handed out, the pool gives null rather than growing.
		Assert.Null(pool.GetInstance());
		Assert.True(first.activeSelf);
		Assert.Same(owner.transform, first.transform.parent);
		first.GetComponent<AutoDisposablePooledObject>().AutoDispose();
		Assert.False(first.activeSelf);
		// A copy given back through AutoDispose is deactivated and handed out again.
		Assert.Same(first, pool.GetInstance());

		// Raising PoolSize after Start makes one more copy at once, so only that new copy is free.
		pool.PoolSize = 3;
		Assert.Equal(3, initialized);
		Assert.NotNull(pool.GetInstance());
		Assert.Null(pool.GetInstance());
	}

	[Fact]
	public void PriorityQueueGivesTheSmallestKeyFirstAndEqualKeysInOrder()
	{
		Valbezo.PriorityQueue<float, int> queue = new Valbezo.PriorityQueue<float, int>();
		for(int i = 0; i < 30; ++i)
			queue.Enqueue((i * 7) % 3, i);
		List<KeyValuePair<float, int>> order = new List<KeyValuePair<float, int>>();
		while(queue.Count > 0)
			order.Add(queue.Dequeue());
		Assert.Equal(Enumerable.Range(0, 30).OrderBy(i => (i * 7) % 3).ThenBy(i => i), order.Select(kv => kv.Value));
	}

	[Theory]
	[InlineData(2, 0, InGameStageOceanRun.EScorePosition.LESS_THAN_BRONZE, 300)]
	[InlineData(4, 0, InGameStageOceanRun.EScorePosition.LESS_THAN_SILVER, 600)]
	[InlineData(7, 0, InGameStageOceanRun.EScorePosition.LESS_THAN_GOLD, 1000)]
	[InlineData(11, 1500, InGameStageOceanRun.EScorePosition.LESS_THAN_PREVIOUS_HIGH_SCORE, 1500)]
	[InlineData(11, 0, InGameStageOceanRun.EScorePosition.ABOVE_PREVIOUS_HIGH_SCORE, -1)]
	public void ScoreIsPlacedAgainstTheLevelsStarsAndBestScore(int megaSeaHorses, int bestScore, InGameStageOceanRun.EScorePosition position, int target)
	{
		StartRun(0, () => HighLevelGameFlow.SetBestScoreIfActuallyBetter(0, bestScore));
		for(int i = 0; i < megaSeaHorses; ++i)
			Stage.EarnSeaHorse(PickUpItem.EPickUp.MEGA_SEA_HORSE);
		InGameStageOceanRun.CurrentScoreInfo score = Stage.CurrentScore;
		Assert.Equal(position, score.scorePosition);
		// A target of -1 in the data means the targeted score must equal the current score.
		Assert.Equal(target < 0 ? score.currentScore : target, score.targetedScore);
	}

	[Fact]
	public void SecondEpisodeOpensWithThreeGoldStars()
	{
		BootUntil(GameScene.TitleStageName);
		Assert.Equal(30, Stage.TotalNumberOfLevels);
		for(int level = 0; level < 6; ++level)
		{
			for(int piece = 0; piece < 4; ++piece)
				HighLevelGameFlow.CollectObjective(level);
		}
		// Four pieces in each of levels 0 to 5 unlock level 5 but leave level 6 locked by episode.
		Assert.Equal(HighLevelGameFlow.ELevelUnlocked.E_UNLOCKED, HighLevelGameFlow.IsLevelUnlocked(5));
		Assert.Equal(HighLevelGameFlow.ELevelUnlocked.E_EPISODE_LOCKED, HighLevelGameFlow.IsLevelUnlocked(6));
		for(int level = 0; level < 3; ++level)
			HighLevelGameFlow.SetBestScoreIfActuallyBetter(level, Stage.GetGoldStarThreshold(level));
		Assert.Equal(HighLevelGameFlow.ELevelUnlocked.E_UNLOCKED, HighLevelGameFlow.IsLevelUnlocked(6));
	}

	[Fact]
	public void ObjectivesAndLivesSpawnOnlyInTheirTimeWindows()
	{
		StartRun(0);
		PopulationPools pools = Stage.GetComponent<PopulationPools>();
		GameObject puzzle = Template("PuzzlePiece"), life = Template("LifeShell");
		for(int i = 0; i < 16; ++i)
			HighLevelGameFlow.UseLife();
		// Objectives from 20 s, one per 30 s, at most 2; lives from 60 s, one per 120 s.
		pools.Reset(20f, 10f, 2, 30f, 20f, 60f, 120f);
		// Triples of template, spawn time and the expected clone name. A refused puzzle piece or
		// life shell comes out as the item named in the third column. Pieces are refused at 15 s,
		// before the window opens, at 40 s, within 30 s of the last piece, and at 100 s, after the
		// two allowed.
		object[] table =
		{
			puzzle, 15f, "SeaHorse", puzzle, 25f, "PuzzlePiece", puzzle, 40f, "SeaHorse", puzzle, 60f, "PuzzlePiece", puzzle, 100f, "MegaSeaHorse",
			life, 50f, "SeaHorse", life, 61f, "LifeShell", life, 200f, "MegaSeaHorse",
		};
		List<GameObject> spawned = new List<GameObject>();
		for(int i = 0; i < table.Length; i += 3)
		{
			spawned.Add(pools.GetObjectFromPrefab((GameObject)table[i], (float)table[i + 1]));
			Assert.Equal((string)table[i + 2] + "(Clone)", spawned.Last().name);
		}
		// Given back before the next frame, so that none of them meets the runner.
		foreach(GameObject item in spawned)
			item.GetComponent<AutoDisposablePooledObject>().AutoDispose();
	}
	#endregion

	#region Regressions
	[Fact]
	public void EffectPlayedOnTheRunnerGoesBackUnderThePoolsWhenDone()
	{
		StartRun(0);
		FxPools.Instance.PlayOnTransform(Template("FxPickUp"), Runner.transform.position, Runner.transform);
		// While playing, the effect hangs under the runner; once done, it must be back under
		// FxPools and inactive.
		SimpleFx fx = Runner.GetComponentsInChildren<SimpleFx>(true).First(f => f.name == "FxPickUp(Clone)" && f.Playing);
		Assert.Same(Runner.transform, fx.transform.parent);
		Assert.True(RunUntil(() => !fx.Playing, 10), "the effect never ended");
		Assert.Same(FxPools.Instance.transform, fx.transform.parent);
		Assert.False(fx.gameObject.activeSelf);
	}

	[Fact]
	public void RunStartsAtTheSequencesLerpedSpeed()
	{
		StartRun(11);
		Sequence first = Stage.Levels[11].SourceSequences.First();
		// Level 11 starts halfway between scale 1 and its first sequence's ratio: a ratio of 1.4
		// gives 1.2. The check uses four decimal places.
		Assert.Equal(Mathf.Lerp(1f, first.SequenceSpeedRatio, 0.5f), Stage.CharacterSpeedScale, 4);
	}

	[Fact]
	public void BossFishListensOnceToPausesWhateverItsApparitions()
	{
		StartRun(0);
		BossFish fish = (BossFish)Scene.Get(Stage, "_bossFish");
		fish.StartApparitionPassAnimation(Z + 200f);
		fish.StartApparitionPassAnimation(Z + 400f);
		foreach(string handlers in new[] { "onPauseEvent", "onResumeEvent" })
		{
			// Reads the private pause and resume delegates of PausableStage; each must hold
			// exactly one handler whose target is the fish after two apparitions.
			Delegate list = (Delegate)typeof(PausableStage).GetField(handlers, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Stage);
			Assert.Single(list.GetInvocationList(), d => ReferenceEquals(d.Target, fish));
		}
	}

	[Fact]
	public void SequenceWithNoMorePatternsThanItsRepetitionGapKeepsGivingThem()
	{
		GameObject prefab = Scene.Object("OnlyPattern");
		prefab.AddComponent<Pattern>();
		Pool pool = new Pool();
		Scene.Set(pool, "_prefab", prefab);
		Sequence sequence = ScriptableObject.CreateInstance<Sequence>();
		sequence.InitAllowedPools(new List<Pool> { pool });
		sequence.StartSequence(0f);
		// With a single pool, picking twice in a row must still give that pool rather than none.
		Assert.Same(pool, sequence.PickAuthorizedPool());
		Assert.Same(pool, sequence.PickAuthorizedPool());
	}

	[Fact]
	public void EffectWithATweenEndsWhenTheTweenEnds()
	{
		GameObject go = Scene.Object("TweenFx");
		TweenPosition tween = go.AddComponent<TweenPosition>();
		tween.duration = 0.1f;
		tween.enabled = false;
		SimpleFx fx = go.AddComponent<SimpleFx>();
		// The tween starts disabled and is wrapped in the nested TweenFxElement type, so SimpleFx
		// drives it.
		Scene.Set(fx, "_tweenElementAtStart", new[] { Scene.Nested(typeof(SimpleFx), "TweenFxElement", "_tweens", tween) });
		go.SetActive(true);

		// As the HUD's score-gain effects do: cut the running effect and start it again.
		fx.StartFx();
		Frames(1);
		fx.StopImmediate();
		fx.StartFx();

		// The restarted effect must end within 60 frames although its tween lasts 0.1 s.
		Assert.True(RunUntil(() => !fx.Playing, 60), "the effect never ended");
	}

	[Fact]
	public void MovingItemTakenBackDoesNotStartOnItsOldCues()
	{
		StartRun(0);
		ItemPlaceholder placeholder = Place("SwordFish", 3f, 150f);
		MovingItem sword = PlacedItem<MovingItem>(placeholder);
		// The sword fish is taken back at once, far ahead in the right lane. After the runner
		// passes its position, its private started flag must still be false.
		placeholder.UnPopulate();
		Assert.True(RunUntil(() => Z > sword.transform.position.z, 600), "the runner never passed the cues");
		Assert.False((bool)Scene.Get(sword, "started"));
	}
	#endregion
}
