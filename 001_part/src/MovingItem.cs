/*
 * Makes a spawned item wait on the lane and then swim toward the character at a fraction of the
 * character's speed, so both arrive at the item's placed z together. Init moves the item back from
 * its placed z and registers two lane actions: one plays the see-character animation and the other
 * starts the movement. Update then derives z from the character's z each frame. Stop clears the
 * flag and disables both actions, and DrawGizmos previews the same motion for a simulated
 * character position.
 */
using UnityEngine;

public class MovingItem : AbstractItemComponent
{
    [SerializeField]
    private float _speedRatio = 0.8f;
    [SerializeField]
    private float _triggerDistance = 20;
    [SerializeField]
    private float _seeCharacterAnimationLength = 0.5f;

    [SerializeField]
    private string _idleAnimationName;
    [SerializeField]
    private string _seeCharacterAnimationName;
    [SerializeField]
    private string _swimmingAnimationName;

    [SerializeField]
    private Animation _animationController;

    private float _timer = -1;
    private bool started = false;
    private float _baseZPosition;
    private InGameStageOceanRun.LaneAction _seeAction, _moveAction;

    void PlayAnimation(string animationName)
    {
        if (_animationController != null && !string.IsNullOrEmpty(animationName) && _animationController[animationName] != null)
        {
            _animationController.CrossFade(animationName, 0.2f);
        }
    }

    public override void Init(ItemInitializationInfo info)
    {
        started = false;
        _baseZPosition = transform.position.z;
        // Backs the item off by r*d/(1-r): with speed ratio 0.8 and trigger distance 20 that is
        // 80, so an item placed at z 100 waits at 20 and starts when the character reaches 0. A
        // speed ratio of 1 makes the offset infinite.
        transform.position = transform.position - (_speedRatio * _triggerDistance / (1 - _speedRatio)) * Vector3.forward;
        // The see animation starts early enough to finish at the trigger point at this speed: 20 +
        // 15 * 0.5 = 27.5 units before the waiting position.
        float testDistance = _triggerDistance + info.speed * _seeCharacterAnimationLength;
        if ((transform.position.z - testDistance) < InGameStageOceanRun.Instance.MainCharacter.transform.position.z)
        {
            ValbezoDebug.LogWarning("[MovingItem] see animation will not be fully played. Character is too close.");
        }
        
        // The returned actions are kept so Stop can disable them.
        _seeAction = InGameStageOceanRun.Instance.AddActionOnTheLane(transform.position.z - testDistance, SeeCharacter);
        _moveAction = InGameStageOceanRun.Instance.AddActionOnTheLane(transform.position.z - _triggerDistance, StartMoving);

        PlayAnimation(_idleAnimationName);
    }

    public override void Stop()
    {
        base.Stop();
        started = false;
        // The queued lane actions of this use must not start the item again once it is back in its pool.
        _seeAction.active = false;
        _moveAction.active = false;
    }

    void StartMoving()
    {
        started = true;
        PlayAnimation(_swimmingAnimationName);
    }

    void SeeCharacter()
    {
        PlayAnimation(_seeCharacterAnimationName);
    }

    // Update is called once per frame
    void Update()
    {
        if (started)
        {
            Vector3 position = transform.position;
            // Continues from the waiting position at the trigger and moves 0.8 units per unit the
            // character advances at the default ratio. With the numbers above, a character at 50
            // puts the item at 60, and both reach 100 together.
            position.z = _baseZPosition - (_baseZPosition - InGameStageOceanRun.Instance.CharacterZPosition) * _speedRatio;
            transform.position = position;
        }
    }

    public override void DrawGizmos(Vector3 position, ItemInitializationInfo info, Vector3 simulatedCharacterPos)
    {
        Gizmos.color = Color.grey;
        float startZPosition = GetRelativeStartZPosition(info.speedScale);
        Gizmos.DrawLine(position, position + Vector3.forward * startZPosition);
        Valbezo.ValbezoGizmos.DrawFlag(position + Vector3.forward * startZPosition);

        float indicatorZPosition = startZPosition - _triggerDistance;
        Gizmos.DrawLine(position, position + Vector3.forward * indicatorZPosition);
        Valbezo.ValbezoGizmos.DrawStartFlag(position + Vector3.forward * indicatorZPosition);

        float relativeValbezoZPosition = simulatedCharacterPos.z - position.z;
        // White marks a simulated character between the trigger point and the item's placed z,
        // where the item is moving.
        if (relativeValbezoZPosition > indicatorZPosition && relativeValbezoZPosition < 0)
        {
            Gizmos.color = Color.white;
            Gizmos.DrawWireSphere(position + Vector3.forward * relativeValbezoZPosition, 0.5f);
        }
        else
        {
            Gizmos.color = Color.gray;
            Gizmos.DrawWireSphere(position + Vector3.forward * relativeValbezoZPosition, 0.4f);
        }

        Gizmos.color = Color.red;

        // Reproduces Update in relative coordinates: start -80 and trigger -100 with a character
        // at -50 give a scale of 0.5 and a preview at -40. A character before the trigger keeps
        // the scale at 1, the waiting position.
        float movingScale = Mathf.Max(indicatorZPosition, relativeValbezoZPosition) / indicatorZPosition;
        float zPosition = startZPosition * movingScale;

        Gizmos.DrawWireSphere(position + Vector3.forward * zPosition, 0.5f);
    }

    private float GetRelativeStartZPosition(float speedScale)
    {
        return (-_speedRatio * _triggerDistance / (1 - _speedRatio));
    }
}
