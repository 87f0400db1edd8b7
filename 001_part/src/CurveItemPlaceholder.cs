/*
 * Places prefab instances along a curve asset at positions given as curve ratios, with each curve
 * z scaled by the speed scale passed to Populate. Awake records the curve z at the largest
 * configured ratio. Populate stores the speed values, spawns every fixed point at once and rewinds
 * the range cursors. The caller then repeats ProgressivePopulate with a growing local z, and each
 * call advances each range by about one item. DrawGizmos previews the same layout from the
 * serialized settings without spawning anything.
 */
using UnityEngine;
using System.Collections.Generic;
using Valbezo;

public class CurveItemPlaceholder : ItemPlaceholder
{
    /// <summary>
    /// A span of the curve filled with one prefab repeated from fromRatio to toRatio inclusive;
    /// currentRatio is the runtime cursor that Populate rewinds and ProgressivePopulate advances.
    /// </summary>
    [System.Serializable]
    class Range
    {
        public float fromRatio;
        [HideInInspector]
        public float currentRatio;
        public float toRatio = 1;
        /// <summary>
        /// Spacing between consecutive items at speed scale 1. It is divided by the speed scale at
        /// use, so at speed scale 2 a step of 0.1 becomes 0.05 in ratio. A value of zero or below
        /// makes the range be skipped with an error.
        /// </summary>
        public float stepRatioAtBaseSpeed = 0.1f;
        public GameObject prefab;
    }

    [System.Serializable]
    class Point
    {
        public float ratio = 0.5f;
        public GameObject prefab;
    }

    public bool IsEmpty
    {
        get { return _itemsOnRange.Count == 0 && _itemsOnPoint.Count == 0; }
    }

    void Awake()
    {
        // The length covers the furthest configured ratio, taken from each range's toRatio and
        // each point's ratio; fromRatio is not considered. Starting at zero, empty lists give the
        // curve z at ratio 0.
        float maxRatiosSeen = 0;
        foreach (Range rangeItem in _itemsOnRange)
        {
            maxRatiosSeen = Mathf.Max(maxRatiosSeen, rangeItem.toRatio);
        }
        foreach (Point point in _itemsOnPoint)
        {
            maxRatiosSeen = Mathf.Max(maxRatiosSeen, point.ratio);
        }
        // Only z counts, taken at speed scale 1; Length multiplies it by the current speed scale,
        // and ItemPlaceholder.MaxZPosition adds it to the placeholder's z.
        _maxLengthAtBaseSpeed = _curve.Evaluate(maxRatiosSeen).z;
    }

    public override float Length
    {
        get { return _maxLengthAtBaseSpeed * _speedScale; }
    }

    protected override bool Populate(float speedScale, float speed)
    {
        // Both values are kept because ProgressivePopulate takes no speed arguments and reuses
        // them for its ratio conversion and for each spawned item.
        _speedScale = speedScale;
        _speed = speed;
        foreach (Point point in _itemsOnPoint)
        {
            Vector3 itemPosition = _curve.Evaluate(point.ratio);
            // Same scaling as Length, so a point at curve z 10 lands 20 units ahead of the
            // placeholder at speed scale 2; x and y are not scaled.
            itemPosition.z *= _speedScale;
            // A failed spawn here is not retried and does not change the return value.
            IntegrateObjectByPrefab(point.prefab, transform.position + itemPosition, _speedScale, _speed);
        }

        foreach (Range rangeItem in _itemsOnRange)
        {
            // Rewinding here means a later Populate starts every range over from its fromRatio.
            rangeItem.currentRatio = rangeItem.fromRatio;
        }
        // True tells the caller that ranges remain to be filled through ProgressivePopulate; with
        // only points nothing more is needed.
        return _itemsOnRange.Count > 0;
    }

