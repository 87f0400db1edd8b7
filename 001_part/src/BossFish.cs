/*
 * Drives the boss fish through three motions chosen in UpdateTransform: a scripted pass across the
 * lane as the character nears a pattern position, a follow mode trailing the character, and a
 * game-over move forward to eat it. StopFollow plays the disappear clip, and Update hides the
 * object once that clip ends. In a game over, OnGameOver sets MoveToFeed. On reaching the eat
 * point, EatCharacter switches to Eating and UpdateEating fires the character's eat animation
 * after a delay. When the clip ends, the stored callback runs. Init must run first, because every
 * motion reads the character.
 */
using UnityEngine;

public class BossFish : MonoBehaviour
{
	private enum EatingState
	{ 
		Idle,
		MoveToFeed,
		Eating
	}
	[SerializeField]
	private UnityEngine.Animation _animation;
	[SerializeField]
	private Vector3 _baseOffsetFromCharacter = Vector3.zero;
	[SerializeField]
	private float _startSequenceZOffsetFromCharacter = 15.0f;
	[SerializeField]
	private float _offsetFromCharacterSpeed = 0.5f;
	/// <summary>
	/// Follow factor in 0..1: at 1 the fish sits the full start offset behind the character, at 0
	/// it sits at the base offset.
	/// </summary>
	private float _offsetFromCharacter = 1.0f;
	[SerializeField]
	private float _xMovementSmoothFactor = 0.8f;
	private float _yMovementSmoothFactor = 0.8f;
	private Vector3 _previousPosition = Vector3.zero;
	private string[] _idleAnim = new string[]{"Anim_Idle", "Anim_Attack"};
	private string _disapearAnim = "Anim_Die";
	/// <summary>
	/// Eating plays the same clip name as disappearing.
	/// </summary>
	private string _eatingAnim = "Anim_Die";
	[SerializeField]
	private SimpleFx _disappearFX;
	[SerializeField]
	private AudioClip _soundBossFishAppear;
	[SerializeField]
	private AudioClip _soundBossFishFailed;
	private float _xVelocity;
	private float _yVelocity;
	private MainCharacterOceanRun _mainCharacter;
	private bool _stopping;
	
	private bool _apparitionPass;
	private float _apparitionPassDuration;
	private float _apparitionPassDistance;
	private float _apparitionPassEnd;
	private float _apparitionStartZ;
	private float _apparitionEndZ;
	private float _bossFishEndOffset = -10.0f;
	private float _bossFishStartOffset = 40.0f;
	private float _apparitionMinX;
	
	[SerializeField]
	private AudioClip _eatPlayerSound;
	[SerializeField]
	private AnimationCurve _apparitionX;
	[SerializeField]
	private AnimationCurve _apparitionY;
	
	[SerializeField]
	private Vector3 _eatPosition = Vector3.zero;
	
	[SerializeField]
	private float _eatDelayFromAnimationStart = 1.0f;
	/// <summary>
	/// A negative value means no eat trigger is pending; EatCharacter sets it to 0 to start
	/// counting.
	/// </summary>
	private float _eatTimer = -1;
	
	[SerializeField]
	private float _eatingSpeed = 4.0f;
	
	private EatingState _eatingState = EatingState.Idle;
	
	private System.Action _endEatingCallback;
	
	private bool _playPassAnim;
	
	public void Init(MainCharacterOceanRun mainCharacter)
	{
		_mainCharacter = mainCharacter;
		Reset();
	}
	
	public void Reset()
	{
		gameObject.SetActive(false);
		_apparitionPass = false;
		_offsetFromCharacter = 1;
	}
	
