/*
 * Runs one swimming run, a lane game where the character moves along +z while patterns of
 * obstacles and pickups are laid out ahead of it from pools, in level sequences that set speed,
 * background and boss-fish phases. OnInit is called until it returns true: its first call does
 * one-time setup, and each later call does one pool or sequence step. OnEnterStage then calls
 * Reset, which clears all run state, picks a level or tutorial stage and fills the view with
 * patterns. Each Update moves the light, background window and pattern queue to the character's z,
 * fires due lane and timed actions, and feeds distance and time into the score. Two cursors,
 * _currentPatternPosition and _patternVirtualTime, advance together as patterns are placed, and
 * many actions are scheduled at the cursor's z so they fire when the character reaches that spot.
 */
using System; using UnityEngine; using System.Collections.Generic;

public class InGameStageOceanRun : PausableStage {

	/// <summary>
	/// Set in Awake and read through Instance, so it holds whichever instance woke last and is null
	/// until then.
	/// </summary>
	private static InGameStageOceanRun _instance;

	// Properties
	// Main Character
	[SerializeField]
	private MainCharacterOceanRun _mainCharacterPrefab;
	/// <summary>
	/// Spawned from the prefab on the first OnInit call and kept inactive until OnEnterStage, so it
	/// is null before init and hidden between runs.
	/// </summary>
	private MainCharacterOceanRun _mainCharacter;
	public MainCharacterOceanRun MainCharacter {
		get { return _mainCharacter; }
	}
	
	// BossFish
	[SerializeField]
	private BossFish _bossFishPrefab;
	/// <summary>
	/// Spawned and bound to the character on the first OnInit call; Reset, the boss sequence
	/// actions and BossFishGameOver all drive it.
	/// </summary>
	private BossFish _bossFish;

	// Camera
	[SerializeField]
	private MainCameraOceanRun _mainCamera;
	
	// Light
	[SerializeField]
	private MainLightOceanRun _mainLight;
	/// <summary>
	/// Normalized in place each time Reset or ApplyGlobalMaterialValues writes it to a material,
	/// then sent with w set to 1; from then on the property returns the normalized vector.
	/// </summary>
	[SerializeField]
	private Vector3 _lightDirection = new Vector3(0.0f, 0.9486832f, -0.3162278f);
	public Vector3 LightDirection {
		get { return _lightDirection; }
	}
	[SerializeField]
	private float _lightIntensity = 1.7f;
	public float LightIntensity {
		get { return _lightIntensity; }
	}
	[SerializeField]
	private Texture2D _lightCookie;
	public Texture2D LightCookieTexture {
		get { return _lightCookie; }
	}
	[SerializeField]
	private Texture2D _lightCaustics;
	public Texture2D LightCausticsTexture {
		get { return _lightCaustics; }
	}
	/// <summary>
	/// Both fake-lit lists receive the same light direction, intensity, cookie and caustics, and
	/// every Update rewrites their light position to the character's z; SetMood is passed the two
	/// lists separately.
	/// </summary>
	[SerializeField]
	private List<Material> _fakeLitNoLightColorMaterials = new List<Material>();
	[SerializeField]
	private List<Material> _fakeLitMaterials = new List<Material>();
	/// <summary>
	/// The algae, sea surface, boss fish and double-tint materials are touched here only through
	/// SetMood, which hands them, with the camera and light, to the current level's mood.
	/// </summary>
	[SerializeField]
    private List<Material> _alguaeMainMaterial = new List<Material>();
    [SerializeField]
	private List<Material> _alguaeMainMaterialVariation1 = new List<Material>();
    [SerializeField]
	private List<Material> _alguaeMainMaterialVariation2 = new List<Material>();
    [SerializeField]
	private List<Material> _alguaeSecondaryMaterial = new List<Material>();
    [SerializeField]
    private Material _seaSurfaceMaterial;
    [SerializeField]
	private Material _bossFishMaterial;
	[SerializeField]
	private List<Material> _doubleTintMaterial = new List<Material>();
	
	// Level
	[SerializeField]
	private List<LevelData> _levels = new List<LevelData>();
	public List<LevelData> Levels {
		get { return _levels; }
	}
	/// <summary>
	/// Clones of _levels made on the first OnInit call, in the same order, each with LevelIndex set
	/// to its position; _currentLevelIndex indexes this list, and best score and objectives are
	/// read and written through these clones.
	/// </summary>
	private List<LevelData> _levelsInstance = new List<LevelData>();
	[SerializeField]
	private LevelData _testLevel;
	public LevelData TestLevel {
		get { return _testLevel; }
	}
	private LevelData _testLevelInstance;
	public int TotalNumberOfLevels {
		get { return _levels.Count; }
	}
	/// <summary>
	/// These index _levels directly, so an index outside 0 to TotalNumberOfLevels minus 1,
	/// including the tutorial's -1, throws ArgumentOutOfRangeException.
	/// </summary>
	public int GetBronzeStarThreshold(int levelIndex) { 
		return _levels[levelIndex].BronzeStarThreshold;
	}
	public int GetSilverStarThreshold(int levelIndex) {
		return _levels[levelIndex].SilverStarThreshold;
	}
	public int GetGoldStarThreshold(int levelIndex) {
		return _levels[levelIndex].GoldStarThreshold;
	}
	private bool _useTestLevel;
	/// <summary>
	/// -1 marks a tutorial run: OnEnterStage sets it while the tutorial is unfinished, and
	/// CurrentScore, Reset and CharacterHasBeenKilled branch on a negative value. Otherwise it
	/// holds whatever SetLevelIndex last set.
	/// </summary>
	private int _currentLevelIndex;
	public int CurrentLevelIndex {
		get { return _currentLevelIndex; }
	}
	private LevelData _currentLevel;
	/// <summary>
	/// Reset sets this to -1 so the increment in ChangeSequence selects sequence 0; the tutorial
	/// handler also rewinds it to -1 when it swaps levels.
	/// </summary>
	private int _currentSequenceIndexInLevel;
	private Sequence _currentSequence;
	/// <summary>
	/// Scratch list filled and drained by InitPatternsPools during init; it is empty outside that
	/// phase.
	/// </summary>
	private List<Sequence> _allSequencesForInitialization = new List<Sequence>();
	
	// Boss
	private bool _bossFishIsActive = false;
	public bool BossFishIsActive {
		get { return _bossFishIsActive; }
	}
	/// <summary>
	/// Stays true for one second of timed-action time after _bossFishIsActive turns false, because
	/// FinishBossFishSequence clears it through a timed action.
	/// </summary>
	private bool _bossFishCamera = false;
	public bool BossFishCamera {
		get { return _bossFishCamera; }
	}

	// Tutorial
	[SerializeField]
	private float _distanceToStopTime = 23.0f;

	[SerializeField]
	private TutoLevel _tutorialLeftAndRightLevel;
	private TutoLevel _tutorialLeftAndRightLevelInstance;
	[SerializeField]
	private TutoLevel _tutorialJumpLevel;
	private TutoLevel _tutorialJumpLevelInstance;
	[SerializeField]
	private TutoLevel _tutorialCrouchLevel;
    private TutoLevel _tutorialCrouchLevelInstance;
	[SerializeField]
    private ConfirmPopup _endTutorialPopup;
	[SerializeField]
	private float _retryTextDisplayDistance = 20.0f;

	// Patterns
	private List<Pool> PatternPools {
		get { return _patternPoolsManager.patternPools; }
	}
	/// <summary>
	/// Placed patterns in placement order, so the front is the one nearest the character's back;
	/// only the front can be retired.
	/// </summary>
	private Queue<Pattern> _activePatterns = new Queue<Pattern>();
	[SerializeField]
	private float _patternStartPosition = 20.0f;
	/// <summary>
	/// Z at which the next pattern or sequence gap begins; it only grows during a run and is
	/// rewound to _patternStartPosition by ResetPatterns. Lane actions scheduled at this value fire
	/// when the character reaches it.
	/// </summary>
	private float _currentPatternPosition = 20.0f;
	[SerializeField]
	private float _visibilityInFrontOfCharacter = 300.0f;
	public float VisibilityInFrontOfCharacter {
		get { return _visibilityInFrontOfCharacter; }
	}
	[SerializeField]
	private float _visibilityBehindCharacter = 40.0f;
	public float VisibilityBehindCharacter {
		get { return _visibilityBehindCharacter; }
	}
	