    public override bool ProgressivePopulate(float upToLocalZPosition)
    {
        // Undoes the speed scaling on z and compares the result directly against range ratios.
        float upToRatio = upToLocalZPosition / _speedScale;
        bool isFinishedPopulate = true;
        foreach (Range rangeItem in _itemsOnRange)
        {
            if (rangeItem.stepRatioAtBaseSpeed <= 0)
            {
                ValbezoDebug.LogError("[Gameplay.Population] null or negative step in range.");
                continue;
            }

            int itemsIntegrated = 0;
            float difference = upToRatio - rangeItem.currentRatio;
            // Places one item per range per call, and more only while the cursor trails upToRatio
            // by over 20. With upToRatio 5, cursor 0.2 and step 0.1, one item is placed and the
            // loop ends at difference 4.7. At difference 25 it keeps placing until the difference
            // falls to 20 or less. A cursor already beyond upToRatio places nothing.
            while (rangeItem.currentRatio <= rangeItem.toRatio && difference >= 0 && (itemsIntegrated < 1 || difference > 20))
            {
                ++itemsIntegrated;
                Vector3 itemPosition = _curve.Evaluate(rangeItem.currentRatio);
                itemPosition.z *= _speedScale;
                // The cursor moves before the spawn is attempted, so an item whose spawn fails is
                // not retried on the next call.
                rangeItem.currentRatio += rangeItem.stepRatioAtBaseSpeed / _speedScale; // transform the step in the real step
                difference = upToRatio - rangeItem.currentRatio;
                if (!IntegrateObjectByPrefab(rangeItem.prefab, transform.position + itemPosition, _speedScale, _speed))
                {
                    return true; // stop to populate until we are done
                }
            }

            // A range counts as done once its cursor passes toRatio; ranges skipped for a bad step
            // never hold this back, and an empty range list returns true.
            isFinishedPopulate = isFinishedPopulate && rangeItem.currentRatio > rangeItem.toRatio;
        }
        return isFinishedPopulate;
    }

    public override void DrawGizmos(float speedScale, float speed, Vector3 simulatedCharacterPos)
    {
        if (_curve != null)
        {
            Vector3 position = transform.position;
            // Twenty segments of 0.05 draw the curve from ratio 0 to about 1 only, even when a
            // point or range lies beyond ratio 1.
            float oneDrawingStepRatio = 0.05f;

            float currentRatio = 0;
            Vector3 speedScaleVector = Vector3.one;
            // Only z is scaled, matching the placement code.
            speedScaleVector.z *= speedScale;
            Gizmos.color = Color.red;
            while (currentRatio < 1)
            {
                Vector3 localPosition = _curve.Evaluate(currentRatio).MultiplyCoordinates(speedScaleVector);
                Vector3 localPositionNextRatio = _curve.Evaluate(currentRatio + oneDrawingStepRatio).MultiplyCoordinates(speedScaleVector);
                Gizmos.DrawLine(localPosition + position, localPositionNextRatio + position);
                currentRatio += oneDrawingStepRatio;
            }

            foreach (Point point in _itemsOnPoint)
            {
                Gizmos.color = Color.yellow;
                Vector3 localItemPosition = _curve.Evaluate(point.ratio).MultiplyCoordinates(speedScaleVector);
                Gizmos.DrawWireCube(localItemPosition + position, Vector3.one);
                DrawGizmosObjectByPrefab(point.prefab, transform.position + localItemPosition, speedScale, speed, simulatedCharacterPos);
            }

            foreach (Range rangeItem in _itemsOnRange)
            {
                if (rangeItem.stepRatioAtBaseSpeed <= 0)
                {
                    ValbezoDebug.LogError("[Gameplay.Population] null or negative step in range.");
                    continue;
                }
                currentRatio = rangeItem.fromRatio;
                while (currentRatio <= rangeItem.toRatio)
                {
                    Gizmos.color = Color.yellow;
                    Vector3 localItemPosition = _curve.Evaluate(currentRatio).MultiplyCoordinates(speedScaleVector);
                    Gizmos.DrawWireCube(transform.position + localItemPosition, 0.2f * Vector3.one);
                    // Same real step as ProgressivePopulate, so the line joins this preview item
                    // to the next one.
                    Vector3 localItemPositionNext = _curve.Evaluate(currentRatio + rangeItem.stepRatioAtBaseSpeed / speedScale).MultiplyCoordinates(speedScaleVector);
                    Gizmos.DrawLine(transform.position + localItemPosition, transform.position + localItemPositionNext);
                    // A missing prefab ends this range's preview after its first marker.
                    if (!DrawGizmosObjectByPrefab(rangeItem.prefab, transform.position + localItemPosition, speedScale, speed, simulatedCharacterPos))
                    {
                        break;
                    }
                    currentRatio += rangeItem.stepRatioAtBaseSpeed / speedScale; // transform the step in the real step
                }
            }
        }
    }

    [SerializeField]
    AbstractCurve _curve;

    float _speedScale = 1; // 1 = default base speed.
    float _speed = 15; // 15 = default base speed.

    [SerializeField]
    List<Range> _itemsOnRange = new List<Range>();

    [SerializeField]
    List<Point> _itemsOnPoint = new List<Point>();

    float _maxLengthAtBaseSpeed; // length at speed 1.
}
