/*
 * Drives the character's legacy Animation component from gameplay commands. The vertical state
 * picks an intro clip that leads into a loop. Sideways commands pick a sidestep clip from a table
 * indexed by vertical state and direction. Deaths play an intro followed by a hit idle. Each play
 * records the current clip and either a follow-up clip or an idle flag; Update waits until the
 * component stops playing, then starts that follow-up. A small hit clip is blended on top, limited
 * to _mixTransform, and faded out by a timer. The stored death callback fires when a death
 * sequence ends on the ground.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class MainCharacterAnimation : MonoBehaviour {
    #region anim names
    const string _animName_Idle1 = "Anim_Idle01";
    const string _animName_Idle2 = "Anim_Idle02";
    const string _animName_Idle3 = "Anim_Idle03";
    const string _animName_Idle4 = "Anim_Idle04_danger";
    static List<string> _idleAnim = new List<string> { _animName_Idle1, _animName_Idle2, _animName_Idle3, _animName_Idle4 };


    const string _animName_JumpIn = "Anim_Jump_In";
    const string _animName_JumpLoop = "Anim_Jump_Idle";
    const string _animName_JumpOut = "Anim_Jump_Out";

    const string _animName_CrouchIn = "Anim_Roll_Low_In";
    const string _animName_CrouchLoop = "Anim_Roll_Low_Idle";
    const string _animName_CrouchOut = "Anim_Roll_Low_Out";

    const string _animName_Left = "Anim_Left";
    const string _animName_LeftJump = "Anim_Jump_Left";
    const string _animName_LeftCrouch = "Anim_Roll_Left_Low";

    const string _animName_Right = "Anim_Right";
    const string _animName_RightJump = "Anim_Jump_Right";
    const string _animName_RightCrouch = "Anim_Roll_Right_Low";

    /// <summary>
    /// Rows follow (int)VerticalState (Idle 0, Jumping 1, Crouching 2) and columns follow
    /// (int)HorizontalCommand (Left 0, Right 1), so the enum order must match this table.
    /// </summary>
    static string[,] _horizontalAnims = new string[3, 2] { { _animName_Left, _animName_Right }, { _animName_LeftJump, _animName_RightJump }, { _animName_LeftCrouch, _animName_RightCrouch } };

    const string _animName_Hit_Simple = "Anim_Hit_Small_Obstacle";
    const string _animName_DeathIn_Low = "Anim_Hit_Low_Death_In";
    const string _animName_DeathIn_Medium = "Anim_Hit_Medium_Death_In";
    const string _animName_DeathIn_High = "Anim_Hit_High_Death_In";
    const string _animName_DeathIdle = "Anim_Hit_Idle";

    const string _animName_DeathOut = "Anim_Hit_Out";
    const string _animName_DeathAll_High = "Anim_Hit_High_Death";
    const string _animName_DeathAll_Obstacle = "Anim_Hit_Small_Death";
    #endregion

    [SerializeField]
    Animation _characterAnimation;

    VerticalState _verticalState;

    #region animation speed
    /// <summary>
    /// Clips that are not listed, such as the death and hit clips, play at speed 1 through
    /// GetAnimSpeed.
    /// </summary>
    static Dictionary<string, float> _speedByAnimation = new Dictionary<string, float>
    {
        { _animName_Idle1, 1.0f },
        { _animName_Idle2, 1.0f },
        { _animName_Idle3, 1.0f },
        { _animName_Idle4, 1.0f },

        { _animName_JumpIn, 2.0f },
        { _animName_JumpLoop, 1.0f },
        { _animName_JumpOut, 1.0f },

        { _animName_CrouchIn, 5.0f },
        { _animName_CrouchLoop, 1.0f },
        { _animName_CrouchOut, 1.0f },

        { _animName_Left, 3.0f },
        { _animName_LeftJump, 1.0f },
        { _animName_LeftCrouch, 1.0f },

        { _animName_Right, 3.0f },
        { _animName_RightJump, 1.0f },
        { _animName_RightCrouch, 1.0f },
    };

    static float GetAnimSpeed(string animName) {
        return !_speedByAnimation.ContainsKey(animName) ? 1.0f : _speedByAnimation[animName];
    }
    #endregion

    public bool BossFishAmbiance { get { return InGameStageOceanRun.Instance.BossFishIsActive; } }

    string _currentAnimationName;
    string _nextAnimationName;
    float _nextAnimationFadeLength;
    bool _nextAnimationIdle;
    /// <summary>
    /// Counts the idle clips played since the last non-idle transition; boss-fish idles use it to
    /// choose a clip.
    /// </summary>
    int _successiveIdleAnimation;
    bool _playIdle2;

    bool _deathAnimation;
    bool _deathInTheAir;
    Action _endDeathAnimationCallback;

    [SerializeField]
    Transform _mixTransform;

    /// <summary>
    /// A value of -1 means no hit blend is running; PlayHitAnimation starts the timer at 0.
    /// </summary>
    float _hitAnimationTimer = -1;
    float _hitAnimationStartWeight = 1;
    float _hitAnimationReduceWeightTime = 0.2f;
    float _hitAnimationReduceWeightDuration = 0.4f;

    /// <summary>
    /// The hit clip is blended over the current clip rather than replacing it, so movement
    /// animations keep playing underneath.
    /// </summary>
    void PlayHitAnimation() {
        string animationName = _animName_Hit_Simple;
        if (_characterAnimation != null && !string.IsNullOrEmpty(animationName) && _characterAnimation[animationName] != null) {
            _characterAnimation[animationName].blendMode = AnimationBlendMode.Blend;
            _characterAnimation.Blend(animationName, _hitAnimationStartWeight, 0.1f);
            _hitAnimationTimer = 0;
        }
    }

    void PlayAnimationDirectly(string animationName, float fadeLength) {
        // Any direct play cancels a pending follow-up clip.
        _nextAnimationName = null;
        if (_characterAnimation != null && animationName != null && _characterAnimation[animationName] != null) {
            float speed = GetAnimSpeed(animationName);
            // Replaying the clip that is already current goes through CrossFadeQueued with PlayNow
            // so it restarts, and the speed is applied to the state that call returns.
            if (_currentAnimationName == animationName) {
                AnimationState state = _characterAnimation.CrossFadeQueued(animationName, fadeLength, QueueMode.PlayNow);
                state.blendMode = AnimationBlendMode.Blend;
                state.speed = speed;
            } else {
                _characterAnimation.CrossFade(animationName, fadeLength);
                _characterAnimation[animationName].speed = speed;
            }
        }
        // Set even when the clip is missing, so UpdateTransition still reacts once playback stops.
        _currentAnimationName = animationName;
    }

    void PlayTransitionAnimation(string transitionAnimation, string finalAnimation, float fadeLengthToTransition, float fadeLengthToFinal) {
        PlayAnimationDirectly(transitionAnimation, fadeLengthToTransition);
        _currentAnimationName = transitionAnimation;
        _nextAnimationName = finalAnimation;
        _nextAnimationFadeLength = fadeLengthToFinal;
        // Transitions clear the idle flag and the idle counter, so boss-fish idles start again
        // from Idle3.
        _nextAnimationIdle = false;
        _successiveIdleAnimation = 0;
    }

    void PlayTransitionToIdleAnimation(string transitionAnimation, float fadeLengthToTransition) {
        PlayAnimationDirectly(transitionAnimation, fadeLengthToTransition);
        _currentAnimationName = transitionAnimation;
        _nextAnimationIdle = true;
        _successiveIdleAnimation = 0;
    }

    void PlayIdleAnimation() {
        _successiveIdleAnimation++;
        _nextAnimationIdle = true;
        // In boss-fish mode the first idle after a transition is Idle3 and each later one is the
        // danger idle.
        if (BossFishAmbiance) {
            if (_successiveIdleAnimation == 1)
                PlayAnimationDirectly(_animName_Idle3, 0.2f);
            else
                PlayAnimationDirectly(_animName_Idle4, 0.2f);
        } else {
            // Otherwise Idle3 plays with a 25% chance, and the other idles alternate between Idle1
            // and Idle2.
            float random = UnityEngine.Random.value;
            bool playIdle3 = random < 0.25f;
            string animationName;
            if (playIdle3) {
                animationName = _animName_Idle3;
            } else {
                animationName = _playIdle2 ? _animName_Idle2 : _animName_Idle1;
                _playIdle2 = !_playIdle2;
            }
            PlayAnimationDirectly(animationName, 0.2f);
            _currentAnimationName = animationName;
        }
    }

    void PlayDeathAnimation(string animationName, float fadeLength, bool inTheAir, Action deathCallback) {
        _deathAnimation = true;
        _deathInTheAir = inTheAir;
        _endDeathAnimationCallback = deathCallback;
        PlayTransitionAnimation(animationName, _animName_DeathIdle, fadeLength, 0.2f);
    }

    /// <summary>
    /// Acts only once nothing is playing. A ground death moves from the hit idle on to the hit-out
    /// clip. A death in the air plays the hit idle with no follow-up and waits for EndDeath.
    /// </summary>
    void UpdateTransition() {
        if (_currentAnimationName != null && !_characterAnimation.isPlaying) {
            if (_nextAnimationIdle)
                PlayIdleAnimation();
            else if (_deathAnimation && _nextAnimationName == _animName_DeathIdle && !_deathInTheAir)
                PlayTransitionAnimation(_animName_DeathIdle, _animName_DeathOut, _nextAnimationFadeLength, 0.1f);
            else
                PlayAnimationDirectly(_nextAnimationName, _nextAnimationFadeLength);
        }
    }

    public void Jump() {
        ChangeVerticalState(VerticalState.Jumping);
    }
    public void ToIdle() {
        ChangeVerticalState(VerticalState.Idle);
    }
    public void Crouch() {
        ChangeVerticalState(VerticalState.Crouching);
    }
    public void Right() {
        PlayHorizontalAnim(HorizontalCommand.Right);
    }
    public void Left() {
        PlayHorizontalAnim(HorizontalCommand.Left);
    }
    public void Hit() {
        PlayHitAnimation();
    }
    public void DeathHigh(bool inTheAir, Action deathCallback) {
        PlayDeathAnimation(_animName_DeathIn_High, 0.1f, inTheAir, deathCallback);
    }
    public void DeathMedium(bool inTheAir, Action deathCallback) {
        PlayDeathAnimation(_animName_DeathIn_Medium, 0.1f, inTheAir, deathCallback);
    }
    public void DeathLow(bool inTheAir, Action deathCallback) {
        PlayDeathAnimation(_animName_DeathIn_Low, 0.1f, inTheAir, deathCallback);
    }
    /// <summary>
    /// Clearing the in-air flag lets UpdateDeathAnimation fire the callback once the hit-out clip
    /// stops.
    /// </summary>
    public void EndDeath() {
        _deathInTheAir = false;
        PlayAnimationDirectly(_animName_DeathOut, 0.2f);
    }

    void ChangeVerticalState(VerticalState newVState) {
        // Repeating the current state is ignored, except for Jumping, which restarts the jump
        // intro.
        if (_verticalState == newVState && newVState != VerticalState.Jumping)
            return;

        switch (newVState) {
        case VerticalState.Idle:
            // Coming from Jumping or Crouching, this picks the matching out clip; a call from Idle
            // to Idle never gets here.
            string outAnimation = _verticalState == VerticalState.Crouching ? _animName_CrouchOut : _animName_JumpOut;
            PlayTransitionToIdleAnimation(outAnimation, 0.2f);
            break;
        case VerticalState.Crouching:
            PlayTransitionAnimation(_animName_CrouchIn, _animName_CrouchLoop, 0.2f, 0.2f);
            break;
        case VerticalState.Jumping:
            PlayTransitionAnimation(_animName_JumpIn, _animName_JumpLoop, 0.2f, 0.2f);
            break;
        }
        _verticalState = newVState;
    }

    void PlayHorizontalAnim(HorizontalCommand command) {
        string animationName = _horizontalAnims[(int)_verticalState, (int)command];
        // From idle, a sidestep returns to idle; otherwise it returns to the current crouch or
        // jump loop.
        if (_verticalState == VerticalState.Idle) {
            PlayTransitionToIdleAnimation(animationName, 0.05f);
        } else {
            string loopAnimation = _verticalState == VerticalState.Crouching ? _animName_CrouchLoop : _animName_JumpLoop;
            PlayTransitionAnimation(animationName, loopAnimation, 0.1f, 0.2f);
        }
    }

    void Update() {
        if (InGameStageOceanRun.Instance.Paused || !InGameStageOceanRun.Instance.Active)
            return;

        // UpdateTransition runs first so that a follow-up clip is already playing before the death
        // check looks at isPlaying. This keeps the callback from firing between chained clips.
        UpdateTransition();
        UpdateDeathAnimation();
        if (_hitAnimationTimer >= 0)
            UpdateHitAnimation(Time.deltaTime);
    }

    void Start() {
        Reset();
    }

    /// <summary>
    /// Start calls this as well. Each reset plays an idle clip right away and forgets any pending
    /// death callback.
    /// </summary>
    public void Reset() {
        ValbezoDebug.Log("[Animation] Reset");
        _verticalState = VerticalState.Idle;
        PlayIdleAnimation();
        _deathAnimation = false;
        _deathInTheAir = false;
        _endDeathAnimationCallback = null;
    }

    /// <summary>
    /// Limits the hit clip to the _mixTransform hierarchy. This needs _characterAnimation to be
    /// assigned and to contain that clip.
    /// </summary>
    void Awake() {
        _characterAnimation[_animName_Hit_Simple].AddMixingTransform(_mixTransform);
    }

    void UpdateHitAnimation(float deltaTime) {
        _hitAnimationTimer += deltaTime;
        if (_hitAnimationTimer > _hitAnimationReduceWeightTime) {
            // Weight holds at 1 for 0.2 s, then falls linearly to 0 over 0.4 s. At a timer of 0.4
            // the progress is 0.5, which gives a weight of 0.5.
            float weight = Mathf.Clamp01(Mathf.Lerp(_hitAnimationStartWeight, 0, (_hitAnimationTimer - _hitAnimationReduceWeightTime) / _hitAnimationReduceWeightDuration));
            _characterAnimation[_animName_Hit_Simple].weight = weight;
        }
    }

    void UpdateDeathAnimation() {
        // Both flags are cleared before the callback runs, so a death fires it only once.
        if (_deathAnimation && _endDeathAnimationCallback != null && !_deathInTheAir && !_characterAnimation.isPlaying) {
            _deathAnimation = false;
            _deathInTheAir = false;
            if (_endDeathAnimationCallback != null) {
                ValbezoDebug.Log("[Animation] End Death animation !");
                _endDeathAnimationCallback();
            }
        }
    }

    /// <summary>
    /// The order of values here sets the column index in _horizontalAnims.
    /// </summary>
    enum HorizontalCommand {
        Left,
        Right,
    }

    /// <summary>
    /// The order of values here sets the row index in _horizontalAnims.
    /// </summary>
    enum VerticalState {
        Idle,
        Jumping,
        Crouching,
    }
}