	// Gameplay
	[SerializeField]
	private float _characterBaseSpeed = 15.0f;
	[SerializeField]
	private float _baseSpeedScale = 1.0f;
	[SerializeField]
	private float _pcSpeedScaleScale = 1.0f;
	/// <summary>
	/// Used by ChangeSpeed as the lerp factor between 1 and a sequence's speed ratio.
	/// </summary>
	[SerializeField]
	private float _mobileSpeedScaleScale = 0.5f;
	/// <summary>
	/// Pattern and character speed scales are kept apart because patterns are laid out ahead of the
	/// character: _patternSpeedScale changes as soon as a sequence starts being placed, while
	/// _characterSpeedScale follows only when a lane action fires at that sequence's start.
	/// </summary>
	private float _patternSpeedScale = 1.0f;
	private float _characterSpeedScale = 1.0f;
	/// <summary>
	/// Set each Update by ManageTimeSlower; it drops below 1 only during tutorial slow-motion.
	/// </summary>
	private float _characterTutorialSpeedScale = 1.0f;
	/// <summary>
	/// Estimated run time at which the character reaches _currentPatternPosition, built by adding
	/// each laid-out distance divided by the pattern speed at that point; it is passed to the
	/// population pools so spawns can be placed in run time.
	/// </summary>
	private float _patternVirtualTime = 0.0f;
	public float CharacterSpeedScale {
		get { return _characterSpeedScale; }
	}
	public float CharacterSpeed {
		// Zero while the stage is inactive. Example: tutorial factor 1, speed scale 1.5 and base
		// speed 15 give 22.5 units per second; a tutorial factor of 0 stops the character.
		get { return Active ? _characterTutorialSpeedScale * _characterSpeedScale * _characterBaseSpeed : 0.0f; }
	}
	public float CharacterZPosition {
		// Reads the character's transform, so it throws NullReferenceException if called before
		// the first OnInit call has spawned the character.
		get { return MainCharacter.transform.position.z; }
	}
	private OnTheLaneActions _actionsOnTheLane = new OnTheLaneActions();
	/// <summary>
	/// Handle returned to callers; setting active to false before the trigger makes the entry drop
	/// silently when reached instead of invoking action.
	/// </summary>
	public class LaneAction { public Action action; public bool active = true; };
	/// <summary>
	/// Schedules action for the frame in which the character's z first reaches distance; distance
	/// is an absolute z, not an offset from the character.
	/// </summary>
	public LaneAction AddActionOnTheLane(float distance, Action action) {
		return _actionsOnTheLane.AddActionOnTheLane(distance, action);
	}
	/// <summary>
	/// Schedules action after timeInTheFuture seconds of the stage's accumulated update time; a
	/// zero or negative delay runs it at once and returns null instead of a handle.
	/// </summary>
	public LaneAction AddTimedAction(float timeInTheFuture, Action action) {
		return _actionsOnTheLane.AddTimedAction(timeInTheFuture, action);
	}
	/// <summary>
	/// Two queues drained by Update: one keyed by absolute character z, one by time summed from the
	/// dt values passed in. Each drain loop peeks at the front entry and stops at the first one not
	/// yet reached, so several due entries can fire in one frame.
	/// </summary>
	private class OnTheLaneActions {
		float _time;
		Valbezo.PriorityQueue<float, LaneAction> _actionsOnTheLane = new Valbezo.PriorityQueue<float, LaneAction>();
		Valbezo.PriorityQueue<float, LaneAction> _timedActions = new Valbezo.PriorityQueue<float, LaneAction>();
		public void Update(float dt, float mainCharacterZPosition) {
			// Actions fired here may add new entries; an entry added at or below the current z is
			// picked up later in this same loop.
			while (_actionsOnTheLane.Count > 0) {
				KeyValuePair<float, LaneAction> kv = _actionsOnTheLane.Peek();
				if (mainCharacterZPosition >= kv.Key) {
					_actionsOnTheLane.Dequeue();
					if (kv.Value.active) {
						kv.Value.action.Invoke();
					}
				}
				else {
					break;
				}
			}
			// Time advances only after the lane drain, so a timed action added by a lane action
			// this frame is keyed from the previous total.
			_time += dt;
			while (_timedActions.Count > 0) {
				KeyValuePair<float, LaneAction> kv = _timedActions.Peek();
				if (_time >= kv.Key) {
					_timedActions.Dequeue();
					if (kv.Value.active) {
						kv.Value.action.Invoke();
					}
				}
				else {
					break;
				}
			}
		}
		/// <summary>
		/// Clears both queues without invoking anything and restarts the clock, so timed keys added
		/// afterwards are measured from the reset.
		/// </summary>
		public void Reset() {
			_actionsOnTheLane.Clear();
			_time = 0;
			_timedActions.Clear();
		}
		public LaneAction AddActionOnTheLane(float distance, Action action) {
			LaneAction la = new LaneAction();
			la.action = action;
			la.active = true;
			_actionsOnTheLane.Enqueue(distance, la);
			return la;
		}
		public LaneAction AddTimedAction(float timeInTheFuture, Action action) {
			if (timeInTheFuture <= 0.0f) {
				action.Invoke();
				return null;
			}
			LaneAction la = new LaneAction();
			la.action = action;
			la.active = true;
			_timedActions.Enqueue(_time + timeInTheFuture, la);
			return la;
		}
	}

	[SerializeField]
	private Score _score = new Score();
	/// <summary>
	/// Score settings and running totals for one run; Reset clears the totals and the multiplier
	/// but keeps the per-item values.
	/// </summary>
	[Serializable]
	private class Score {
		[SerializeField]
		private int _scorePerSeaHorse = 5;
		[SerializeField]
		private int _scorePerGoldenSeaHorse = 25;
		[SerializeField]
		private int _scorePerMegaSeaHorse = 100;
		[SerializeField]
		private int _baseScoreForHelper = 10;
		[SerializeField]
		private int _scorePerDestroyedObject = 20;
		[SerializeField]
		private float _scorePerMeter = 0.1f;

		public int ScorePerSeaHorse { get { return _scorePerSeaHorse; } }
		public int ScorePerGoldenSeaHorse { get { return _scorePerGoldenSeaHorse; } }
		public int ScorePerMegaSeaHorse { get { return _scorePerMegaSeaHorse; } }
		public int BaseScoreForHelper { get { return _baseScoreForHelper; } }
		public int ScorePerDestroyedObject { get { return _scorePerDestroyedObject; } }
		private float _distance = 0.0f;
		private float _time = 0.0f;
		/// <summary>
		/// Distance points are floored before the multiplier applies. Example: item score 30 and
		/// distance 257 give 30 + floor(25.7) = 55, or 110 once MultiplyScore has been called.
		/// </summary>
		public int CurrentTotalScore { get { return (_scoreMultiplier ? 2 : 1) * (_currentItemScore + Mathf.FloorToInt(_distance * _scorePerMeter)); } }
		private int _currentItemScore = 0;
		public int CurrentItemScore
		{
			get { return _currentItemScore; }
			set { _currentItemScore = value; }
		}
		/// <summary>
		/// Set every Update to the character's absolute z, not added to, so distance points follow
		/// the current position.
		/// </summary>
		public float Distance { set { _distance = value; } }
		public float RunDuration { 
			get { return _time; }
			set { _time = value; }
		}
		private bool _scoreMultiplier = false;
		public bool HasMultiplier { get { return _scoreMultiplier; } }
		public void Reset() {
			_currentItemScore = 0;
			_distance = 0.0f;
			_time = 0.0f;
			_scoreMultiplier = false;
		}
		/// <summary>
		/// Only ever doubles; further multiplier pickups keep the factor at 2 until Reset.
		/// </summary>
		public void MultiplyScore() {
			_scoreMultiplier = true;
		}
	}
	/// <summary>
	/// Which target the current score is chasing, in the order CurrentScore tests them.
	/// </summary>
	public enum EScorePosition {
		TUTORIAL,
		LESS_THAN_BRONZE,
		LESS_THAN_SILVER,
		LESS_THAN_GOLD,
		LESS_THAN_PREVIOUS_HIGH_SCORE,
		ABOVE_PREVIOUS_HIGH_SCORE,
	}
	public struct CurrentScoreInfo {
		public int currentScore;
		public int targetedScore;
		public EScorePosition scorePosition;
		public bool hasMultiplier;
	}
	/// <summary>
	/// Tests the current level's thresholds in order and stops at the first one the score is below.
	/// Example: bronze 100, silver 200, gold 300 and best 450 with score 250 give LESS_THAN_GOLD
	/// with target 300; score 500 gives ABOVE_PREVIOUS_HIGH_SCORE with the score itself as target.
	/// Tutorial runs get target 0.
	/// </summary>
	public CurrentScoreInfo CurrentScore {
		get {
			CurrentScoreInfo csi = new CurrentScoreInfo();
			csi.currentScore = _score.CurrentTotalScore;
			csi.hasMultiplier = _score.HasMultiplier;
			if (_currentLevelIndex < 0) {
				csi.scorePosition = EScorePosition.TUTORIAL;
				csi.targetedScore = 0;
			}
			else if (csi.currentScore < _currentLevel.BronzeStarThreshold) {
				csi.scorePosition = EScorePosition.LESS_THAN_BRONZE;
				csi.targetedScore = _currentLevel.BronzeStarThreshold;
			}
			else if (csi.currentScore < _currentLevel.SilverStarThreshold) {
				csi.scorePosition = EScorePosition.LESS_THAN_SILVER;
				csi.targetedScore = _currentLevel.SilverStarThreshold;
			}
			else if (csi.currentScore < _currentLevel.GoldStarThreshold) {
				csi.scorePosition = EScorePosition.LESS_THAN_GOLD;
				csi.targetedScore = _currentLevel.GoldStarThreshold;
			}
			else if (csi.currentScore < _cachedBestScore) {
				csi.scorePosition = EScorePosition.LESS_THAN_PREVIOUS_HIGH_SCORE;
				csi.targetedScore = _cachedBestScore;
			}
			else {
				csi.scorePosition = EScorePosition.ABOVE_PREVIOUS_HIGH_SCORE;
				csi.targetedScore = csi.currentScore;
			}
			return csi;
		}
	}
	/// <summary>
	/// Read from the level once per Reset, so a best score saved by GameOver moves the targets only
	/// on the next run.
	/// </summary>
	private int _cachedBestScore;
	/// <summary>
	/// Counted on every EarnSeaHorse call, whatever the pickup type, and reported by GameOver.
	/// </summary>
	private int _numberOfCollectedSeaHorses = 0;

