/*
 * Drives the player character of a three-lane ocean runner. Each Update reads arrow keys, a
 * gamepad stick and controller buttons, and slide gestures arrive through OnInput; these become
 * lane switches, jumps or crouches. Move then pushes the transform forward, integrates vertical
 * speed under gravity and slides x toward the target lane. Obstacle collisions and pickups come in
 * through OnCollideObstacle and PickUp, which check shield, boost, immortality and hit count
 * before hurting or killing the character. Timed power-ups are scheduled on the stage singleton,
 * and the kept action handles let a fresh pickup cancel an older pending end. State moves Alive,
 * Dying, Dead, and Reset or Continue returns it to Alive.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class MainCharacterOceanRun : MonoBehaviour
{
    #region Enum
    /// <summary>
    /// Lane values 0 to 2 are used as plain integers in SwitchLane, where (lane - 1) * LaneWidth
    /// gives lane-center x positions of -3, 0 and +3.
    /// </summary>
    public enum ELane { LEFT = 0, CENTER = 1, RIGHT = 2 };
    public enum CharacterInput { UP, DOWN, RIGHT, LEFT };
    /// <summary>
    /// NONE means the stick is inside the dead zone; the other values come from CalculateDirection.
    /// </summary>
    enum Direction { UP, DOWN, RIGHT, LEFT, NONE };
    /// <summary>
    /// Only Alive reads keys and stick in Update; OnInput and ForceJump refuse Dying and Dead,
    /// while Move keeps running in every state so the dying slide and landing still play out.
    /// </summary>
    private enum CharacterState { Alive, Dying, Dead };
    #endregion

    #region Event
    public event Action onSwitchLeft;
    public event Action onSwitchRight;
    public event Action onCrouch;
    public event Action onJump;
    #endregion

    /// <summary>
    /// During boost the serialized boost speed replaces the stage speed outright rather than
    /// scaling it.
    /// </summary>
    public float CharacterSpeed
    {
        get
        {
            if (_boost)
            {
                return _characterSpeedInBoost;
            }
            return InGameStageOceanRun.Instance.CharacterSpeed;
        }
    }

    public float CharacterSwitchLaneSpeed
    {
        get { return _characterSwitchLaneBaseSpeed; }
    }

    /// <summary>
    /// True for a single frame when the stick leaves the dead zone, or when a held stick reaches
    /// its auto-repeat point; GetCharacterInput treats it as a fresh press in the current
    /// direction.
    /// </summary>
    private bool _hasJustExitedDeadZone;

    /// <summary>
    /// Forward speed while Dying, set by ComputeCharacterDyingSpeed and lowered each frame in Move
    /// until it reaches zero.
    /// </summary>
    private float _currentCharacterDyingSpeed;

    private float _currentCharacterDyingDecceleration;

    #region Stats
    /// <summary>
    /// Distance between neighbouring lane centers, used to turn a lane index into a target x.
    /// </summary>
    public static readonly float laneWidth = 3;
    public float LaneWidth
    {
        get { return MainCharacterOceanRun.laneWidth; }
    }
    #endregion

    #region Animation assets
    [SerializeField]
    private Material _mainCharacterMaterial;
    [SerializeField]
    private CharacterMagneticField _magneticFieldObject;
    [SerializeField]
    private CharacterShield _shieldObject;
    [SerializeField]
    private Material _obstacleMaterial;
    #endregion

    #region Sound assets
    [SerializeField]
    private List<AudioClip> _soundSwitchLaneList;
    [SerializeField]
    private AudioClip _soundJump;
    [SerializeField]
    private AudioClip _soundCrouch;
    [SerializeField]
    private AudioClip _soundLand;
    [SerializeField]
    private AudioClip _soundDie;
    [SerializeField]
    private AudioClip _soundHit1;
    [SerializeField]
    private AudioClip _soundHit2;
    #endregion

    #region Animation
    [SerializeField]
    private MainCharacterAnimation _characterAnimation;
    #endregion

    [SerializeField]
    private Transform _characterBodyCollision;

    #region Private members
    /// <summary>
    /// x of the chosen lane's center; Move slides the transform toward it at the lane-switch speed
    /// without overshooting.
    /// </summary>
    private float _xAxisTarget;
    /// <summary>
    /// Vertical speed in units per second; gravity lowers it in Move, while Jump, ForceJump and
    /// Crouch overwrite it.
    /// </summary>
    private float _currentJumpSpeed;
    private bool _jumping;
    private float _currentCrouchDuration;
    private bool _crouching;
    private int _currentHitCount;
    private float _currentRecoveringDuration;

    /// <summary>
    /// Time since the current helper correction began; once it passes the scaled window, Move
    /// clears _correctionSpeed.
    /// </summary>
    private float _currentCorrectionTime;

    private bool _immortal;
    private bool _debugImmortal;
    /// <summary>
    /// Handle to the pending timed action that ends immortality; setting its active flag to false
    /// stops that end from running.
    /// </summary>
    private InGameStageOceanRun.LaneAction _stopImmortalAction;
    private bool _miniImmortal;
    private bool _boost;

    [SerializeField]
    private CharacterMiscFeedback _miscFeedback;

    private InGameStageOceanRun.LaneAction _stopBoostAction;
    private bool _shield;
    private float _shieldDuration;
    private bool _magneticField;
    private InGameStageOceanRun.LaneAction _stopMagnetAction;
    private CharacterState _currentState;
    private bool _dying;
    // fsa multiplier
    private int _jumpMultiplier;
    /// <summary>
    /// Obstacles broken while boosted or immortal, reported to the achievement system;
    /// SetImmortal(false) and FinishBoostWithoutImmortality reset it.
    /// </summary>
    private int _nbElementsDestroyedWhileInBoost;

    /// <summary>
    /// Time since the last ForceJump; crouching stays blocked until it reaches
    /// _crouchDisabledTimeAfterForcedJump.
    /// </summary>
    private float _currentCrouchDisabledTimeAfterForcedJump;
    private Direction _direction = Direction.NONE;
    /// <summary>
    /// Starts true so that the first frame the stick moves counts as leaving the dead zone.
    /// </summary>
    private bool _inDeadZone = true;
    private float _padDeadZoneThreshold = 0.1f;
    /// <summary>
    /// Parallel to _keyList: entry i times key i, and the indexes must match the switch in
    /// TryGetKeyTimes.
    /// </summary>
    private List<KeyTimes> _keyTimes = new List<KeyTimes>();

    [SerializeField]
    private Transform _headTransform;
    [SerializeField]
    private Transform _torsoTransform;
    [SerializeField]
    private Transform _legsTransform;

    private List<KeyCode> _keyList = new List<KeyCode>();
    /// <summary>
    /// A single timer shared by every stick direction, since the stick only reports whether it is
    /// outside the dead zone.
    /// </summary>
    private KeyTimes _padKeyTime = new KeyTimes();

    /// <summary>
    /// Seconds a key must be held before auto-repeat starts, then the gap between repeats. Holding
    /// a key for 1.5 s triggers the first press, then repeats near 1.0, 1.2 and 1.4 s, because both
    /// counters grow from the moment of the press.
    /// </summary>
    private float repeatThreshold = 1.0f;
    private float repeatBetweenThreshold = 0.2f;

    /// <summary>
    /// Pickups still accepted while Dying; PickUp ignores all others in that state.
    /// </summary>
    private static List<PickUpItem.EPickUp> _availableItemWhenDying;

    #endregion

    /// <summary>
    /// Per-key held time and time since the last auto-repeat, both reset to zero on release.
    /// </summary>
    private class KeyTimes
    {
        public float timeKeyPressed;
        public float timeBetweenKeyPressed;
    }

    /// <summary>
    /// Builds the dying-pickup list once for the type, before any instance uses it.
    /// </summary>
    static MainCharacterOceanRun()
    {
        _availableItemWhenDying = new List<PickUpItem.EPickUp>();
        _availableItemWhenDying.Add(PickUpItem.EPickUp.GOLDEN_SEA_HORSE);
        _availableItemWhenDying.Add(PickUpItem.EPickUp.SEA_HORSE);
        _availableItemWhenDying.Add(PickUpItem.EPickUp.MEGA_SEA_HORSE);
        _availableItemWhenDying.Add(PickUpItem.EPickUp.OBJECTIVE);
        _availableItemWhenDying.Add(PickUpItem.EPickUp.LIFE);
    }

    #region Settings
    [SerializeField]
    float _characterSpeedInBoost = 45.0f;
    [SerializeField]
    float _characterSwitchLaneBaseSpeed = 15.0f;

    /// <summary>
    /// Fractions of the current forward speed kept when death starts; PlayKillAnimation picks one
    /// from which body rays struck the obstacle.
    /// </summary>
    [SerializeField]
    float _characterDyingStartingSpeedRatioHigh = 0.6f;
    [SerializeField]
    float _characterDyingStartingSpeedRatioLow = 0.95f;
    [SerializeField]
    float _characterDyingStartingSpeedRatioMedium = 0.6f;
    [SerializeField]
    float _timeToStopWhenDying = 1.5f;

    /// <summary>
    /// With gravity -40 and base jump speed 20, the apex is reached after 0.5 s at 20*20/(2*40) = 5
    /// units, and landing comes after about 1 s.
    /// </summary>
    [SerializeField]
    float _gravity = -40.0f;
    [SerializeField]
    float _characterBaseJumpSpeed = 20.0f;
    [SerializeField]
    float _characterClamJumpSpeed = 30.0f;
    [SerializeField]
    float _characterJellyJumpSpeed = 20.0f;

    [SerializeField]
    float _correctionTimeWithHelper = 0.5f;

    /// <summary>
    /// Negative, so crouching in mid-air drives the character down quickly instead of letting it
    /// float.
    /// </summary>
    [SerializeField]
    float _characterCrouchSpeed = -20.0f;
    [SerializeField]
    float _characterCrouchDuration = 1.5f;

    private ELane _currentLane = ELane.CENTER;
    /// <summary>
    /// Hits tolerated inside the recovery window; with 1, a second hit before recovery makes Hit
    /// call Kill.
    /// </summary>
    [SerializeField]
    int _numberOfAllowedHit = 1;
    [SerializeField]
    float _timeIgnoringHitAfterHit = 0.5f;
    /// <summary>
    /// Seconds without a counted hit before RecoverFromHit clears the count and the hit feedback.
    /// </summary>
    [SerializeField]
    float _timeBeforeRecoveringFromHit = 3.0f;
    [SerializeField]
    float _powerUpBoostDuration = 20.0f;
    [SerializeField]
    float _powerUpBoostImmortalDuration = 2.0f;
    [SerializeField]
    float _powerUpMagnetDuration = 20.0f;
    [SerializeField]
    float _crouchDisabledTimeAfterForcedJump = 0.2f;
    #endregion

    #region Input API
    public bool DebugImmortal
    {
        get { return _debugImmortal; }
        set { _debugImmortal = value; }
    }
    #endregion

    public bool InBoost { get { return _boost; } }
    /// <summary>
    /// True while any protective state is on; _miniImmortal and _shield count here even though Kill
    /// ignores mini-immortality.
    /// </summary>
    public bool BreakObstacle
    {
        get
        {
            return _boost || _immortal || _miniImmortal || _shield;
        }
    }
    /// <summary>
    /// Velocity added in Move after a helper bounce to pull y and z toward the helper; its x part
    /// is always zero.
    /// </summary>
    private Vector3 _correctionSpeed = Vector3.zero;

    #region Input API
    public bool Dying { get { return _currentState == CharacterState.Dying; } }
    #endregion

    public int JumpMultiplier { get { return _jumpMultiplier; } }

    /// <summary>
    /// False for _crouchDisabledTimeAfterForcedJump seconds after each ForceJump, which keeps a
    /// crouch from cancelling a helper bounce at once.
    /// </summary>
    private bool CanCrouchAfterForcedJump { get { return _currentCrouchDisabledTimeAfterForcedJump >= _crouchDisabledTimeAfterForcedJump; } }

    /// <summary>
    /// Set through EnableInput and checked in SwitchLane, InputJump and Crouch; a disabled action
    /// is logged and dropped.
    /// </summary>
    bool _enableSwitchLeft = true;
    bool _enableSwitchRight = true;
    bool _enableJump = true;
    bool _enableCrouch = true;
    public ELane CurrentLane
    {
        get { return _currentLane; }
    }

    float[] _raycastCollisionAnimHeigh = new float[3] { 0.5f, 1.05f, 1.71f };

    #region Unity API

    /// <summary>
    /// InitKeyList fills the parallel key lists, which CalculateTimeKeyPressed and IsKeyRepeated
    /// index from the first Update onward.
    /// </summary>
    void Start()
    {
        InputController.Instance.slideEvent += OnInput;
        InitKeyList();
    }

    /// <summary>
    /// Pad and key timers update before input is read, so the stick flag and repeat counters are
    /// current for this frame. Movement and hit recovery run in every state, so a dying slide
    /// continues after input stops.
    /// </summary>
    void Update()
    {
        if (InGameStageOceanRun.Instance.Paused || !InGameStageOceanRun.Instance.Active)
        {
            return;
        }

        if (_currentState == CharacterState.Alive)
        {
            UpdatePad();
            CalculateTimeKeyPressed();

            // The else-if chain acts on at most one input per frame, in the order left, right, up,
            // down.
            if (GetCharacterInput(CharacterInput.LEFT))
            {
                SwitchLane(-1);
            }
            else if (GetCharacterInput(CharacterInput.RIGHT))
            {
                SwitchLane(+1);
            }
            else if (GetCharacterInput(CharacterInput.UP))
            {
                InputJump();
            }
            else if (GetCharacterInput(CharacterInput.DOWN))
            {
                Crouch();
            }
        }

        float dt = Time.deltaTime;
        // Shield time builds up frame by frame for the lasting-shield achievement and drops back
        // to zero once the shield is gone.
        if (_shield)
        {
            _shieldDuration += dt;
            HighLevelGameFlow.AchievementLastingShield(_shieldDuration);
        }
        else
        {
            _shieldDuration = 0.0f;
        }

        RecoverFromHit(dt);
        Move(dt);
    }
    #endregion

    /// <summary>
    /// Clears the hit count once no new hit has been counted for _timeBeforeRecoveringFromHit
    /// seconds; Hit resets the timer, so with 3 s a second hit 2 s after the first restarts the
    /// wait.
    /// </summary>
    private void RecoverFromHit(float dt)
    {
        if (_currentHitCount > 0)
        {
            _currentRecoveringDuration += dt;
            if (_currentRecoveringDuration >= _timeBeforeRecoveringFromHit)
            {
                _currentHitCount = 0;
                _miscFeedback.SetHit(false);
            }
        }
    }

    /// <summary>
    /// Merges an auto-repeat, a key press this frame and a fresh stick push into one signal. Up and
    /// down also accept a mapped controller button; left and right use only the arrow keys and the
    /// stick.
    /// </summary>
    bool GetCharacterInput(CharacterInput inputDown)
    {
        bool keyRepeated = false;

        switch (inputDown)
        {
            case CharacterInput.UP:
                {
                    // IsKeyRepeated runs before the other checks and clears that key's
                    // between-repeat timer whenever it reports a repeat.
                    keyRepeated = IsKeyRepeated(KeyCode.UpArrow);
                    return keyRepeated || Input.GetKeyDown(KeyCode.UpArrow) ||
                    Input.GetKeyDown(Valbezo.ControllerPlugged.GetCode(Valbezo.ControllerPlugged.GameInput.UPBUTTON)) ||
                    (_hasJustExitedDeadZone && _direction == Direction.UP);
                }
            case CharacterInput.DOWN:
                {
                    keyRepeated = IsKeyRepeated(KeyCode.DownArrow);
                    return keyRepeated || Input.GetKeyDown(KeyCode.DownArrow) ||
                    Input.GetKeyDown(Valbezo.ControllerPlugged.GetCode(Valbezo.ControllerPlugged.GameInput.DOWNBUTTON)) ||
                    (_hasJustExitedDeadZone && _direction == Direction.DOWN);
                }
            case CharacterInput.RIGHT:
                {
                    keyRepeated = IsKeyRepeated(KeyCode.RightArrow);
                    return keyRepeated || Input.GetKeyDown(KeyCode.RightArrow) || (_hasJustExitedDeadZone && _direction == Direction.RIGHT);
                }
            case CharacterInput.LEFT:
                {
                    keyRepeated = IsKeyRepeated(KeyCode.LeftArrow);
                    return keyRepeated || Input.GetKeyDown(KeyCode.LeftArrow) || (_hasJustExitedDeadZone && _direction == Direction.LEFT);
                }
        }
        return false;
    }

    /// <summary>
    /// Works out the stick's dead-zone edge and direction for this frame, and fakes a fresh push at
    /// intervals while the stick is held out.
    /// </summary>
    void UpdatePad()
    {
        float valueHorizontal = Input.GetAxis("Horizontal");
        float valueVertical = Input.GetAxis("Vertical");

        _hasJustExitedDeadZone = false;

        // Both axes must be under 0.1 for the stick to count as centered; one axis beyond it is
        // enough to leave the dead zone.
        bool stickInDeadZone = Mathf.Abs(valueHorizontal) < _padDeadZoneThreshold && Mathf.Abs(valueVertical) < _padDeadZoneThreshold;
        _hasJustExitedDeadZone = _inDeadZone && stickInDeadZone == false;
        _inDeadZone = stickInDeadZone;

        float dt = Time.deltaTime;
        bool inDirection = _inDeadZone == false;

        // Held-time counters grow while the stick is out and drop to zero whenever it returns to
        // center.
        _padKeyTime.timeKeyPressed = inDirection ? _padKeyTime.timeKeyPressed + dt : 0.0f;
        _padKeyTime.timeBetweenKeyPressed = inDirection ? _padKeyTime.timeBetweenKeyPressed + dt : 0.0f;

        // The stick's auto-repeat reuses the just-exited flag, so GetCharacterInput sees it as a
        // new push; it compares with strict greater-than, where keys use greater-or-equal.
        if (_padKeyTime.timeKeyPressed > repeatThreshold && _padKeyTime.timeBetweenKeyPressed > repeatBetweenThreshold)
        {
            _hasJustExitedDeadZone = true;
            _padKeyTime.timeBetweenKeyPressed = 0.0f;
        }

        if (_inDeadZone)
        {
            _direction = Direction.NONE;
        }
        else
        {
            _direction = CalculateDirection(new Vector2(valueHorizontal, valueVertical));
        }
    }

    /// <summary>
    /// Picks the dominant axis. A tie goes to the horizontal axis and zero counts as positive, so
    /// (0.5, -0.5) gives RIGHT.
    /// </summary>
    Direction CalculateDirection(Vector2 direction)
    {
        Direction inputDirection;

        if (Mathf.Abs(direction.x) >= Mathf.Abs(direction.y))
        {
            inputDirection = direction.x >= 0 ? Direction.RIGHT : Direction.LEFT;
        }
        else
        {
            inputDirection = direction.y >= 0 ? Direction.UP : Direction.DOWN;
        }

        return inputDirection;
    }

    /// <summary>
    /// The order of these adds fixes the indexes that TryGetKeyTimes returns.
    /// </summary>
    void InitKeyList()
    {
        _keyList.Add(KeyCode.UpArrow);
        _keyTimes.Add(new KeyTimes());
        _keyList.Add(KeyCode.DownArrow);
        _keyTimes.Add(new KeyTimes());
        _keyList.Add(KeyCode.LeftArrow);
        _keyTimes.Add(new KeyTimes());
        _keyList.Add(KeyCode.RightArrow);
        _keyTimes.Add(new KeyTimes());
        _keyList.Add(KeyCode.Keypad0);
        _keyTimes.Add(new KeyTimes());
        _keyList.Add(KeyCode.Keypad1);
        _keyTimes.Add(new KeyTimes());
        _keyList.Add(KeyCode.Keypad2);
        _keyTimes.Add(new KeyTimes());
        _keyList.Add(KeyCode.Keypad3);
        _keyTimes.Add(new KeyTimes());
    }

    /// <summary>
    /// Maps a key to its index in _keyTimes; keys outside the eight tracked ones return false,
    /// which makes IsKeyRepeated report no repeat.
    /// </summary>
    bool TryGetKeyTimes(KeyCode keyCode, out KeyTimes keyTimes)
    {
        int index;
        switch (keyCode)
        {
            case KeyCode.UpArrow: index = 0; break;
            case KeyCode.DownArrow: index = 1; break;
            case KeyCode.LeftArrow: index = 2; break;
            case KeyCode.RightArrow: index = 3; break;
            case KeyCode.Keypad0: index = 4; break;
            case KeyCode.Keypad1: index = 5; break;
            case KeyCode.Keypad2: index = 6; break;
            case KeyCode.Keypad3: index = 7; break;
            default:
                {
                    keyTimes = null;
                    return false;
                }
        }

        keyTimes = _keyTimes[index];
        return true;
    }

    /// <summary>
    /// Each tracked key's two counters grow by the frame time while held and reset on the first
    /// frame it is up.
    /// </summary>
    void CalculateTimeKeyPressed()
    {
        float dt = Time.deltaTime;
        int nbKeysToCheck = _keyList.Count;
        for (int i = 0; i < nbKeysToCheck; i++)
        {
            KeyCode keyToCheck = _keyList[i];
            bool isKeyDown = Input.GetKey(keyToCheck);
            _keyTimes[i].timeKeyPressed = isKeyDown ? _keyTimes[i].timeKeyPressed + dt : 0.0f;
            _keyTimes[i].timeBetweenKeyPressed = isKeyDown ? _keyTimes[i].timeBetweenKeyPressed + dt : 0.0f;
        }
    }

    /// <summary>
    /// Reports a repeat once the key has been held at least repeatThreshold and
    /// repeatBetweenThreshold has passed since the last repeat; the between-timer restarts so the
    /// next repeat waits another gap.
    /// </summary>
    bool IsKeyRepeated(KeyCode keyCode)
    {
        KeyTimes keyTimes;
        bool keyExists = TryGetKeyTimes(keyCode, out keyTimes);
        if (keyExists == false)
        {
            return false;
        }

        if (keyTimes.timeKeyPressed >= repeatThreshold && keyTimes.timeBetweenKeyPressed >= repeatBetweenThreshold)
        {
            keyTimes.timeBetweenKeyPressed = 0.0f;
            return true;
        }

        return false;
    }

    #region Movement
    /// <summary>
    /// Advances the character one frame in this order: crouch timer, forward motion, vertical
    /// integration with landing, lane slide, then helper correction. The result is written to the
    /// transform once at the end.
    /// </summary>
    void Move(float dt)
    {
        // Crouch update
        _currentCrouchDisabledTimeAfterForcedJump += dt;
        // A crouch lasts _characterCrouchDuration seconds, then the idle animation and the
        // standing collider come back.
        if (_crouching)
        {
            _currentCrouchDuration += dt;

            _crouching = _currentCrouchDuration < _characterCrouchDuration;
            if (!_crouching)
            {
                _characterAnimation.ToIdle();
                SetColliderNormal();
            }
        }

        // Slide update
        Vector3 previousPosition = transform.position;
        Vector3 position = previousPosition;

        // While Dying, speed falls linearly by the set deceleration; once it is zero or below, z
        // stops changing.
        if (Dying)
        {
            _currentCharacterDyingSpeed -= _currentCharacterDyingDecceleration * dt;
            if (_currentCharacterDyingSpeed > 0f)
            {
                position.z += _currentCharacterDyingSpeed * dt;
            }
        }
        else
        {
            position.z += CharacterSpeed * dt;
        }

        // Jump update
        const int nbSubDiv = 10;
        // Ten substeps make landing detection finer; the loop stops on the substep where y first
        // reaches the ground.
        float subDt = dt / nbSubDiv;
        for (int i = 0; i < nbSubDiv; ++i)
        {
            _currentJumpSpeed += _gravity * subDt;
            position.y += _currentJumpSpeed * subDt;

            // End jump when hit ground
            if (position.y <= 0.0f)
            {
                // Only a real landing plays the land sound or ends the death animation; standing
                // on the ground only clamps y.
                if (_jumping)
                {
                    if (Dying)
                    {
                        _characterAnimation.EndDeath();
                    }
                    else
                    {
                        if (!_crouching)
                        {
                            _characterAnimation.ToIdle();
                        }
                        PlaySound(_soundLand);
                    }
                    _jumping = false;
                }
                // Any ground contact resets the helper-bounce chain, so it grows only across
                // bounces with no landing between them.
                _jumpMultiplier = 0;

                position.y = 0;
                break;
            }
        }

        // At speed 15 a 3-unit lane change takes 0.2 s, and Min/Max stop exactly on the target.
        if (_xAxisTarget >= previousPosition.x)
        {
            position.x = Mathf.Min(previousPosition.x + CharacterSwitchLaneSpeed * dt, _xAxisTarget);
        }
        else
        {
            position.x = Mathf.Max(previousPosition.x - CharacterSwitchLaneSpeed * dt, _xAxisTarget);
        }


        // slowly correct x axis when caused by helper
        _currentCorrectionTime += dt;
        // The correction window shrinks as the stage speed scale grows; with 0.5 s and scale 2 it
        // lasts 0.25 s.
        if (_currentCorrectionTime > _correctionTimeWithHelper / InGameStageOceanRun.Instance.CharacterSpeedScale)
        {
            _currentCorrectionTime = 0;
            _correctionSpeed = Vector3.zero;
        }
        position += _correctionSpeed * dt;

        transform.position = position;
    }

    /// <summary>
    /// Returns the character to a fresh run: center lane at the origin, no jump, crouch or hits,
    /// all power-ups off, standing collider, Alive.
    /// </summary>
    public void Reset()
    {
        _enableSwitchLeft = true;
        _enableSwitchRight = true;
        _enableJump = true;
        _enableCrouch = true;

        _xAxisTarget = 0;
        _currentLane = ELane.CENTER;
        _currentJumpSpeed = 0.0f;
        _jumping = false;
        _jumpMultiplier = 0;
        _currentCrouchDuration = 0.0f;
        _crouching = false;
        _currentHitCount = 0;
        _miscFeedback.SetHit(false);
        _currentRecoveringDuration = 0.0f;

        _correctionSpeed = Vector3.zero;
        _currentCorrectionTime = 0.0f;
        transform.position = Vector3.zero;
        transform.forward = Vector3.forward;

        // Handles are dropped before the setters run, so later Boost, Immortal or Magnet calls do
        // not try to cancel actions from the previous run.
        _stopImmortalAction = null;
        _stopBoostAction = null;
        _stopMagnetAction = null;
        SetShield(false);
        SetImmortal(false);
        SetMiniImmortal(false);
        // Ends boost without SetBoost(false), since that would start an immortality period.
        FinishBoostWithoutImmortality();
        SetMagnet(false);

        _magneticFieldObject.Reset();

        SetColliderNormal();

        _characterAnimation.Reset();
        _currentState = CharacterState.Alive;
    }

    /// <summary>
    /// Gesture input from the input controller, routed to the same actions as keys; it is ignored
    /// while Dying or Dead.
    /// </summary>
    void OnInput(InputController.ESlideDirection eSlide)
    {
        if (Dying || _currentState == CharacterState.Dead)
        {
            return;
        }

        switch (eSlide)
        {
            case InputController.ESlideDirection.LEFT:
                SwitchLane(-1);
                break;
            case InputController.ESlideDirection.RIGHT:
                SwitchLane(+1);
                break;
            case InputController.ESlideDirection.UP:
                InputJump();
                break;
            case InputController.ESlideDirection.DOWN:
                Crouch();
                break;
        }
    }

    /// <summary>
    /// Turns each of the four actions on or off on its own; the flags stay as set until the next
    /// call or Reset.
    /// </summary>
    public void EnableInput(bool switchLeft, bool switchRight, bool jump, bool crouch)
    {
        ValbezoDebug.Log("[MainCharacterOceanRun] EnableInput( " + switchLeft + ", " + switchRight + ", " + jump + ", " + crouch + " ).");
        _enableSwitchLeft = switchLeft;
        _enableSwitchRight = switchRight;
        _enableJump = jump;
        _enableCrouch = crouch;
    }

    /// <summary>
    /// From CENTER (1), a delta of -1 gives 0, LEFT, and target x = -3. A result outside 0 to 2 is
    /// ignored with no event, animation or sound.
    /// </summary>
    void SwitchLane(int laneDelta)
    {
        if ((!_enableSwitchLeft && laneDelta < 0) || (!_enableSwitchRight && laneDelta > 0))
        {
            ValbezoDebug.Log("[MainCharacterOceanRun] switch input is not enabled");
            return;
        }

        int lane = (int)_currentLane + laneDelta;
        if (lane >= 0 && lane <= 2)
        {
            _currentLane = (ELane)lane;
            _xAxisTarget = (lane - 1) * LaneWidth;

            if (laneDelta < 0)
            {
                if (onSwitchLeft != null)
                    onSwitchLeft();

                _characterAnimation.Left();
            }
            else if (laneDelta > 0)
            {
                if (onSwitchRight != null)
                    onSwitchRight();

                _characterAnimation.Right();
            }
            PlaySwitchLaneSound();
        }
    }

    /// <summary>
    /// A jump is accepted only while on the ground; the jump event fires only when one starts.
    /// </summary>
    void InputJump()
    {
        if (!_enableJump)
        {
            ValbezoDebug.Log("[MainCharacterOceanRun] jump input is not enabled");
            return;
        }

        if (!_jumping)
        {
            Jump(_characterBaseJumpSpeed);
            if (onJump != null)
                onJump();
        }
    }

    /// <summary>
    /// In the air, vertical speed becomes at least as downward as the crouch speed; Min keeps a
    /// faster fall as it is.
    /// </summary>
    void Crouch()
    {
        if (!_enableCrouch)
        {
            ValbezoDebug.Log("[MainCharacterOceanRun] crouch input is not enabled");
            return;
        }

        if (!_crouching && CanCrouchAfterForcedJump)
        {
            _characterAnimation.Crouch();
            SetColliderCrouch();
            _currentJumpSpeed = Mathf.Min(_characterCrouchSpeed, _currentJumpSpeed);
            _crouching = true;
            _currentCrouchDuration = 0.0f;
            if (onCrouch != null)
                onCrouch();

            PlaySound(_soundCrouch);
        }
    }

    /// <summary>
    /// Bounces the character off a helper even in mid-air, using the helper type's jump speed, or
    /// zero for any other type. It then pulls y and z toward the helper and grows the bounce chain.
    /// </summary>
    public void ForceJump(HelperItem.EHelper eHelper, Vector3 helperPosition)
    {
        if (Dying || _currentState == CharacterState.Dead)
        {
            return;
        }

        float jumpSpeed = 0;
        switch (eHelper)
        {
            case HelperItem.EHelper.CLAM:
                jumpSpeed = _characterClamJumpSpeed;
                break;
            case HelperItem.EHelper.JELLY:
                jumpSpeed = _characterJellyJumpSpeed;
                break;
        }
        _currentCrouchDisabledTimeAfterForcedJump = 0;

        // Base jump
        Jump(jumpSpeed);

        // correct x axis 
        Vector3 correctionOffset = helperPosition - transform.position;
        correctionOffset.x = 0;
        // A helper 2 units above, with scale 1 and a 0.5 s window, gives 4 units per second for
        // 0.5 s, which covers the 2 units.
        _correctionSpeed = correctionOffset * InGameStageOceanRun.Instance.CharacterSpeedScale / _correctionTimeWithHelper;
        _currentCorrectionTime = 0;

        // fsa
        _jumpMultiplier++;
        HighLevelGameFlow.AchievementBounceOnHelpers(_jumpMultiplier);
        InGameStageOceanRun.Instance.EarnJump(_jumpMultiplier);
    }

    /// <summary>
    /// Starts a jump at the given upward speed; the standing collider returns at once, since a jump
    /// cancels any crouch.
    /// </summary>
    void Jump(float speed)
    {
        SetColliderNormal();

        _characterAnimation.Jump();
        _jumping = true;
        _crouching = false;
        _currentJumpSpeed = speed;

        PlaySound(_soundJump);
    }

    /// <summary>
    /// Lays the body collider down by turning it 90 degrees around x and lowering it to half
    /// height.
    /// </summary>
    void SetColliderCrouch()
    {
        _characterBodyCollision.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
        _characterBodyCollision.transform.localPosition = 0.5f * Vector3.up;
    }

    void SetColliderNormal()
    {
        _characterBodyCollision.transform.localRotation = Quaternion.Euler(0f, 0f, 0f);
        _characterBodyCollision.transform.localPosition = Vector3.up;
    }
    #endregion


    #region Item Interactions
    /// <summary>
    /// Every collision reports a destroyed obstacle to the stage, even when protection absorbs it.
    /// Debug immortality and the Dying state skip everything.
    /// </summary>
    public void OnCollideObstacle(ObstacleItem collidedItem, ObstacleItem.EObstacle eObstacle, string patternName, string obstacleName)
    {
        if (Dying || DebugImmortal)
        {
            return;
        }

        if (_boost || _immortal)
        {
            _nbElementsDestroyedWhileInBoost++;
            HighLevelGameFlow.AchievementBreakElementsWithBoost(_nbElementsDestroyedWhileInBoost);
        }

        InGameStageOceanRun.Instance.DestroyObstacle();

        switch (eObstacle)
        {
            case ObstacleItem.EObstacle.HIT:
                Hit(collidedItem, patternName, obstacleName);
                break;
            case ObstacleItem.EObstacle.KILL:
                Kill(collidedItem, patternName, obstacleName);
                break;
        }
    }

    /// <summary>
    /// A shield absorbs the hit and is spent. Boost, immortality and mini-immortality ignore it.
    /// Otherwise the hit is counted, and past the allowed number it becomes a kill.
    /// </summary>
    void Hit(ObstacleItem collidedItem, string patternName, string obstacleName)
    {
        if (_shield)
        {
            SetShield(false);
            return;
        }
        else if (!_boost && !_immortal && !_miniImmortal)
        {
            ValbezoDebug.Log("[Gameplay.Character] Hit!");

            _currentHitCount++;
            if (_currentHitCount > _numberOfAllowedHit)
            {
                Kill(collidedItem, patternName, obstacleName);
            }
            else
            {
                _miscFeedback.SetHit(true);

                SetMiniImmortal(true);
                // Brief protection after a survived hit, so one obstacle touching over several
                // frames counts only once.
                InGameStageOceanRun.Instance.AddTimedAction(_timeIgnoringHitAfterHit, () =>
                    {
                        SetMiniImmortal(false);
                    });

                PlaySound(_soundHit1);
                PlaySound(_soundHit2);

                _characterAnimation.Hit();
            }
            // The recovery wait restarts for every counted hit, including the one that kills.
            _currentRecoveringDuration = 0.0f;
        }
    }

    void SetMiniImmortal(bool miniImmortal)
    {
        _miniImmortal = miniImmortal;
    }

    /// <summary>
    /// Kill obstacles are blocked only by shield, boost or immortality; mini-immortality does not
    /// protect here.
    /// </summary>
    void Kill(ObstacleItem collidedItem, string patternName, string obstacleName)
    {
        if (_shield)
        {
            SetShield(false);
        }
        else if (!_boost && !_immortal)
        {
            ValbezoDebug.Log("[Gameplay.Character] Dying!");

            PlaySound(_soundDie);

            HighLevelGameFlow.AnalyticsLevelPatternHasKilledTheUser(patternName, obstacleName);

            _currentState = CharacterState.Dying;
            _crouching = false;

            // With a negative level index the character dies at once, with no death animation or
            // slowdown.
            if (InGameStageOceanRun.Instance.CurrentLevelIndex < 0)
            {
                CharacterCompletlyDead();
            }
            else
            {
                PlayKillAnimation(collidedItem);
                _miscFeedback.OnCharacterDie();
            }
        }
    }

    /// <summary>
    /// Casts rays forward from the head, torso and legs, starting 0.2 units behind the character,
    /// to see which parts struck the obstacle. The result picks the death animation and how much
    /// speed is kept.
    /// </summary>
    void PlayKillAnimation(ObstacleItem collidedItem)
    {
        Vector3 headPos = _headTransform.position;
        headPos.z = transform.position.z - 0.2f;
        Vector3 torsoPos = _torsoTransform.position;
        torsoPos.z = transform.position.z - 0.2f;
        Vector3 legsPos = _legsTransform.position;
        legsPos.z = transform.position.z - 0.2f;

        RaycastHit hit;
        bool hitHead = collidedItem.collider.Raycast(new Ray(headPos, Vector3.forward * 1.5f), out hit, 1.0f);
        bool hitTorso = collidedItem.collider.Raycast(new Ray(torsoPos, Vector3.forward * 1.5f), out hit, 1.0f);
        bool hitLegs = collidedItem.collider.Raycast(new Ray(legsPos, Vector3.forward * 1.5f), out hit, 1.0f);

        float dyingSpeedRatio;

        Action continueFunction = InGameStageOceanRun.Instance.BossFishIsActive ? (Action)MakeBossfishEatCharacter : (Action)CharacterCompletlyDead;
        // Legs and head both hit means a tall obstacle; legs alone, or only the torso, means a low
        // one; every other case uses the high animation.
        if (hitLegs && hitHead)
        {
            // Medium height
            _characterAnimation.DeathMedium(_jumping, continueFunction);
            dyingSpeedRatio = _characterDyingStartingSpeedRatioMedium;
        }
        else if ((hitLegs && !hitHead) || ((!hitLegs && !hitHead) && hitTorso))
        {
            // Low height
            _characterAnimation.DeathLow(_jumping, continueFunction);
            dyingSpeedRatio = _characterDyingStartingSpeedRatioLow;
        }
        else
        {
            // edge case
            // High height
            _characterAnimation.DeathHigh(_jumping, continueFunction);
            dyingSpeedRatio = _characterDyingStartingSpeedRatioHigh;
        }

        ComputeCharacterDyingSpeed(dyingSpeedRatio);
    }

    /// <summary>
    /// At speed 30 with ratio 0.6, the character starts dying at 18 units per second and slows by
    /// 12 per second squared, stopping after 1.5 s and about 13.5 units.
    /// </summary>
    void ComputeCharacterDyingSpeed(float speedRatio)
    {
        _currentCharacterDyingSpeed = CharacterSpeed * speedRatio;
        _currentCharacterDyingDecceleration = _currentCharacterDyingSpeed / _timeToStopWhenDying;
    }

    void MakeBossfishEatCharacter()
    {
        this.CharacterCompletlyDead();
    }

    /// <summary>
    /// Marks the character Dead, which stops input and forced jumps, and tells the stage the run
    /// has ended.
    /// </summary>
    void CharacterCompletlyDead()
    {
        ValbezoDebug.Log("[Gameplay.Character] Dead!");
        _currentState = CharacterState.Dead;
        InGameStageOceanRun.Instance.CharacterHasBeenKilled();
    }

    /// <summary>
    /// While Dying, only sea horses, objectives and lives still count. Starter pickups use a shop
    /// item only if it is owned and consumable, and log an error otherwise.
    /// </summary>
    public void PickUp(PickUpItem.EPickUp ePickUp)
    {
        if (Dying && !_availableItemWhenDying.Contains(ePickUp))
        {
            return;
        }

        switch (ePickUp)
        {
            case PickUpItem.EPickUp.SEA_HORSE:
            case PickUpItem.EPickUp.GOLDEN_SEA_HORSE:
            case PickUpItem.EPickUp.MEGA_SEA_HORSE:
                {
                    InGameStageOceanRun.Instance.EarnSeaHorse(ePickUp);
                    break;
                }
            case PickUpItem.EPickUp.OBJECTIVE:
                {
                    ValbezoDebug.Log("[Gameplay.PickUp] Collected a " + ePickUp);
                    InGameStageOceanRun.Instance.CollectObjective();
					HUDInGameStage.Instance.DisplayNotification(HUDInGameStage.ENotification.GAIN_PUZZLE);
                    break;
                }
            case PickUpItem.EPickUp.LIFE:
                {
                    ValbezoDebug.Log("[Gameplay.PickUp] Collected a " + ePickUp);
                    HighLevelGameFlow.CollectLife();
					HUDInGameStage.Instance.DisplayNotification(HUDInGameStage.ENotification.GAIN_LIFE);
                    break;
                }
            case PickUpItem.EPickUp.POWERUP_BOOST:
                {
                    ValbezoDebug.Log("[Gameplay.PickUp] Collected a " + ePickUp);
                    Boost();
                    break;
                }
            case PickUpItem.EPickUp.POWERUP_INVULNERABILITY:
                {
                    ValbezoDebug.Log("[Gameplay.PickUp] Collected a " + ePickUp);
                    SetShield(true);
                    break;
                }
            case PickUpItem.EPickUp.POWERUP_MAGNET:
                {
                    ValbezoDebug.Log("[Gameplay.PickUp] Collected a " + ePickUp);
                    Magnet();
                    break;
                }
            case PickUpItem.EPickUp.STARTER_SCORE_MULTIPLIER:
                {
                    ValbezoDebug.Log("[Gameplay.PickUp] Collected a " + ePickUp);
                    Valbezo.GameItem item = Valbezo.Shop.Instance.GetGameItem("StarterX2Item");
                    if (item != null && item.IsOwned == true && item.Consumable == true)
                    {
                        item.Use();
                        HUDInGameStage.Instance.DisplayNotification(HUDInGameStage.ENotification.USE_STARTER_DOUBLER);
                        InGameStageOceanRun.Instance.CollectScoreMultiplier();
                        HighLevelGameFlow.AnalyticsLevelDoublerIsUsed();
                    }
                    else
                    {
                        ValbezoDebug.LogError("[Gameplay.PickUp] Should not be here!!!");
                    }
                    break;
                }
            case PickUpItem.EPickUp.STARTER_SPEED:
                {
                    ValbezoDebug.Log("[Gameplay.PickUp] Collected a " + ePickUp);
                    Valbezo.GameItem item = Valbezo.Shop.Instance.GetGameItem("StarterSpeedItem");
                    if (item != null && item.IsOwned == true && item.Consumable == true)
                    {
                        item.Use();
                        HUDInGameStage.Instance.DisplayNotification(HUDInGameStage.ENotification.USE_STARTER_SPEED);
                        Boost();
                        HighLevelGameFlow.AnalyticsLevelSpeedIsUsed();
                    }
                    else
                    {
                        ValbezoDebug.LogError("[Gameplay.PickUp] Should not be here!!!");
                    }
                    break;
                }
            default:
                {
                    ValbezoDebug.LogError("[Gameplay.PickUp] Unknown pick up " + ePickUp);
                    break;
                }
        }
    }

    /// <summary>
    /// Brings the character back after death with a fresh boost; when the boost ends, SetBoost
    /// starts an immortality period.
    /// </summary>
    public void Continue()
    {
        _characterAnimation.Reset();
        _miscFeedback.OnCharacterContinue();
        _currentState = CharacterState.Alive;
        Boost();
    }

    void SetShield(bool shield)
    {
        _shield = shield;
        _shieldObject.Enable(shield);
    }

    /// <summary>
    /// A pending immortality end is cancelled only while boost is on; otherwise the old action
    /// still runs and may clear the new immortality early.
    /// </summary>
    void Immortal()
    {
        if (_boost && _stopImmortalAction != null)
        {
            _stopImmortalAction.active = false;
        }

        SetImmortal(true);
        _stopImmortalAction = InGameStageOceanRun.Instance.AddTimedAction(_powerUpBoostImmortalDuration, () =>
            {
                SetImmortal(false);
                _stopImmortalAction = null;
            });
    }

    void SetImmortal(bool immortal)
    {
        _immortal = immortal;
        if (immortal)
        {
            _miscFeedback.BeginEndTorpedo();
        }
        else
        {
            _nbElementsDestroyedWhileInBoost = 0;
            _miscFeedback.SetTorpedo(false);
        }
    }

    /// <summary>
    /// A new boost cancels the pending end of the current one, or ends a running immortality period
    /// at once, then schedules its own end.
    /// </summary>
    void Boost()
    {
        if (_boost && _stopBoostAction != null)
        {
            _stopBoostAction.active = false;
        }
        else if (_immortal && _stopImmortalAction != null)
        {
            _stopImmortalAction.active = false;
            SetImmortal(false);
        }

        SetBoost(true);
        _stopBoostAction = InGameStageOceanRun.Instance.AddTimedAction(_powerUpBoostDuration, () =>
           {
               SetBoost(false);
               _stopBoostAction = null;
           });
    }

    /// <summary>
    /// Ending a boost starts Immortal, so a 20 s boost is followed by 2 s of immortality.
    /// </summary>
    void SetBoost(bool boost)
    {
        _boost = boost;

        if (boost)
        {
            _miscFeedback.SetTorpedo(true);
        }
        else
        {
            Immortal();
        }

        if (boost)
        {
            OceanRunSoundManager.Instance.StartBoostAmbiance();
        }
        else
        {
            OceanRunSoundManager.Instance.StopBoostAmbiance();
        }
    }

    /// <summary>
    /// Clears boost state directly, without the immortality period or sound change that
    /// SetBoost(false) brings.
    /// </summary>
    void FinishBoostWithoutImmortality()
    {
        _boost = false;
        _miscFeedback.SetTorpedo(false);
        _nbElementsDestroyedWhileInBoost = 0;
    }

    /// <summary>
    /// Picking up a magnet while one is active cancels the old end and restarts the full duration.
    /// </summary>
    void Magnet()
    {
        if (_magneticField && _stopMagnetAction != null)
        {
            _stopMagnetAction.active = false;
        }

        SetMagnet(true);
        _stopMagnetAction = InGameStageOceanRun.Instance.AddTimedAction(_powerUpMagnetDuration, () =>
            {
                SetMagnet(false);
                _stopMagnetAction = null;
            });
    }

    void SetMagnet(bool magnet)
    {
        _magneticField = magnet;
        _magneticFieldObject.Enable(magnet);
    }
    #endregion

    void PlaySound(AudioClip sound)
    {
        if (sound != null)
        {
            OceanRunSoundManager.Instance.PlaySound(sound, transform);
        }
    }

    /// <summary>
    /// Plays one switch-lane clip picked at random, each with equal chance.
    /// </summary>
    void PlaySwitchLaneSound()
    {
        int randomIndex = UnityEngine.Random.Range(0, _soundSwitchLaneList.Count);
        AudioClip sound = _soundSwitchLaneList[randomIndex];
        PlaySound(sound);
    }

    /// <summary>
    /// Hides the whole character object; it shows again only when something outside reactivates it.
    /// </summary>
    public void EatAnimation()
    {
        gameObject.SetActive(false);
    }
}
