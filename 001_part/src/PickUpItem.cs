/*
 * Collectible that, on contact with the character, marks itself picked, reports an achievement
 * with its height, passes its type to the character and raises hasBeenPicked. Sea horse and golden
 * sea horse pickups also play a shared combo sound whose pitch rises with each pickup. The combo
 * count and timer are static, so all items share one combo. One instance advances the timer, and
 * the combo ends once 0.5 s pass without a new pickup.
 */
using Valbezo;
using UnityEngine;
using System.Collections.Generic;

public class PickUpItem : AbstractCollisionItem
{
    /// <summary>
    /// The numbers are explicit and not in declaration order; Unity serializes enums as integers,
    /// so renumbering changes what existing assets hold.
    /// </summary>
    public enum EPickUp
    {
        SEA_HORSE = 0,
        GOLDEN_SEA_HORSE = 1,
        MEGA_SEA_HORSE = 6,
        OBJECTIVE = 2,
        POWERUP_BOOST = 3,
        POWERUP_INVULNERABILITY = 4,
        POWERUP_MAGNET = 5,
        LIFE = 7,
        STARTER_SCORE_MULTIPLIER = 8,
        STARTER_SPEED = 9
    }

    #region SerializedFields

    [SerializeField] private EPickUp _pickUpType;
    [SerializeField] private List<AudioClip> _randomSound;

    #endregion

    private bool _picked = false;
    public event System.Action<PickUpItem> hasBeenPicked;
    public bool HasBeenPicked
    {
        get { return _picked; }
    }

    public override void Init(ItemInitializationInfo info)
    {
        base.Init(info);

        // Clears the picked flag so an item can be initialised again and picked once more.
        _picked = false;
    }

    #region CollisionCalls

    protected override void OnCollisionWithCharacter(MainCharacterOceanRun mainCharacter)
    {
        _picked = true;
        HighLevelGameFlow.AchievementCollectHeightItem(transform.position.y);

        mainCharacter.PickUp(_pickUpType);

        if (hasBeenPicked != null)
        {
            hasBeenPicked(this);
        }
    }

    static int _soundCombo = 0;
    static float _timer = -1f;
    static float _soundComboDuration = 0.5f;
    static PickUpItem _handleComboTimer = null;
    float _pitchMultiplierByCombo = 1.01f;
    float _maxPitch = 2.5f;

    protected override void PlayCollisionSound(Collider otherCollider )
    {
        // The combo sound is extra: the random clip or the base sound still plays afterwards.
        if (_pickUpType == EPickUp.SEA_HORSE || _pickUpType == EPickUp.GOLDEN_SEA_HORSE)
            PlayComboSound();

        if (_randomSound == null || _randomSound.Count == 0)
            base.PlayCollisionSound(otherCollider);
        else
        {
            int index = Random.Range(0, _randomSound.Count);
            var sound = _randomSound[index];
            if (sound != null)
                PlaySound(sound, 1f);
        }
    }

    void PlayComboSound()
    {
        if (_collisionSound == null)
            return;

        if (_handleComboTimer == null)
            _handleComboTimer = this;

        // Pitch is 1.01 raised to the combo count, capped at 2.5: combo 0 gives 1.0, combo 10
        // about 1.105, and the cap applies from combo 93, where 1.01^93 is about 2.52.
        var pitch = 1.0f * Mathf.Pow(_pitchMultiplierByCombo, _soundCombo);
        pitch = Mathf.Min(pitch, _maxPitch);

        PlaySound(_collisionSound, pitch);
        UpdateComboSound();
    }

    void UpdateComboSound()
    {
        _timer = 0f;
        ++_soundCombo;
    }

    void EndComboSound()
    {
        _timer = -1f;
        _soundCombo = 0;
    }

    /// <summary>
    /// -1 marks no running combo; each pickup sets the timer back to 0.
    /// </summary>
    private bool InCombo { get { return _timer != -1f; } }

    void Update()
    {
        if (InGameStageOceanRun.Instance.Paused || !InGameStageOceanRun.Instance.Active)
            return;

        if (!InCombo)
            return;

        // Another instance owns the timer while its object is active in the hierarchy; once it is
        // not, the next item to run Update takes over.
        if (_handleComboTimer != this && _handleComboTimer.gameObject.activeInHierarchy)
            return;

        _handleComboTimer = this;

        _timer += Time.deltaTime;

        if (_timer >= _soundComboDuration)
            EndComboSound();
    }

    #endregion
}