	/// <summary>
	/// Set by CharacterHasBeenKilled and consumed on the next Update, which then calls the parent
	/// stage's GameOver and skips the rest of that frame.
	/// </summary>
	private bool _gameOver = false;
	/// <summary>
	/// Set by SkipTutorial so that Reset runs at the start of the next Update, which then skips the
	/// rest of that frame.
	/// </summary>
	private bool _resetTutorial = false;
	private bool _inBossFishGameOver = false;
	public bool InBossFishGameOver{
		get{ return _inBossFishGameOver;}
		private set{ _inBossFishGameOver = value;}
	}

	private PatternPools _patternPoolsManager;
	private BackgroundPools _backgroundPools;
	private PopulationPools _populationPools;
	private FxPools _fxPools;
    #region Init
    /// <summary>
    /// Init phase flags and a shared step counter: each phase receives _initIndex, which rises by
    /// one per unfinished call and goes back to 0 when a phase reports completion.
    /// </summary>
    private bool _firstInit = true;
	private bool _backgroundsInitCompleted = false;
    private bool _patternsInitCompleted = false;
    private bool _populationInitCompleted = false;
	private int _initIndex = 0;
	private void InstantiateAllLevels() {
		foreach (LevelData item in _levels) {
			_levelsInstance.Add(InstantiateLevel(item));
		}
		_testLevelInstance = InstantiateLevel(_testLevel);
		_tutorialCrouchLevelInstance = InstantiateLevel(_tutorialCrouchLevel);
		_tutorialJumpLevelInstance = InstantiateLevel(_tutorialJumpLevel);
		_tutorialLeftAndRightLevelInstance = InstantiateLevel(_tutorialLeftAndRightLevel);
	}
	/// <summary>
	/// Clones the asset and copies its name, because Unity's Instantiate appends a clone suffix to
	/// the copy's name.
	/// </summary>
	private T InstantiateLevel<T>(T levelBase) where T : LevelData {
		T levelInstance = Instantiate(levelBase) as T;
		levelInstance.name = levelBase.name;
		return levelInstance;
	}
	/// <summary>
	/// Called until it returns true. The first call does all one-time setup and returns false; each
	/// later call runs one step of the background, pattern, population and then FX pool init, in
	/// that fixed order, and only completion of the FX phase returns true. Pattern init has to
	/// follow the first call because it reads the level clones made there.
	/// </summary>
	protected override bool OnInit() {
		if (_firstInit) {
			AbstractCollisionItem.InitLayers();
			InstantiateAllLevels();
			for (int i = 0; i < _levelsInstance.Count; i++) {
				_levelsInstance[i].LevelIndex = i;
			}
			_mainCharacter = Instantiate(_mainCharacterPrefab) as MainCharacterOceanRun;
			_mainCharacter.transform.position = Vector3.zero;
			_mainCharacter.gameObject.SetActive(false);
			_bossFish = Instantiate(_bossFishPrefab) as BossFish;
			_bossFish.transform.position = Vector3.zero;
			_bossFish.Init(_mainCharacter);
			_mainLight.Init();
			_backgroundPools = GetComponent<BackgroundPools>();
			_patternPoolsManager = GetComponent<PatternPools>();
			_populationPools = GetComponent<PopulationPools>();
			_fxPools = GetComponent<FxPools>();
			// The camera stays off until OnEnterStage turns it on.
			_mainCamera.camera.enabled = false;
			_firstInit = false;
			return false;
		}
		if (!_backgroundsInitCompleted) {
			if (_backgroundPools.Init(_initIndex)) {
				_backgroundsInitCompleted = true;
				_initIndex = 0;
			}
			else {
				_initIndex++;
			}
			return false;
		}
		if (!_patternsInitCompleted) {
			if (InitPatternsPools(_initIndex)) {
				_patternsInitCompleted = true;
				_initIndex = 0;
			}
			else {
				_initIndex++;
			}
			return false;
		}
		if (!_populationInitCompleted) {
			if (_populationPools.Init(_initIndex)) {
				_populationInitCompleted = true;
				_initIndex = 0;
			}
			else {
				_initIndex++;
			}
			return false;
		}
		if (_fxPools.Init(_initIndex)) {
			return true;
		}
		else {
			_initIndex++;
			return false;
		}
    }
    #endregion
	protected override void OnEnterStage()
    {
		// Keyboard menu navigation is off during play and is turned back on by OnPause and
		// OnLeaveStage.
		KeyboardNavigation.EnableKeyboardMovements = false;
		KeyboardNavigation.EnableKeyboardValidate = false;
		HighLevelGameFlow.AnalitycsGameplaySessionHasStarted();
		HighLevelGameFlow.WatchVideoHasBeenProposedToContinue = false;
        // Both branches reset; only a finished tutorial costs a life, and in that branch the level
        // index is the one last given to SetLevelIndex.
        if (!HighLevelGameFlow.HasFinishedTutorial) {
			_currentLevelIndex = -1;
            Reset();
        }
        else {
			HighLevelGameFlow.UseLife();
			Reset();
        }
		HighLevelGameFlow.AnalyticsLevelStarted (_currentLevelIndex);
		_mainCharacter.gameObject.SetActive(true);
		_mainCamera.camera.enabled = true;
		InBossFishGameOver = false;
    }

	/// <summary>
	/// Rebuilds a run from scratch. Lane actions are cleared first so triggers from the previous
	/// run cannot fire. Patterns are reset before the level is chosen because the tutorial setup
	/// schedules its triggers at offsets from _currentPatternPosition. The character is reset
	/// before the tutorial setup, which may move it to a respawn point.
	/// </summary>
	private void Reset()
	{
		_actionsOnTheLane.Reset();
		ResetSpeed();
        _backgroundPools.Reset();
		ResetPatterns();
		_bossFishIsActive = false;
		_bossFishCamera = false;
		_bossFish.Reset();
		_mainCharacter.Reset();
		_mainCamera.Reset();
		_mainLight.Reset();
		foreach (Material mat in _fakeLitMaterials) {
			_lightDirection.Normalize();
			Vector4 lightDir = new Vector4(_lightDirection.x, _lightDirection.y, _lightDirection.z, 1.0f);
			mat.SetVector("_LightDirection", lightDir);
			mat.SetFloat("_LightIntensity", _lightIntensity);
			mat.SetTexture("_LightTex", _lightCookie);
			mat.SetTexture("_LightCaustics", _lightCaustics);
		}
		foreach (Material mat in _fakeLitNoLightColorMaterials) {
			_lightDirection.Normalize();
			Vector4 lightDir = new Vector4(_lightDirection.x, _lightDirection.y, _lightDirection.z, 1.0f);
			mat.SetVector("_LightDirection", lightDir);
			mat.SetFloat("_LightIntensity", _lightIntensity);
			mat.SetTexture("_LightTex", _lightCookie);
			mat.SetTexture("_LightCaustics", _lightCaustics);
		}
		// A negative index takes a tutorial stage, which enables only the inputs it teaches; level
		// runs enable all four inputs.
		if (_currentLevelIndex < 0) {
			_currentLevel = ChooseAndInitTutoLevel();
		}
		else {
			_mainCharacter.EnableInput(true, true, true, true);
			_currentLevel = _levelsInstance[_currentLevelIndex];
		}
		SetMood(_currentLevel.Mood);
		// Objectives on offer are capped at 4 minus those already collected. Example: a maximum of
		// 2 with 3 already collected allows 1.
		_populationPools.Reset(_currentLevel.PowerUpForbiddenDuration, _currentLevel.PowerUpStartTime,
		                       Mathf.Min(_currentLevel.MaxNumberOfObjectives, 4 - _currentLevel.GetNumberOfObjectivesCollected()), _currentLevel.ObjectiveForbiddenDuration, _currentLevel.ObjectiveStartTime,
		                       _currentLevel.LifeStartTime, _currentLevel.LifeForbiddenDuration);
		_score.Reset();
		_numberOfCollectedSeaHorses = 0;
		
		_cachedBestScore = _currentLevel.GetBestScore();
		_currentSequenceIndexInLevel = -1;
		ChangeSequence();
		// The swimmer starts at the first sequence's lerped speed, the value ChangeSequence has also
		// queued at the first pattern position.
		_characterSpeedScale = _patternSpeedScale;
		// Converts the cursor, which the first sequence's start interval has already moved, into
		// run time at the starting speed. Example: cursor 25, base speed 15 and scale 1 give about
		// 1.67 seconds. This replaces the time ChangeSequence added.
		_patternVirtualTime = _currentPatternPosition / (_characterBaseSpeed * _characterSpeedScale);
		_backgroundPools.InitializeFirstBackgrounds(_visibilityInFrontOfCharacter);
		InitPatterns();
	}