	/// <summary>
	/// Example: patternPosition 100 gives a pass end of 70, a start z of 110 and an end z of 60.
	/// With the character at z 20 and speed 10, the distance is 50 and the duration 5 seconds. The
	/// whole pass is skipped while the character is boosting.
	/// </summary>
	public void StartApparitionPassAnimation(float patternPosition)
	{
		if (_mainCharacter.InBoost)
		{
			ValbezoDebug.Log("[BossFish] Start apparition, but the character is in boost");
			return;
		}
		_eatingState = EatingState.Idle;
		gameObject.SetActive(true);
		_stopping = false;
		_apparitionPass = true;
		
		_apparitionPassEnd = patternPosition - 30.0f;
		_apparitionStartZ = _apparitionPassEnd + _bossFishStartOffset;
		_apparitionEndZ = _apparitionPassEnd + _bossFishEndOffset;
		_apparitionPassDistance = _apparitionPassEnd - _mainCharacter.transform.position.z;
		_apparitionPassDuration = _apparitionPassDistance / _mainCharacter.CharacterSpeed;
		// Randomly chooses the starting side; the x curve then moves the fish toward the opposite
		// side.
		_apparitionMinX = Random.Range(0, 2) == 0 ? -5.0f : 5.0f;
		OnResume();
		// Removing before adding keeps a single subscription across repeated passes.
		InGameStageOceanRun.Instance.onPauseEvent -= OnPause;
		InGameStageOceanRun.Instance.onPauseEvent += OnPause;
		InGameStageOceanRun.Instance.onResumeEvent -= OnResume;
		InGameStageOceanRun.Instance.onResumeEvent += OnResume;
	}
	
	public void StartFollow()
	{
		gameObject.SetActive(true);
		_animation.Play(_idleAnim[Random.Range(0, _idleAnim.Length)]);
		_stopping = false; 
		_apparitionPass = false;
		_offsetFromCharacter = 1;
		// Seeding the previous position one unit behind gives the first facing direction a forward
		// component instead of a zero vector.
		_previousPosition = _mainCharacter.transform.position + _baseOffsetFromCharacter - Vector3.forward;
		_previousPosition.y = 0;
		_xVelocity = 0;
		UpdateTransform();
		OnResume();
		PlaySound(_soundBossFishAppear);
		
	}
	
	public void StopFollow()
	{	
		_animation.Play(_disapearAnim);
		_disappearFX.StartFx();
		_stopping = true;
		PlaySound(_soundBossFishFailed);
	}
	
	private void Update()
	{	
		InGameStageOceanRun instance = InGameStageOceanRun.Instance;
		
		// During a boss-fish game over, the fish keeps updating even while paused, so the eat
		// sequence can play.
		if (!instance.Active || (instance.Paused && instance.InBossFishGameOver == false))
			return;
		
		// When a clip ends, the fish hides if stopping, finishes eating if in Eating, and
		// otherwise picks another idle clip at random.
		if (_animation.isPlaying == false)
		{
			if (_stopping)
			{
				gameObject.SetActive(false);
			}
			else
			{
				if (_eatingState == EatingState.Eating)
				{
					EndEatAnimation();
				}
				else
				{
					_animation.Play(_idleAnim[Random.Range(0, _idleAnim.Length)]);
				}
			}
		}
		
		if (_eatingState == EatingState.Eating)
		{
			UpdateEating();
		}
		
		UpdateTransform();
	}
	
	public void OnGameOver(System.Action endEatingCB)
	{
		_endEatingCallback = endEatingCB;
		_offsetFromCharacter = 1;
		_eatingState = EatingState.MoveToFeed;
		OnResume();
	}
	
	private void EatCharacter()
	{
		_eatingState = EatingState.Eating;
		PlaySound(_eatPlayerSound);
		_eatTimer = 0.0f;
		_animation.CrossFade(_eatingAnim, 0.2f);
		_disappearFX.StartFx();		
	}
	
	private void EndEatAnimation()
	{		
		_eatingState = EatingState.Idle;
		if (_endEatingCallback != null)
			_endEatingCallback();
	}
	
	private void UpdateEating()
	{
		// Counts time since the eat clip started, fires the character's eat animation once, then
		// sets the timer back to -1.
		if (_eatTimer >= 0)
		{
			_eatTimer += Time.deltaTime;
			if (_eatTimer >= _eatDelayFromAnimationStart)
			{
				_mainCharacter.EatAnimation();
				_eatTimer = -1;
			}
		}
	}
	
