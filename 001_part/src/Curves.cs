/*
 * Defines curve assets that map a ratio to a local offset, which the placeholders scale in z and
 * add to their own position; each subclass reads its speeds from serialized fields.
 */
using UnityEngine;

public abstract class AbstractCurve : ScriptableObject
{
    public abstract Vector3 Evaluate(float ratio);
}

public class FreeFallCurve : AbstractCurve
{
    [SerializeField]
    private float _initialUpSpeed = 15; //Initial speed in y
    [SerializeField]
    private float _gravity = -30;
    [SerializeField]
    private float _forwardSpeed = 15; //Initial speed in Z

    public override Vector3 Evaluate(float ratio)
    {
        // The ratio is used directly as time: at the defaults, ratio 0.5 gives y 3.75 and z 7.5.
        return new Vector3(0, 0.5f * _gravity * ratio * ratio + _initialUpSpeed * ratio, _forwardSpeed * ratio);
    }
}

public class ParabolicCurve : AbstractCurve
{
    [SerializeField]
    private float _initialUpSpeed = 15; //Initial speed in y
    [SerializeField]
    private float _gravity = -30;
    [SerializeField]
    private float _forwardSpeed = 15; //Initial speed in Z

    public override Vector3 Evaluate(float ratio)
    {
        // Time at which the arc comes back to y 0, so ratio 0 to 1 spans the whole jump. With up
        // speed 30 and gravity -30 it is 2, and ratio 0.5 gives time 1, the top at y 15 and z 15.
        // At the defaults it is 1 and the curve matches FreeFallCurve. Zero gravity makes it
        // non-finite.
        float totalRatio = -2 * _initialUpSpeed / _gravity;
        float time = ratio * totalRatio;
        return new Vector3(0, 0.5f * _gravity * time * time + _initialUpSpeed * time, _forwardSpeed * time);
    }
}

public class StraightLineCurve : AbstractCurve
{
    [SerializeField]
    private float _forwardSpeed = 15; //Initial speed in Z

    public override Vector3 Evaluate(float ratio)
    {
        return new Vector3(0, 0, _forwardSpeed * ratio);
    }
}

public class SwitchLaneLineCurve : AbstractCurve
{
    [SerializeField]
    private float _forwardSpeed = 15; //Initial speed in Z
    [SerializeField]
    private float _sideSpeed = 15; // Initial speed in X

    public override Vector3 Evaluate(float ratio)
    {
        // Ratio 1 means one lane width sideways: x reaches laneWidth with the sign of _sideSpeed,
        // and z reaches _forwardSpeed * laneWidth / |_sideSpeed|, which at the defaults equals
        // laneWidth.
        float timeToReachSide = ratio * MainCharacterOceanRun.laneWidth / Mathf.Abs(_sideSpeed);
        return new Vector3(timeToReachSide * _sideSpeed, 0, _forwardSpeed * timeToReachSide);
    }
}