	/// <summary>
	/// Moves the fake-lit light along z to any given position, apart from the per-frame update in
	/// Update that follows the character.
	/// </summary>
	public void ResetLightPosition(float zPosition) {
		foreach (Material mat in _fakeLitMaterials) {
			mat.SetVector("_LightPosition", new Vector4(0.0f, 0.0f, zPosition, 1.0f));
		}
		foreach (Material mat in _fakeLitNoLightColorMaterials) {
			mat.SetVector("_LightPosition", new Vector4(0.0f, 0.0f, zPosition, 1.0f));
		}
		_mainLight.UpdateAtCharacterPosition(zPosition);
	}
	/// <summary>
	/// A null mood leaves all materials, the camera and the light as they are.
	/// </summary>
	public void SetMood(EnvironmentMood mood) {
		if (mood != null) {
	        mood.SetMood(_mainCamera.camera, _mainLight,
                         _seaSurfaceMaterial, _bossFishMaterial, 
                         _alguaeMainMaterial,  _alguaeMainMaterialVariation1,
                         _alguaeMainMaterialVariation2, _alguaeSecondaryMaterial,
                         _doubleTintMaterial, _fakeLitNoLightColorMaterials,
                         _fakeLitMaterials);
		}
	}
	/// <summary>
	/// Reapplies the serialized light settings to both fake-lit lists without touching light
	/// position or the mood.
	/// </summary>
	public void ApplyGlobalMaterialValues() {
		foreach (Material mat in _fakeLitMaterials) {
			mat.SetFloat("_LightIntensity", _lightIntensity);
			mat.SetTexture("_LightTex", _lightCookie);
			mat.SetTexture("_LightCaustics", _lightCaustics);
			_lightDirection.Normalize();
			Vector4 lightDir = new Vector4(_lightDirection.x, _lightDirection.y, _lightDirection.z, 1.0f);
			mat.SetVector("_LightDirection", lightDir);
		}
		foreach (Material mat in _fakeLitNoLightColorMaterials) {
			mat.SetFloat("_LightIntensity", _lightIntensity);
			mat.SetTexture("_LightTex", _lightCookie);
			mat.SetTexture("_LightCaustics", _lightCaustics);
			_lightDirection.Normalize();
			Vector4 lightDir = new Vector4(_lightDirection.x, _lightDirection.y, _lightDirection.z, 1.0f);
			mat.SetVector("_LightDirection", lightDir);
		}
	}
	
	/// <summary>
	/// Pausing also pauses the shared in-game helper and gives keyboard navigation back to the
	/// menus; OnResume undoes both.
	/// </summary>
	protected override void OnPause() {
		base.OnPause();
		Valbezo.InGameStageHelper.Pause();
		KeyboardNavigation.EnableKeyboardMovements = true;
		KeyboardNavigation.EnableKeyboardValidate = true;
	}
	protected override void OnResume() {
		base.OnResume();
		Valbezo.InGameStageHelper.Resume();
		KeyboardNavigation.EnableKeyboardMovements = false;
		KeyboardNavigation.EnableKeyboardValidate = false;
	}
	/// <summary>
	/// Hides the character and turns the camera off after the menu transition. Example: a
	/// transition speed of 2 gives a delay of 1/2 + 0.1 = 0.6 seconds.
	/// </summary>
	protected override void OnLeaveStage ()
    {
		base.OnLeaveStage ();
		// Leaving clears the pause without a resume, so the paused effects are resumed here.
		if (Valbezo.InGameStageHelper.Paused)
			Valbezo.InGameStageHelper.Resume();
		KeyboardNavigation.EnableKeyboardMovements = true;
		KeyboardNavigation.EnableKeyboardValidate = true;
		_mainCharacter.gameObject.SetActive(false);
		if (deactivateCamera) {
			ValbezoPostMessage.PostMessage(1.0f / MenuTransitionManager.Instance.TransitionSpeed + 0.1f, () => {
					_mainCamera.camera.enabled = false;
			});
		}
		else {
			deactivateCamera = true;
		}
	}
	/// <summary>
	/// When this is false as the stage is left, OnLeaveStage keeps the camera on and sets it back
	/// to true, so it affects one leave only.
	/// </summary>
	public static bool deactivateCamera = true;

	/// <summary>
	/// Per-frame run loop, skipped while inactive or paused. A pending game over or tutorial reset
	/// takes up a whole frame by itself.
	/// </summary>
	void Update() {
		if (!Active || Paused) return;
		
		if (_gameOver) {
			_gameOver = false;
			(ParentStage as CoumpoundInGameStageOceansRun).GameOver();
			return;
		}
		if (_resetTutorial) {
			_resetTutorial = false;
			Reset();
			return;
		}
		float mainCharacterZPosition = MainCharacter.transform.position.z;
		
		// manage main light
		Vector4 characterLightPosition = Vector4.zero;
		characterLightPosition.z = mainCharacterZPosition;
		characterLightPosition.w = 1;
		for (int i = 0 ; i < _fakeLitMaterials.Count ; i++) {
			_fakeLitMaterials[i].SetVector("_LightPosition", characterLightPosition);
		}
		for (int i = 0 ; i < _fakeLitNoLightColorMaterials.Count ; i++) {
			_fakeLitNoLightColorMaterials[i].SetVector("_LightPosition", characterLightPosition);
		}
		
		// Updates the tutorial slow-down factor that CharacterSpeed reads.
		ManageTimeSlower(mainCharacterZPosition);
		// Backgrounds are kept for the z window from _visibilityBehindCharacter behind to
		// _visibilityInFrontOfCharacter ahead of the character.
		_backgroundPools.OnUpdate (mainCharacterZPosition - _visibilityBehindCharacter, mainCharacterZPosition + _visibilityInFrontOfCharacter);
		ManagePatterns();
		
		// Fires lane actions whose z the character has reached and timed actions whose time has
		// come.
		_actionsOnTheLane.Update(Time.deltaTime, mainCharacterZPosition);

		_score.Distance = mainCharacterZPosition;
		_score.RunDuration += Time.deltaTime;
		HighLevelGameFlow.AchievementReachDistanceInLevel(_currentLevelIndex, mainCharacterZPosition);
    }
	void Awake() {
		_instance = this;
	}
	/// <summary>
	/// Reports the quit and the time spent, with the run duration floored to whole seconds.
	/// </summary>
	public void WillQuitNow() {
		HighLevelGameFlow.AnalyticsLevelQuit(_currentLevelIndex, Mathf.FloorToInt(_score.RunDuration));
		HighLevelGameFlow.AnalyticsProgressSpendTimeInLevel(_currentLevelIndex, Mathf.FloorToInt(_score.RunDuration));
	}

	public static InGameStageOceanRun Instance { get { return _instance; } }