	private void OnPause()
	{
		// Disabling the Animation component freezes the clip; OnResume re-enables it.
		if (_animation.isPlaying)
			_animation.enabled = false;
	}
	
	private void OnResume()
	{
		_animation.enabled = true;
	}
	
	private void UpdateTransform()
	{
		if (_mainCharacter == null || _eatingState == EatingState.Eating)
			return;
		
		Vector3 targetPos;
		if (_apparitionPass)
		{	
			// Goes from 0 at the pass start to 1 when the character reaches the pass end, clamped.
			// Example: with a distance of 50 and the character 20 units short of the end, the
			// ratio is 0.6 and z is Lerp(110, 60, 0.6) = 80.
			float remainingDistanceRatio = 1.0f - (_apparitionPassEnd - _mainCharacter.transform.position.z) / _apparitionPassDistance;
			remainingDistanceRatio = Mathf.Clamp01(remainingDistanceRatio);

			targetPos.z = Mathf.Lerp(_apparitionStartZ, _apparitionEndZ, remainingDistanceRatio);
			targetPos.x = Mathf.SmoothDamp(transform.position.x, Mathf.Lerp(_apparitionMinX, -_apparitionMinX, _apparitionX.Evaluate (remainingDistanceRatio)), ref _xVelocity, _xMovementSmoothFactor);
			// Height rises smoothly toward 8 units as the y curve approaches 1.
			targetPos.y = Mathf.SmoothDamp(transform.position.y, Mathf.Lerp(0.0f, 8.0f, _apparitionY.Evaluate(remainingDistanceRatio)), ref _yVelocity, _yMovementSmoothFactor);
		}
		else if (_eatingState == EatingState.MoveToFeed)
		{
			targetPos = transform.position;
			// Moves forward at eating speed; once the target passes the character's z minus the
			// eat offset, eating starts.
			targetPos = targetPos + Vector3.forward * Time.deltaTime * _eatingSpeed;
			if (Vector3.Dot(_mainCharacter.transform.position - _eatPosition - targetPos, Vector3.forward) <= 0)
			{		
				EatCharacter();
			}
		}
		else
		{
			// While boosting, the factor grows toward 1 and the fish drops back; otherwise it
			// shrinks toward 0 and the fish catches up. At 0.5 speed and 60 fps, the factor
			// changes by about 0.0083 per frame.
			float sign = _mainCharacter.InBoost ? -1.0f : 1.0f;
			
			_offsetFromCharacter = Mathf.Clamp01(_offsetFromCharacter - sign * _offsetFromCharacterSpeed * Time.deltaTime);
			Vector3 xyOffset = _baseOffsetFromCharacter;
			float zFactor = _startSequenceZOffsetFromCharacter;
			targetPos = _mainCharacter.transform.position + xyOffset - _offsetFromCharacter * Vector3.forward * zFactor;
			targetPos.y = 0;
			targetPos.x = Mathf.SmoothDamp(transform.position.x, targetPos.x, ref _xVelocity, _xMovementSmoothFactor);
			// Once the fish falls more than 15 units behind the boosting character, the stage ends
			// the boss-fish sequence, unless the fish is already stopping.
			if (_mainCharacter.InBoost && ((targetPos.z - _mainCharacter.transform.position.z) < -15.0f) && !_stopping)
				InGameStageOceanRun.Instance.FinishBossFishSequence();
		}
		transform.position = targetPos;
		// The fish turns to face its motion except in MoveToFeed, where its y is negated instead.
		if (_eatingState != EatingState.MoveToFeed)
			transform.forward = targetPos - _previousPosition;
		else
		{
			targetPos.y = -targetPos.y;
			transform.position = targetPos;
		}		
		_previousPosition = targetPos;
	}
	
	private void PlaySound(AudioClip soundToPlay)
	{
		if (soundToPlay != null)
		{
			OceanRunSoundManager.Instance.PlaySound(soundToPlay, transform);
		}
	}
}
