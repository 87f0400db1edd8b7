/*
 * Drives the in-run HUD: score and target-score display, a short white flash, a queue of sliding
 * notifications, and tutorial arrows with a skip button. Awake publishes the instance through the
 * static Instance. Every frame, Update refreshes score, flash and notifications from
 * InGameStageOceanRun.Instance. OnEnterStage hides and resets every element, and StartGame clears
 * cached score values so the next Update rewrites the labels. The SafeActivate helpers tolerate
 * unassigned elements. The bool fields beside elements remember each element's last state, so an
 * element is toggled only when that state changes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class HUDInGameStage : MenuStage
{
	/// <summary>
	/// Set by Awake, so Instance returns whichever HUD woke last, and null before any has woken.
	/// </summary>
	private static HUDInGameStage _instance = null;
	public static HUDInGameStage Instance
	{
		get
		{
			return _instance;
		}
	}

	private void Awake()
	{
		_instance = this;
	}

	[SerializeField] private UILabel     _scoreLabel           = null;
	/// <summary>
	/// Last value written to _scoreLabel; -1 forces a rewrite on the next Update.
	/// </summary>
	private         int       _scoreNumber          = -1;
	[SerializeField] private GameObject  _scoreBackground      = null;

	[SerializeField] private UILabel     _bestScoreLabel       = null;
	private         int       _bestScoreNumber      = -1;
	/// <summary>
	/// Each ...Activated flag mirrors the last state set through SafeActivateIfNecessary for the
	/// element beside it. It must be reset whenever that element is toggled directly, as InitScore
	/// does.
	/// </summary>
	private         bool      _bestScoreLabelActivated     = false;
	[SerializeField] private GameObject  _bestScoreBackground  = null;
	private         bool      _bestScoreBackgroundActivated = false;
	[SerializeField] private UISprite    _bestScoreStar        = null;
	private         bool      _bestScoreStarActivated = false;
	[SerializeField] private UISprite    _bestScoreTrophy      = null;
	private         bool      _bestScoreTrophyActivated = false;
	[SerializeField] private GameObject  _scoreMultiplier      = null;
	private         bool      _scoreMultiplierActivated = false;

	[SerializeField] private Color          _bronzeColor          = new Color(183f / 255f, 78f / 255f, 73f / 255f);
	[SerializeField] private Color          _silverColor          = new Color(163f / 255f, 163f / 255f, 163f / 255f);
	[SerializeField] private Color          _goldColor            = new Color(248f / 255f, 192f / 255f, 35f / 255f);

	/// <summary>
	/// Score from the previous frame; the gain against it picks which gain effect plays.
	/// </summary>
	private int               _oldScoreValue = 0;
	[SerializeField]
	private SimpleFx          _smallScoreGainFx = null;
	[SerializeField]
	private SimpleFx          _mediumScoreGainFx = null;
	[SerializeField]
	private SimpleFx          _bigScoreGainFx = null;

	/// <summary>
	/// Score position from the previous frame; leaving a below-medal position triggers that medal's
	/// notification.
	/// </summary>
	private InGameStageOceanRun.EScorePosition _previousScorePosition;

	[SerializeField] private UISprite _whiteFlash = null;
	[SerializeField] private float _whiteFlashTimeThreshold = 0.2f;
	/// <summary>
	/// Seconds since WhiteFlash was called; negative means no flash has started.
	/// </summary>
	private float _whiteFlashTimer = -1.0f;
	
	
	[SerializeField] private GameObject _lifeNotification = null;
	[SerializeField] private UILabel _lifeNumberNotification = null;	
	[SerializeField] private GameObject _starterDoublerNotification = null;	
	[SerializeField] private GameObject _starterSpeedNotification = null;	

	[SerializeField] private GameObject _bronzeStarNotification = null;
	[SerializeField] private GameObject _silverStarNotification = null;
	[SerializeField] private GameObject _goldStarNotification = null;

	[SerializeField] private GameObject _puzzleNotification = null;
	[SerializeField] private UILabel _puzzleLabel = null;

	/// <summary>
	/// Notification currently sliding or held. When it is null, UpdateNotifications takes the next
	/// one from _nextNotifications.
	/// </summary>
	private GameObject _currentNotification;
	[SerializeField]
	private Vector3 _basePosition = Vector3.zero;
	[SerializeField]
	private Vector3 _displayPosition = Vector3.down * 50;
	[SerializeField]
	private float _transitionTime = 0.5f;
	[SerializeField]
	private float _displayTime = 2;
	/// <summary>
	/// Seconds since _currentNotification started; UpdateNotifications splits this into slide-in,
	/// hold and slide-out ranges.
	/// </summary>
	private float _currentNotificationTimer = -1;
	/// <summary>
	/// First-in first-out queue of notifications waiting to show; the same object may be queued
	/// more than once.
	/// </summary>
	private LinkedList<GameObject> _nextNotifications = new LinkedList<GameObject>();

	[SerializeField] private GameObject _tutorialLeftArrow = null;
	[SerializeField] private GameObject _tutorialRightArrow = null;
	[SerializeField] private GameObject _tutorialUpArrow = null;
	[SerializeField] private GameObject _tutorialDownArrow = null;
	[SerializeField] private GameObject _tutorialGoodText = null;
	[SerializeField] private GameObject _tutorialRetryText = null;
	[SerializeField] private GameObject _tutorialSkipButton = null;
	[SerializeField] private YesNoPopup _tutorialSkipPopup = null;

	public enum ENotification
	{
		GAIN_LIFE,
		USE_STARTER_DOUBLER,
		USE_STARTER_SPEED,
		BRONZE_STAR,
		SILVER_STAR,
		GOLD_STAR,
		GAIN_PUZZLE,
	};

	void Update()
	{
		UpdateScore();
		UpdateWhiteFlash();
		UpdateNotifications();
	}

	protected override void OnEnterStage()
	{
		base.OnEnterStage();
		
		InitScore();
		InitTutorial();
		InitWhiteFlash();
		InitNotifications();
	}
	
	/// <summary>
	/// With TUTORIAL as the previous position, the first change away from it raises no medal
	/// notification.
	/// </summary>
	public void StartGame()
	{
		_previousScorePosition = InGameStageOceanRun.EScorePosition.TUTORIAL;
		_bestScoreNumber = -1;
		_scoreNumber = -1;
	}

	static private void SafeActivate(GameObject go, bool active)
	{
		if (go != null)
			NGUITools.SetActive(go, active);
	}
	
	static private void SafeActivate(Component comp, bool active)
	{
		if (comp != null)
			NGUITools.SetActive(comp.gameObject, active);
	}

	/// <summary>
	/// Toggles only when the requested state differs from the cached flag, then records it; a stale
	/// flag leaves the object untouched.
	/// </summary>
	static private void SafeActivateIfNecessary(ref bool wasActivated, GameObject go, bool active)
	{
		if (wasActivated != active)
		{
			SafeActivate(go, active);
			wasActivated = active;
		}
	}
	
	static private void SafeActivateIfNecessary(ref bool wasActivated, Component comp, bool active)
	{
		if (wasActivated != active)
		{
			SafeActivate(comp, active);
			wasActivated = active;
		}
	}	

	private void OnPauseClick()
	{
		PausableStage _pausable = ParentStage as PausableStage;

		_pausable.Pause();
	}

	/// <summary>
	/// The run is paused before the popup. The first callback skips the tutorial, and both
	/// callbacks resume the run, so it never stays paused after an answer.
	/// </summary>
	private void OnSkipTutorialClick()
	{
		if (_tutorialSkipPopup == null)
		{
			ValbezoDebug.LogError("[HUDInGameStage] _skipTutorialPopup is null!");
			return;
		}
		InGameStageOceanRun.Instance.Pause();
		NotificationsManager.AskForPopup(_tutorialSkipPopup,
		                                 new object[]
		                                 {
		                                 	"Menu_SkipTutorial_Title",
		                                 	"Menu_SkipTutorial_Desc",
		                                 	(Action)(() =>
		                                 	{
		                                 		InGameStageOceanRun.Instance.SkipTutorial();
		                                 		InGameStageOceanRun.Instance.Resume();
		                                 	}),
		                                 	(Action)(() =>
		                                 	{
		                                 		InGameStageOceanRun.Instance.Resume();
		                                 	})
		                                 },
		                                 false);
	}

	/// <summary>
	/// Resets the label to 0 and hides every target-score element, clearing each cache flag to
	/// match.
	/// </summary>
	private void InitScore()
	{
		if (_scoreLabel != null)
		{
			_scoreLabel.text = "0";
		}
		
		SafeActivate(_bestScoreLabel, false);
		_bestScoreLabelActivated = false;

		SafeActivate(_bestScoreBackground, false);
		_bestScoreBackgroundActivated = false;

		SafeActivate(_bestScoreStar, false);
		_bestScoreStarActivated = false;
		
		SafeActivate(_bestScoreTrophy, false);
		_bestScoreTrophyActivated = false;
		
		SafeActivate(_scoreMultiplier, false);
		_scoreMultiplierActivated = false;
	}

	private void UpdateScore()
	{
		InGameStageOceanRun _igs = InGameStageOceanRun.Instance;
		InGameStageOceanRun.CurrentScoreInfo _info = _igs.CurrentScore;

		if (_scoreLabel != null)
		{
			if (_scoreNumber != _info.currentScore)
			{
				_scoreLabel.text = _info.currentScore.ToString();
				_scoreNumber = _info.currentScore;
			}

			// Gain effects play only when all three are assigned, and only the largest tier
			// reached this frame starts.
			if (_smallScoreGainFx != null && _mediumScoreGainFx != null && _bigScoreGainFx != null)
			{
				// A gain of 500 or more in one frame always restarts the big effect; for example,
				// 1000 to 1600 stops all three and starts big.
				if (_info.currentScore >= (_oldScoreValue + 500))
				{
					_smallScoreGainFx.StopImmediate();
					_mediumScoreGainFx.StopImmediate();
					_bigScoreGainFx.StopImmediate();
					_bigScoreGainFx.StartFx();
				}
				else if (_info.currentScore >= (_oldScoreValue + 100) && !_bigScoreGainFx.Playing)
				{
					_smallScoreGainFx.StopImmediate();
					_mediumScoreGainFx.StopImmediate();
					_mediumScoreGainFx.StartFx();
				}
				else if (_info.currentScore >= (_oldScoreValue + 20) && !_bigScoreGainFx.Playing && !_mediumScoreGainFx.Playing)
				{
					_smallScoreGainFx.StopImmediate();
					_smallScoreGainFx.StartFx();
				}
			}

			// Updated every frame, so gains are measured per frame and never accumulated.
			_oldScoreValue = _info.currentScore;
		}

		bool _bTutorial = _info.scorePosition == InGameStageOceanRun.EScorePosition.TUTORIAL;

		// The notification depends on the position being left: leaving LESS_THAN_BRONZE shows the
		// bronze star, and so on for silver and gold. Other transitions show nothing.
		if (_info.scorePosition != _previousScorePosition)
		{
			switch (_previousScorePosition)
			{
				case InGameStageOceanRun.EScorePosition.LESS_THAN_BRONZE:
					DisplayNotification(ENotification.BRONZE_STAR);
					break;

				case InGameStageOceanRun.EScorePosition.LESS_THAN_SILVER:
					DisplayNotification(ENotification.SILVER_STAR);
					break;

				case InGameStageOceanRun.EScorePosition.LESS_THAN_GOLD:
					DisplayNotification(ENotification.GOLD_STAR);
					break;
			}

			_previousScorePosition = _info.scorePosition;
		}

		Color _color = GetColorFromScorePosition(_info.scorePosition);

		// Target-score background and label are hidden only during the tutorial.
		SafeActivateIfNecessary(ref _bestScoreBackgroundActivated, _bestScoreBackground, !_bTutorial);
		SafeActivateIfNecessary(ref _bestScoreLabelActivated, _bestScoreLabel, !_bTutorial);
		// Label text is rewritten only when the target changes, but its color is set every frame.
		if (_bestScoreLabel != null && _bestScoreLabelActivated)
		{
			if (_bestScoreNumber != _info.targetedScore)
			{
				_bestScoreLabel.text = _info.targetedScore.ToString();
                _bestScoreNumber = _info.targetedScore;
			}
			_bestScoreLabel.color = _color;
		}

		// The star shows outside the tutorial for positions ordered at or before LESS_THAN_GOLD in
		// the enum; the trophy below shows for positions ordered after it.
		SafeActivateIfNecessary(ref _bestScoreStarActivated, _bestScoreStar, !_bTutorial && _info.scorePosition <= InGameStageOceanRun.EScorePosition.LESS_THAN_GOLD);
		if (_bestScoreStar != null && _bestScoreStarActivated)
		{
			_bestScoreStar.color = _color;
		}		

		SafeActivateIfNecessary(ref _bestScoreTrophyActivated, _bestScoreTrophy, _info.scorePosition > InGameStageOceanRun.EScorePosition.LESS_THAN_GOLD);
		if (_bestScoreTrophy != null && _bestScoreTrophyActivated)
		{
			_bestScoreTrophy.color = _color;
		}
		
		SafeActivateIfNecessary(ref _scoreMultiplierActivated, _scoreMultiplier, _info.hasMultiplier);
	}

	/// <summary>
	/// Maps a position to a medal color. LESS_THAN_BRONZE gives bronze, silver or
	/// previous-high-score gives silver, and gold or above-high-score gives gold. Tutorial and any
	/// other value give black.
	/// </summary>
	private Color GetColorFromScorePosition(InGameStageOceanRun.EScorePosition eScorePosition)
	{
		Color _color;
		switch (eScorePosition)
		{
			case InGameStageOceanRun.EScorePosition.LESS_THAN_BRONZE:
				_color = _bronzeColor;
				break;
				
			case InGameStageOceanRun.EScorePosition.LESS_THAN_SILVER:
			case InGameStageOceanRun.EScorePosition.LESS_THAN_PREVIOUS_HIGH_SCORE:
				_color = _silverColor;
				break;
				
			case InGameStageOceanRun.EScorePosition.LESS_THAN_GOLD:
			case InGameStageOceanRun.EScorePosition.ABOVE_PREVIOUS_HIGH_SCORE:
				_color = _goldColor;
				break;
			case InGameStageOceanRun.EScorePosition.TUTORIAL:
			default:
				_color = Color.black;
				break;
		}

		return _color;
	}

	/// <summary>
	/// Restarts the flash at full opacity; UpdateWhiteFlash fades it out and hides it.
	/// </summary>
	public void WhiteFlash()
	{
		_whiteFlashTimer = 0;
		SafeActivate(_whiteFlash, true);
	}
	
	private void InitWhiteFlash()
	{
		SafeActivate(_whiteFlash, false);
	}
	
	private void UpdateWhiteFlash()
	{
		if (_whiteFlashTimer >= 0)
		{
			_whiteFlashTimer += Time.deltaTime;
			if (_whiteFlashTimer > _whiteFlashTimeThreshold)
			{
				SafeActivate(_whiteFlash, false);
			}
			else if (_whiteFlash != null)
			{
				// Linear fade: with a 0.2s threshold, 0.05s in gives alpha 0.75; past the
				// threshold the flash is hidden.
				_whiteFlash.alpha = 1.0f - (_whiteFlashTimer / _whiteFlashTimeThreshold);
			}
		}
	}

	/// <summary>
	/// Queues the notification object and starts its tweeners at once. UpdateNotifications then
	/// shows queued objects one at a time.
	/// </summary>
	public void DisplayNotification(ENotification notification)
	{
		GameObject _go = null;
		switch (notification)
		{
			case ENotification.GAIN_LIFE:
				_go = _lifeNotification;
				// Shows current over maximum lives, for example 3/5.
				_lifeNumberNotification.text = HighLevelGameFlow.GetCurrentLivesInfo().numberOfLives + "/" + HighLevelGameFlow.GetCurrentLivesInfo().maxNumberOfLives;
				// Tweeners are stopped before being relaunched below, so a repeated notification
				// restarts its effect.
				StopTweener(_go);
				break;
				
			case ENotification.USE_STARTER_DOUBLER:
				_go = _starterDoublerNotification;
				StopTweener(_go);
				break;
				
			case ENotification.USE_STARTER_SPEED:
				_go = _starterSpeedNotification;
				StopTweener(_go);
				break;

			case ENotification.BRONZE_STAR:
				_go = _bronzeStarNotification;
				StopTweener(_go);
				break;
				
			case ENotification.SILVER_STAR:
				_go = _silverStarNotification;
				StopTweener(_go);
				break;
				
			case ENotification.GOLD_STAR:
				_go = _goldStarNotification;
				StopTweener(_go);
				break;				

			case ENotification.GAIN_PUZZLE:
				_go = _puzzleNotification;
				StopTweener(_go);
				break;

			// An unknown value only logs; nothing is queued.
			default:
				ValbezoDebug.LogError("[HUDInGameStage] Should not be here : unknown notification.");
				break;
		}
		
		if (_go != null)
		{
			_nextNotifications.AddLast(_go);
		}

		if (_go != null)
		{
			StartTweener(_go);
		}
	}
	
	private void InitNotifications()
	{
		SafeActivate(_lifeNotification, false);
		SafeActivate(_starterDoublerNotification, false);
		SafeActivate(_starterSpeedNotification, false);
		SafeActivate(_bronzeStarNotification, false);
		SafeActivate(_silverStarNotification, false);
		SafeActivate(_goldStarNotification, false);
		SafeActivate(_puzzleNotification, false);
	}
	
	private void UpdateNotifications()
	{
		// Example timeline with _transitionTime 0.5 and _displayTime 2: slide in over 0 to 0.5s,
		// hold until 2.5s, slide back until 3.0s, then hide. The hide test comes before the
		// slide-out test because a timer of 3.0 passes both.
		if (_currentNotification != null)
		{
			_currentNotificationTimer += Time.deltaTime;
			if (_currentNotificationTimer <= _transitionTime)
			{
				_currentNotification.transform.localPosition = Vector3.Lerp(_basePosition, _displayPosition, _currentNotificationTimer / _transitionTime);
			}
			else if (_currentNotificationTimer >= _transitionTime * 2 + _displayTime)
			{
				SafeActivate(_currentNotification, false);
				_currentNotification = null;
			}
			else if (_currentNotificationTimer >= _transitionTime + _displayTime)
			{
				// Fraction of the slide-out elapsed; at 2.75s in the example above it is 0.5.
				_currentNotification.transform.localPosition = Vector3.Lerp(_displayPosition, _basePosition, (_currentNotificationTimer - _transitionTime - _displayTime) / _transitionTime);
			}
			else
			{
				_currentNotification.transform.localPosition = _displayPosition;
			}
		}
		else
		{
			if (_nextNotifications.Count > 0)
			{
				// Dequeues the oldest entry and starts its timeline at the base position.
				_currentNotification = _nextNotifications.First.Value;
				_nextNotifications.RemoveFirst();
				_currentNotificationTimer = 0;
				if (_currentNotification != null)
				{
					_currentNotification.transform.localPosition = _basePosition;
					// Puzzle text is filled when the notification shows, not when it is queued, as
					// objectives collected for the current level out of 4.
					if (_currentNotification == _puzzleNotification && _puzzleLabel != null)
					{
                        int level = InGameStageOceanRun.Instance.CurrentLevelIndex;
                        int objectivesCollected = HighLevelGameFlow.GetNumberOfObjectivesCollected(level);
						_puzzleLabel.text = objectivesCollected + "/4";
					}
				}
				SafeActivate(_currentNotification, true);
			}
		}
	}

	/// <summary>
	/// Shows or hides one tutorial element. Enabling also restarts its tweeners; disabling leaves
	/// them alone, and an unlisted value changes nothing.
	/// </summary>
	public void DisplayTutorialArrow(InGameStageOceanRun.ETutoArrow arrow, bool enable)
	{
		GameObject _go = null;
		switch (arrow)
		{
			case InGameStageOceanRun.ETutoArrow.LEFT:
				SafeActivate(_tutorialLeftArrow, enable);
				_go = _tutorialLeftArrow;
		 		break;

			case InGameStageOceanRun.ETutoArrow.RIGHT:
				SafeActivate(_tutorialRightArrow, enable);
				_go = _tutorialRightArrow;
		 		break;

			case InGameStageOceanRun.ETutoArrow.UP:
				SafeActivate(_tutorialUpArrow, enable);
				_go = _tutorialUpArrow;
		 		break;

			case InGameStageOceanRun.ETutoArrow.DOWN:
				SafeActivate(_tutorialDownArrow, enable);
				_go = _tutorialDownArrow;
		 		break;

			case InGameStageOceanRun.ETutoArrow.GOOD_TEXT:
				SafeActivate(_tutorialGoodText, enable);
				_go = _tutorialGoodText;
		 		break;

			case InGameStageOceanRun.ETutoArrow.RETRY_TEXT:
				SafeActivate(_tutorialRetryText, enable);
				_go = _tutorialRetryText;
		 		break;
		}

		if (enable && _go != null)
		{
			StartTutorialAnimation(_go);
		}
	}

	private static void StartTutorialAnimation(GameObject go)
	{
		// Each UITweener on the object is enabled, rewound and played forward, so repeated calls
		// replay the animation from the start.
		UITweener[] tweeners = go.GetComponents<UITweener>();
		foreach (UITweener tweener in tweeners)
		{
			tweener.enabled = true;
			tweener.ResetToBeginning();
			tweener.PlayForward();
		}
	}

	private void InitTutorial()
	{
		// The skip button shows only while the tutorial is unfinished.
		SafeActivate(_tutorialSkipButton, !HighLevelGameFlow.HasFinishedTutorial);
		HideAllTutorialArrows();
	}

	public void HideAllTutorialArrows()
	{
		SafeActivate(_tutorialLeftArrow, false);
		SafeActivate(_tutorialRightArrow, false);
		SafeActivate(_tutorialUpArrow, false);
		SafeActivate(_tutorialDownArrow, false);
		SafeActivate(_tutorialGoodText, false);
		SafeActivate(_tutorialRetryText, false);
	}

	/// <summary>
	/// Hides the skip button together with every tutorial element.
	/// </summary>
	public void FinishTutorial()
	{
		SafeActivate(_tutorialSkipButton, false);
		HideAllTutorialArrows();
	}


	/// <summary>
	/// Both tweener helpers act only on a ManageTweenerEffect on the object itself and do nothing
	/// if there is none.
	/// </summary>
	private static void StartTweener(GameObject go)
	{
		ManageTweenerEffect _m = go.GetComponent<ManageTweenerEffect>();
		if (_m != null)
		{
			_m.LaunchTweeners();
		}
	}

	private static void StopTweener(GameObject go)
	{
		ManageTweenerEffect _m = go.GetComponent<ManageTweenerEffect>();
		if (_m != null)
		{
			_m.StopAllTweeners();
		}
	}
}