	/// <summary>
	/// Adds the configured points for the pickup type; an unknown type is logged and scores 0 but
	/// is still counted.
	/// </summary>
	public void EarnSeaHorse(PickUpItem.EPickUp ePickUp) {
		_numberOfCollectedSeaHorses++;
		int itemScore;
		switch (ePickUp) {
		case PickUpItem.EPickUp.SEA_HORSE:
			itemScore = _score.ScorePerSeaHorse;
			break;
		case PickUpItem.EPickUp.GOLDEN_SEA_HORSE:
			itemScore = _score.ScorePerGoldenSeaHorse;
			break;
		case PickUpItem.EPickUp.MEGA_SEA_HORSE:
			itemScore = _score.ScorePerMegaSeaHorse;
			break;
		default:
			ValbezoDebug.LogError("[Gameplay.Score] No seahorse pick up type : " + ePickUp + ".");
			itemScore = 0;
			break;
		}
		_score.CurrentItemScore += itemScore;
	}
	/// <summary>
	/// Example: base 10 with multiplier 3 adds 30 item points, which CurrentTotalScore then doubles
	/// if the score multiplier is active.
	/// </summary>
	public void EarnJump(int multiplier) {
		_score.CurrentItemScore += _score.BaseScoreForHelper * multiplier;
		ValbezoDebug.Log("[Gameplay.Score] Jump on a helper ( multiplier = " + multiplier  + " ). Total score is " + _score.CurrentTotalScore);
	}
	public void CollectObjective() {
		// CollectObjective returns a count; unlock analytics are sent only when that count is
		// exactly 4.
		if (_currentLevel.CollectObjective() == 4) {
			HighLevelGameFlow.AnalyticsProgressUnlockNextLevel(_currentLevelIndex, Mathf.FloorToInt(_score.RunDuration));
		}
    }
    public void DestroyObstacle() {
		_score.CurrentItemScore += _score.ScorePerDestroyedObject;
    }
    public void CollectScoreMultiplier() {
        _score.MultiplyScore();
    }

	/// <summary>
	/// In the tutorial the run restarts at once through GameOverInTutorial; in a level the game
	/// over waits for the next Update. Death analytics are sent in both cases.
	/// </summary>
	public void CharacterHasBeenKilled() {
		if (_currentLevelIndex < 0) {
			GameOverInTutorial();
		}
		else {
			ValbezoDebug.Log("[Gameplay.Score] Gameover. Total score is " + _score.CurrentTotalScore);
			_gameOver = true;
		}
		HighLevelGameFlow.AnalyticsLevelDied(_currentLevelIndex, Mathf.FloorToInt(_score.RunDuration));
	}
	
	/// <summary>
	/// Flags the boss-fish game over until the eating animation's callback runs BossFishEndEating,
	/// which then ends the game through the parent stage.
	/// </summary>
	public void BossFishGameOver()
	{
		InBossFishGameOver = true;
		_bossFish.OnGameOver(BossFishEndEating);
	}
	
	private void BossFishEndEating()
	{
		InBossFishGameOver = false;
		(ParentStage as CoumpoundInGameStageOceansRun).ReallyGameOver();
	}
	
	/// <summary>
	/// Takes effect on the next Reset, which picks the level or the tutorial from this index.
	/// </summary>
	public void SetLevelIndex(int levelIndex) {
		_currentLevelIndex = levelIndex;
		_useTestLevel = false;
	}
	public void SetUseTestLevel() {
	}
	/// <summary>
	/// Resumes play after a game over: the objective cap is worked out again as in Reset, and the
	/// character continues without patterns or score being reset.
	/// </summary>
	public void Continue() {
		_populationPools.Continue(Mathf.Min(_currentLevel.MaxNumberOfObjectives, 4 - _currentLevel.GetNumberOfObjectivesCollected()));
		_mainCharacter.Continue();
		HighLevelGameFlow.AnalyticsLevelContinueHasBeenUsed();
	}
	/// <summary>
	/// Records the best score on the level clone, sends achievements and analytics, then saves
	/// settings locally and to the server and ignores the server result.
	/// </summary>
	public void GameOver() {
		_currentLevel.SetBestScoreIfActuallyBetter(_score.CurrentTotalScore);
		HighLevelGameFlow.AchievementCollectSeaHorsesInOneGame(_numberOfCollectedSeaHorses);
		HighLevelGameFlow.AnalyticsLevelLost(_currentLevelIndex, Mathf.FloorToInt(_score.RunDuration), _score.CurrentTotalScore);
		HighLevelGameFlow.AnalyticsProgressSpendTimeInLevel(_currentLevelIndex, Mathf.FloorToInt(_score.RunDuration));
		Valbezo.UserSettingsSystem.Instance.Save();
		Valbezo.DistantUserSettingsSystem.Instance.SaveOnServer((Valbezo.EUserSettingsResult res) => {
		});
	}

	/// <summary>
	/// Pool lookups receive the virtual time of the pattern being placed, not the current run time.
	/// </summary>
	public GameObject GetObjectFromPrefab(GameObject prefab) {
		return _populationPools.GetObjectFromPrefab(prefab, _patternVirtualTime);
	}

	/// <summary>
	/// One step per call, chosen by index, with N the pattern pool count. Steps 0 to N-1 start one
	/// pool each and step N starts the three special pools. Step N+1 gathers every sequence from
	/// the level clones and the three tutorial clones. Each later step initializes one sequence,
	/// and the step after the last clears the list and returns true. Example: 5 pools and 10
	/// sequences take 18 calls, the last at index 17.
	/// </summary>
	private bool InitPatternsPools(int index) {
		if (index < PatternPools.Count) {
			Pool pool = PatternPools[index];
			// A missing prefab is logged, but the pool is still started.
			if (pool.Prefab == null) {
				ValbezoDebug.LogError("[InGameStageOceanRun] Pattern at index " + index + " is wrongly configured ( prefab is missing )!");
			}
			pool.Start(gameObject,
			           /*instantiator*/Pool.InstanciateBasicFunction,
			           /*initializer*/(GameObject go) => {
				// Each pooled pattern is initialized and then deactivated, so it stays inactive
				// until handed out.
				go.GetComponent<Pattern>().Init();
				Pool.DeactivateBasicFunction(go);
			},
			           /*activator*/Pool.ActivateBasicFunction,
			           /*deactivator*/Pool.DeactivateBasicFunction);
			return false;
		}
		index -= PatternPools.Count;
		if (index == 0) {
			_patternPoolsManager.starterTorpedoPatternPool.Start(gameObject,
			                                                     /*instantiator*/Pool.InstanciateBasicFunction,
			                                                     /*initializer*/(GameObject go) => {
				go.GetComponent<Pattern>().Init();
				Pool.DeactivateBasicFunction(go);
			},
			                                                     /*activator*/Pool.ActivateBasicFunction,
			                                                     /*deactivator*/Pool.DeactivateBasicFunction);
			_patternPoolsManager.starterDoublerPatternPool.Start(gameObject,
			                                                     /*instantiator*/Pool.InstanciateBasicFunction,
			                                                     /*initializer*/(GameObject go) => {
				go.GetComponent<Pattern>().Init();
				Pool.DeactivateBasicFunction(go);
			},
			                                                     /*activator*/Pool.ActivateBasicFunction,
			                                                     /*deactivator*/Pool.DeactivateBasicFunction);
			_patternPoolsManager.tutorialFreeObjectivePatternPool.Start(gameObject,
			                                                            /*instantiator*/Pool.InstanciateBasicFunction,
			                                                            /*initializer*/(GameObject go) => {
				go.GetComponent<Pattern>().Init();
				Pool.DeactivateBasicFunction(go);
			},
			                                                            /*activator*/Pool.ActivateBasicFunction,
			                                                            /*deactivator*/Pool.DeactivateBasicFunction);
			return false;
		}
		index--;

		if (index == 0) {
			foreach (LevelData l in _levelsInstance) {
				foreach (Sequence s in l.Sequences) {
					_allSequencesForInitialization.Add(s);
				}
			}
			foreach (Sequence s in _tutorialLeftAndRightLevelInstance.Sequences) {
				_allSequencesForInitialization.Add(s);
			}
			foreach (Sequence s in _tutorialJumpLevelInstance.Sequences) {
				_allSequencesForInitialization.Add(s);
			}
			foreach (Sequence s in _tutorialCrouchLevelInstance.Sequences) {
				_allSequencesForInitialization.Add(s);
			}
			return false;
		}
		index--;
		if (index < _allSequencesForInitialization.Count) {
			_allSequencesForInitialization[index].InitAllowedPools(PatternPools);
			return false;
		}
		else {
			_allSequencesForInitialization.Clear();
			return true;
		}
	}
	
	/// <summary>
	/// Places the starter patterns, then adds patterns until the cursor passes the visible window,
	/// updating population as if the character stood at z 0.
	/// </summary>
	private void InitPatterns()
	{
		InitStartersPatterns();
		while (_currentPatternPosition < MainCharacter.transform.position.z + _visibilityInFrontOfCharacter) {
			AddPattern();
			ManageActivePatternsPopulation(0.0f);
		}
	}
	
	/// <summary>
	/// Starter patterns are added only in levels: each owned shop item puts its pattern at the
	/// cursor with no gap and no sequence change. The current sequence's start is then set to the
	/// cursor, which is past any starters.
	/// </summary>
	private void InitStartersPatterns()
	{
		if (_currentLevelIndex >= 0) {
			Valbezo.GameItem item = Valbezo.Shop.Instance.GetGameItem("StarterX2Item");
			if (item != null) {
				if (item.IsOwned) {
					GameObject gameObject = _patternPoolsManager.starterDoublerPatternPool.GetInstance();
					if (gameObject != null) {
						AddPattern(gameObject.GetComponent<Pattern>(), false, false);
					}
					else {
						ValbezoDebug.LogError("[InGameStageOceanRun] starterDoublerPatternPool is empty!");
					}
					HighLevelGameFlow.AnalyticsLevelDoublerIsAvailable();
				}
				else {
					ValbezoDebug.Log("[InGameStageOceanRun] Player has no doubler item. Do not add the specific pattern.");
				}
			}
			else {
				ValbezoDebug.LogError("[InGameStageOceanRun] doublerItem \"StarterX2Item\" does not exist in the shop!");
			}
			Valbezo.GameItem gameItem = Valbezo.Shop.Instance.GetGameItem("StarterSpeedItem");
			if (gameItem != null) {
				if (gameItem.IsOwned) {
					GameObject gameObject = _patternPoolsManager.starterTorpedoPatternPool.GetInstance();
					if (gameObject != null) {
						AddPattern(gameObject.GetComponent<Pattern>(), false, false);
					}
					else {
						ValbezoDebug.LogError("[InGameStageOceanRun] starterTorpedoPatternPool is empty!");
					}
					HighLevelGameFlow.AnalyticsLevelSpeedIsAvailable();
				}
				else {
					ValbezoDebug.Log("[InGameStageOceanRun] Player has no torpedo item. Do not add the specific pattern.");
				}
			}
			else {
				ValbezoDebug.LogError("[InGameStageOceanRun] speedItem \"StarterSpeedItem\" does not exist in the shop!");
			}
		}
		_currentSequence.SetSequenceStart(_currentPatternPosition);
	}

	/// <summary>
	/// Adds at most one pattern per frame, even when the cursor lags further behind the window.
	/// </summary>
	private void ManagePatterns()
	{
		float mainCharacterZPosition = MainCharacter.transform.position.z;
		ManageActivePatternsPopulation(mainCharacterZPosition);
		if (_currentPatternPosition < _visibilityInFrontOfCharacter + mainCharacterZPosition) {
			AddPattern();
		}
	}
	
	/// <summary>
	/// Updates the population window of every placed pattern, then retires at most one: the front
	/// pattern, and only if it reports finished. A finished pattern behind an unfinished one waits
	/// its turn.
	/// </summary>
	private void ManageActivePatternsPopulation(float characterZPosition) {
		if (_activePatterns.Count > 0) {
			foreach (Pattern pattern in _activePatterns) {
				pattern.UpdatePopulation(characterZPosition + _visibilityInFrontOfCharacter, characterZPosition - _visibilityBehindCharacter);
			}
		}
		if (_activePatterns.Count > 0) {
			Pattern oldestPattern = _activePatterns.Peek();
			if (oldestPattern.IsFinished) {
				_activePatterns.Dequeue();
				oldestPattern.FullyUnpopulate();
				oldestPattern.GetComponent<AutoDisposablePooledObject>().AutoDispose();
			}
		}
	}

	/// <summary>
	/// Returns every placed pattern to its pool and rewinds the cursor; Reset sets the virtual time
	/// separately.
	/// </summary>
	private void ResetPatterns() {
		foreach (Pattern pattern in _activePatterns) {
			pattern.FullyUnpopulate();
			pattern.GetComponent<AutoDisposablePooledObject>().AutoDispose();
		}
		_activePatterns.Clear();
		_currentPatternPosition = _patternStartPosition;
	}
	
	private void AddPattern() {
		Pattern newPattern = GetPattern();
		AddPattern(newPattern, true, true);
	}
	/// <summary>
	/// Places a pattern at the cursor, stretches it along z by the pattern speed scale when it
	/// scales with speed, and moves both cursors on by the distance it reports. Example: 40 units
	/// at scale 1.5 and base speed 15 add 40/22.5, about 1.78 seconds. A null pattern is logged and
	/// counted as a 10-unit gap.
	/// </summary>
	private void AddPattern(Pattern newPattern, bool allowChangeSequence, bool addIntervalsBetweenPatterns) {
		if (newPattern != null) {
			_activePatterns.Enqueue(newPattern);
			newPattern.transform.position = new Vector3(0.0f, 0.0f, _currentPatternPosition);
			float patternScale = newPattern.ScaleWithSpeed ? _patternSpeedScale : 1.0f;
			newPattern.transform.localScale = new Vector3(1.0f, 1.0f, patternScale);
			float distance = newPattern.StartPopulating(patternScale, patternScale * _characterBaseSpeed, "Level" + _currentLevelIndex + "/" + _currentSequence.name);
			_currentPatternPosition += distance;
			_patternVirtualTime += distance / (_patternSpeedScale * _characterBaseSpeed);
		}
		else {
			ValbezoDebug.LogError("[Gameplay.Population] null pattern ( either the chosen pool is empty or the sequence has to strong criterias ).");
			_currentPatternPosition += 10.0f;
			_patternVirtualTime += 10.0f / (_patternSpeedScale * _characterBaseSpeed);
		}
		
		// A sequence change replaces the usual pattern interval, because ChangeSequence adds its
		// own start interval.
		if (allowChangeSequence && _currentSequence.HasReachedEndSequence(_currentPatternPosition)) {
			ChangeSequence();
		}
		else if (addIntervalsBetweenPatterns) {
			float patternInterval = _currentSequence.PatternInterval;
			_currentPatternPosition += patternInterval;
			_patternVirtualTime += patternInterval / (_patternSpeedScale * _characterBaseSpeed);
		}
	}
	/// <summary>
	/// Ends the current sequence at the cursor and starts the next. The tutorial handler runs first
	/// because it may swap the level and rewind the index. If the old sequence had the boss fish,
	/// its finish is scheduled at the cursor; if the new one does, the pass animation starts and
	/// the follow is scheduled at that same z.
	/// </summary>
	private void ChangeSequence() {
		HandleChangeSequenceContinuityInTutorial();
		if(_currentSequence != null && _currentSequence.IsBossFishSequence == true)
		{
			_actionsOnTheLane.AddActionOnTheLane(_currentPatternPosition, FinishBossFishSequence);
		}

		_currentSequenceIndexInLevel++;
		_currentSequence = _currentLevel.GetSequence(_currentSequenceIndexInLevel);

		if (_currentSequence.IsBossFishSequence == true)
		{
			_bossFish.StartApparitionPassAnimation(_currentPatternPosition);
			_actionsOnTheLane.AddActionOnTheLane(_currentPatternPosition, BeginBossFishSequence);
		}

		// The pattern speed changes before the start interval is turned into time, so the gap is
		// timed at the new speed.
		ChangeSpeed(_currentSequence.SequenceSpeedRatio);
		_currentSequence.StartSequence(_currentPatternPosition);
		
		float startSequenceInterval = _currentSequence.StartSequenceInterval;
		_currentPatternPosition += startSequenceInterval;
		_patternVirtualTime += startSequenceInterval / (_patternSpeedScale * _characterBaseSpeed);
		_backgroundPools.ChangeBackgroundType(_currentSequence.BackgroundType);
	}
	
	/// <summary>
	/// Null when the sequence allows no pool or the chosen pool has no free instance; AddPattern
	/// treats null as a gap.
	/// </summary>
	private Pattern GetPattern() {
		Pool patternPool = _currentSequence.PickAuthorizedPool();
		if (patternPool == null)
			return null;
		GameObject newPatternGameObject = patternPool.GetInstance();
		if (newPatternGameObject == null)
			return null;
		return newPatternGameObject.GetComponent<Pattern>();
	}
	/// <summary>
	/// The boss-fish camera flag stays set for one second of timed-action time after the boss stops
	/// following.
	/// </summary>
	public void FinishBossFishSequence()
	{
		_bossFishIsActive = false;
		AddTimedAction(1.0f, ()=>{
			_bossFishCamera = false;
		});
		_bossFish.StopFollow();
	}
	
	/// <summary>
	/// Skipped while the character is boosting, so the boss does not follow during that sequence;
	/// the finish action still runs when the sequence ends.
	/// </summary>
	private void BeginBossFishSequence()
	{
		if (MainCharacter.InBoost) {
			ValbezoDebug.Log("[BossFish] Try to follow character, but he is in boost");
			return;
		}
		_bossFishIsActive = true;
		_bossFishCamera = true;
		_bossFish.StartFollow();
	}
	
	/// <summary>
	/// Moves the ratio toward 1 by the lerp factor. Example: ratio 2 with factor 0.5 gives 1.5, and
	/// ratio 0.6 gives 0.8. Patterns use the new value at once; the character uses it from the
	/// cursor's z onward.
	/// </summary>
	private void ChangeSpeed(float newSpeed)
	{
		float speedScale = _mobileSpeedScaleScale;
		float modifiedNewSpeed = Mathf.Lerp(1.0f, newSpeed, speedScale);
		_patternSpeedScale = modifiedNewSpeed;
		AddActionOnTheLane(_currentPatternPosition, () => {
			_characterSpeedScale = modifiedNewSpeed;
		});
	}

	private void ResetSpeed() {
		_patternSpeedScale = _baseSpeedScale;
		_characterSpeedScale = _baseSpeedScale;
	}
	
	
	
	
	
	// Tutorial
	private void HandleChangeSequenceContinuityInTutorial() {
		if (!HighLevelGameFlow.HasFinishedTutorial && _currentSequenceIndexInLevel == 2) {
			if (_currentLevel == _tutorialLeftAndRightLevelInstance) {
				ValbezoDebug.Log("HandleChangeSequenceContinuityInTutorial to _tutorialJumpLevel.");
				_currentLevel = ChooseAndInitTutoLevel(_tutorialJumpLevelInstance);
				_currentSequenceIndexInLevel = -1;
			}
			else if (_currentLevel == _tutorialJumpLevelInstance) {
				ValbezoDebug.Log("HandleChangeSequenceContinuityInTutorial to _tutorialCrouchLevel.");
				_currentLevel = ChooseAndInitTutoLevel(_tutorialCrouchLevelInstance);
				_currentSequenceIndexInLevel = -1;
			}
			else if (_currentLevel == _tutorialCrouchLevelInstance) {
				ValbezoDebug.Log("HandleChangeSequenceContinuityInTutorial to first level.");
				_currentLevel = _levelsInstance[0];
				_currentSequenceIndexInLevel = -1;
				// Entering level 0 places the free-objective pattern at the cursor and resets
				// population with level 0's objective cap.
				AddPattern(_patternPoolsManager.tutorialFreeObjectivePatternPool.GetInstance().GetComponent<Pattern>(), false, false);
				_populationPools.Reset(_currentLevel.PowerUpForbiddenDuration, _currentLevel.PowerUpStartTime,
				                       Mathf.Min(_currentLevel.MaxNumberOfObjectives, 4 - _currentLevel.GetNumberOfObjectivesCollected()), _currentLevel.ObjectiveForbiddenDuration, _currentLevel.ObjectiveStartTime,
				                       _currentLevel.LifeStartTime, _currentLevel.LifeForbiddenDuration);
			}
		}
	}
	private LevelData ChooseAndInitTutoLevel() {
		return ChooseAndInitTutoLevel(null);
	}
	/// <summary>
	/// Picks the first unfinished tutorial stage, or forcedTutoLevel when one is given, and
	/// schedules its lane actions at offsets from the cursor. Example: cursor 20 and a first
	/// slow-motion offset of 50 give a trigger at z 70. After a death, the slow-motion steps are
	/// skipped, the inputs taught so far are enabled and the character is moved to the last
	/// pattern. Logs and returns null when no stage matches.
	/// </summary>
	private LevelData ChooseAndInitTutoLevel(TutoLevel forcedTutoLevel) {
		TutoLevel choosenTutoLevel = null;
		if ((!HighLevelGameFlow.HasFinishedTutorialLeftAndRight && forcedTutoLevel == null) || forcedTutoLevel == _tutorialLeftAndRightLevelInstance) {
			ValbezoDebug.Log ("[InGameStageOceanRun] Launching tuto left and right.");
			choosenTutoLevel = _tutorialLeftAndRightLevelInstance;
			if (_hasJustDiedInTutorial) {
				_mainCharacter.EnableInput(true, true, false, false);
			}
			else {
				// With a forced stage, input is left as the previous stage's finish set it,
				// instead of being disabled here.
				if (forcedTutoLevel == null) {
					_mainCharacter.EnableInput(false, false, false, false);
				}
				// Stored in a local so the lambda fires with the absolute z fixed now; SlowTime
				// uses it as the start of the slow-down.
				float firstSlowMotionBeganPosition = _currentPatternPosition + choosenTutoLevel.firstSlowMotionBeganPosition;
				AddActionOnTheLane(firstSlowMotionBeganPosition, () => {
					OnTriggerShouldDoLeftInput(firstSlowMotionBeganPosition);
				});
				float secondSlowMotionBeganPosition = _currentPatternPosition + choosenTutoLevel.secondSlowMotionBeganPosition;
				AddActionOnTheLane(secondSlowMotionBeganPosition, () => {
					OnTriggerShouldDoRightInput(secondSlowMotionBeganPosition);
				});
				// go
				AddActionOnTheLane(_currentPatternPosition + choosenTutoLevel.positionOfTheLastPattern, () => {
					_mainCharacter.EnableInput(true, true, false, false);
                });
            }
			// end tuto
			AddActionOnTheLane(_currentPatternPosition + choosenTutoLevel.finishPosition, FinishTutorialLeftAndRight);
		}
		else if ((!HighLevelGameFlow.HasFinishedTutorialJump && forcedTutoLevel == null) || forcedTutoLevel == _tutorialJumpLevelInstance) {
			ValbezoDebug.Log ("[InGameStageOceanRun] Launching tuto jump.");
			choosenTutoLevel = _tutorialJumpLevelInstance;
			if (_hasJustDiedInTutorial) {
				_mainCharacter.EnableInput(true, true, true, false);
			}
			else {
				if (forcedTutoLevel == null) {
					_mainCharacter.EnableInput(false, false, false, false);
				}
				float firstSlowMotionBeganPosition = _currentPatternPosition + choosenTutoLevel.firstSlowMotionBeganPosition;
				AddActionOnTheLane(firstSlowMotionBeganPosition, () => {
					OnTriggerShouldDoJumpInput(firstSlowMotionBeganPosition);
				});
				float secondSlowMotionBeganPosition = _currentPatternPosition + choosenTutoLevel.secondSlowMotionBeganPosition;
				AddActionOnTheLane(secondSlowMotionBeganPosition, () => {
					OnTriggerShouldDoJumpInput(secondSlowMotionBeganPosition);
				});
				// go
				AddActionOnTheLane(_currentPatternPosition + choosenTutoLevel.positionOfTheLastPattern, () => {
					_mainCharacter.EnableInput(true, true, true, false);
				});
			}
			// end tuto
			AddActionOnTheLane(_currentPatternPosition + choosenTutoLevel.finishPosition, FinishTutorialJump);
		}
		else if ((!HighLevelGameFlow.HasFinishedTutorialCrouch && forcedTutoLevel == null) || forcedTutoLevel == _tutorialCrouchLevelInstance) {
			ValbezoDebug.Log ("[InGameStageOceanRun] Launching tuto crouch.");
			choosenTutoLevel = _tutorialCrouchLevelInstance;
			if (_hasJustDiedInTutorial) {
				_mainCharacter.EnableInput(true, true, true, true);
			}
			else {
				if (forcedTutoLevel == null) {
					_mainCharacter.EnableInput(false, false, false, false);
				}
				float firstSlowMotionBeganPosition = _currentPatternPosition + choosenTutoLevel.firstSlowMotionBeganPosition;
				AddActionOnTheLane(firstSlowMotionBeganPosition, () => {
					OnTriggerShouldDoCrouchInput(firstSlowMotionBeganPosition);
				});
				float secondSlowMotionBeganPosition = _currentPatternPosition + choosenTutoLevel.secondSlowMotionBeganPosition;
				AddActionOnTheLane(secondSlowMotionBeganPosition, () => {
					OnTriggerShouldDoCrouchInput(secondSlowMotionBeganPosition);
				});
				// go
				AddActionOnTheLane(_currentPatternPosition + choosenTutoLevel.positionOfTheLastPattern, () => {
					_mainCharacter.EnableInput(true, true, true, true);
				});
			}
			// end tuto
			AddActionOnTheLane(_currentPatternPosition + choosenTutoLevel.finishPosition, FinishTutorialCrouch);
		}
		
		if (choosenTutoLevel != null) {
			float characterZPosition = _mainCharacter.transform.position.z, arrowZPosition;
			// A respawn puts the character at the last pattern and shows the retry text, which is
			// hidden again after _retryTextDisplayDistance.
			if (_hasJustDiedInTutorial) {
				characterZPosition = _currentPatternPosition + choosenTutoLevel.positionOfTheLastPattern;
				_mainCharacter.transform.position = new Vector3(0.0f, 0.0f, characterZPosition);
				_hasJustDiedInTutorial = false;
				HUDInGameStage.Instance.HideAllTutorialArrows();
				HUDInGameStage.Instance.WhiteFlash();
				HUDInGameStage.Instance.DisplayTutorialArrow(ETutoArrow.RETRY_TEXT, true);
				AddActionOnTheLane(characterZPosition + _retryTextDisplayDistance, ()=> {
					HUDInGameStage.Instance.DisplayTutorialArrow(ETutoArrow.RETRY_TEXT, false);
				});
			}
			// Arrows behind the character's current z are skipped, so after a respawn only the
			// arrows still ahead are shown.
			foreach (TutoLevel.ArrowDisplay arrowDisplay in choosenTutoLevel._arrows) {
				arrowZPosition = _currentPatternPosition + arrowDisplay.distance;
				if (arrowZPosition >= characterZPosition) {
					// Copied for each iteration so each pair of lambdas keeps its own arrow.
					ETutoArrow eArrow = arrowDisplay.arrow;
					AddActionOnTheLane(arrowZPosition, () => {
						HUDInGameStage.Instance.DisplayTutorialArrow(eArrow, true);
					});
					AddActionOnTheLane(arrowZPosition + arrowDisplay.displayedDistance, () => {
						HUDInGameStage.Instance.DisplayTutorialArrow(eArrow, false);
					});
				}
			}
			return choosenTutoLevel;
		}
		else {
			ValbezoDebug.LogError("[InGameStageOceanRun] ChooseTutoLevel(). Should not be here.");
			return null;
		}
	}
	
	// Left & Right Tuto
	private void OnTriggerShouldDoLeftInput(float baseDistance) {
		SlowTime(baseDistance);
		_mainCharacter.EnableInput(true, false, false, false);
		_mainCharacter.onSwitchLeft += OnSwitchLeft;
	}
	private void OnSwitchLeft() {
		_mainCharacter.onSwitchLeft -= OnSwitchLeft;
		_stoppingTime = false;
		_mainCharacter.EnableInput(false, false, false, false);
	}
	private void OnTriggerShouldDoRightInput(float baseDistance) {
		SlowTime(baseDistance);
		_mainCharacter.EnableInput(false, true, false, false);
		_mainCharacter.onSwitchRight += OnSwitchRight;
	}
	private void OnSwitchRight() {
		_mainCharacter.onSwitchRight -= OnSwitchRight;
		_stoppingTime = false;
		_mainCharacter.EnableInput(false, false, false, false);
	}
	/// <summary>
	/// The run duration restarts so the next tutorial stage's analytics count only its own time.
	/// </summary>
	private void FinishTutorialLeftAndRight() {
		HighLevelGameFlow.AnalyticsProgressFinishTutorial(0, Mathf.FloorToInt(_score.RunDuration));
		_score.RunDuration = 0.0f;
		HighLevelGameFlow.HasFinishedTutorialLeftAndRight = true;
		ValbezoDebug.Log ("[InGameStageOceanRun] Finish tutorial left and right!");
		_mainCharacter.EnableInput(false, false, false, false);
	}

	// Jump Tuto
	private void OnTriggerShouldDoJumpInput(float baseDistance) {
		SlowTime(baseDistance);
		_mainCharacter.EnableInput(false, false, true, false);
		_mainCharacter.onJump += OnJump;
	}
	private void OnJump() {
		_mainCharacter.onJump -= OnJump;
		_stoppingTime = false;
		_mainCharacter.EnableInput(false, false, false, false);
	}
	private void FinishTutorialJump() {
		HighLevelGameFlow.AnalyticsProgressFinishTutorial(1, Mathf.FloorToInt(_score.RunDuration));
		_score.RunDuration = 0.0f;
		HighLevelGameFlow.HasFinishedTutorialJump = true;
		ValbezoDebug.Log ("[InGameStageOceanRun] Finish tutorial jump!");
		_mainCharacter.EnableInput(false, false, false, false);
	}
	
	// Crouch Tuto
	private void OnTriggerShouldDoCrouchInput(float baseDistance) {
		SlowTime(baseDistance);
		_mainCharacter.EnableInput(false, false, false, true);
		_mainCharacter.onCrouch += OnCrouch;
	}
	private void OnCrouch() {
		_mainCharacter.onCrouch -= OnCrouch;
		_stoppingTime = false;
		_mainCharacter.EnableInput(false, false, false, false);
	}
	/// <summary>
	/// Pauses under the end-of-tutorial popup, whose continue action resumes play; the level index
	/// becomes 0 so the rest of the run scores as level 0.
	/// </summary>
	private void FinishTutorialCrouch() {
		ValbezoDebug.Log ("[InGameStageOceanRun] Finish tutorial crouch!");
		HighLevelGameFlow.AnalyticsProgressFinishTutorial(2, Mathf.FloorToInt(_score.RunDuration));
		_score.RunDuration = 0.0f;
		HighLevelGameFlow.HasFinishedTutorialCrouch = true;
		HUDInGameStage.Instance.FinishTutorial();
		if (_endTutorialPopup != null) {
			Pause();
			// Title, Desc, Continure
			NotificationsManager.AskForPopup(_endTutorialPopup, new object[] { "Menu_EndTutorial_Title", "Menu_EndTutorial_Desc", new Action(Resume) });
		}
		else {
			ValbezoDebug.LogError ("[InGameStageOceanRun] _endTutorialPopup is null!");
		}
		SetLevelIndex(0);
	}
	/// <summary>
	/// Marks every tutorial stage as done and removes any pending input handlers; removing a
	/// handler that is not subscribed does nothing in C#. The restart happens on the next Update,
	/// and with index 0 Reset takes the level path.
	/// </summary>
	public void SkipTutorial() {
		HighLevelGameFlow.AnalyticsProgressSkipTutorial();
		HighLevelGameFlow.HasFinishedTutorialLeftAndRight = true;
		HighLevelGameFlow.HasFinishedTutorialJump = true;
		HighLevelGameFlow.HasFinishedTutorialCrouch = true;
		SetLevelIndex (0);
		_mainCharacter.EnableInput(true, true, true, true);
		_mainCharacter.onSwitchRight -= OnSwitchRight;
		_mainCharacter.onSwitchLeft -= OnSwitchLeft;
		_mainCharacter.onJump -= OnJump;
		_mainCharacter.onCrouch -= OnCrouch;
		_resetTutorial = true;
		_stoppingTime = false;
		HUDInGameStage.Instance.FinishTutorial();
	}
	
	/// <summary>
	/// Set by a tutorial death and cleared by ChooseAndInitTutoLevel during the Reset that follows.
	/// </summary>
	private bool _hasJustDiedInTutorial = false;
	private void GameOverInTutorial() {
		HighLevelGameFlow.AnalyticsProgressDiedInTutorial();
		_hasJustDiedInTutorial = true;
		Reset();
	}

	private float _startStopTimeDistance;
	private bool _stoppingTime;
	/// <summary>
	/// Records the z where the slow-down begins; ManageTimeSlower reads it each frame until an
	/// input handler clears _stoppingTime.
	/// </summary>
	private void SlowTime(float baseDistance) {
		ValbezoDebug.Log("[InGameStageOceanRun] slowMotion!");
		_stoppingTime = true;
		_startStopTimeDistance = baseDistance;
	}
	/// <summary>
	/// Linear ramp from 1 at the start z to 0 after _distanceToStopTime. Example: start 70 and
	/// distance 23 give 0.5 at z 81.5 and 0 from z 93 on, so the character stops until the input is
	/// made; before the start z the clamp holds it at 1.
	/// </summary>
	private void ManageTimeSlower(float characterZPosition) {
		if (_stoppingTime) {
			_characterTutorialSpeedScale = Mathf.Clamp01(-characterZPosition / _distanceToStopTime + 1 + _startStopTimeDistance / _distanceToStopTime);
		}
		else {
			_characterTutorialSpeedScale = 1.0f;
		}
	}
	/// <summary>
	/// Tutorial HUD prompts, scheduled per stage from its arrow list; RETRY_TEXT is also shown
	/// after a tutorial respawn.
	/// </summary>
	public enum ETutoArrow {
		LEFT,
		RIGHT,
		UP,
		DOWN,
		GOOD_TEXT,
		RETRY_TEXT,
	}
}
