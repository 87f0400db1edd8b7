/*
 * Randomises the child NGUI tweens of the title's light beams on start. Position tweens sweep
 * sideways at a random height, rotation tweens swing symmetrically, and alpha tweens get random
 * targets and lengths. Then each tween's phase is shifted by its share of the longest duration.
 */
using UnityEngine;
using Valbezo.Extensions;

public class LightsTitleTweener : MonoBehaviour 
{
    [SerializeField]
    float _alphaMin = 0.05f;
    [SerializeField]
    float _alphaMax = 0.5f;
    [SerializeField]
    float _alphaDurationMin = 2f;
    [SerializeField]
    float _alphaDurationMax = 4f;
    [SerializeField]
    float _durationTweenPosition = 20f;
    [SerializeField]
    float _angleTweenRotation = -5f;

    [SerializeField]
    float _yMin = -130;
    [SerializeField]
    float _yMax = 14;

    void Start()
    {
        float maximumDuration = 0f;

        foreach (UITweener tween in GetComponentsInChildren<UITweener>())
        {
            float randomTweenFactor = Random.Range(0f, 1f);
            if (tween.GetType().IsDerivedFromType<TweenPosition>())
            {
                TweenPosition tp = (TweenPosition)tween;
                float randomY = Random.Range(_yMin, _yMax);
                // Each beam crosses from x -1054 to 1054 at one random y between _yMin and _yMax,
                // keeping its own z.
                tp.from = new Vector3(-1054f, randomY, tp.from.z);
                tp.to = new Vector3(1054f, randomY, tp.to.z);
                tp.duration = _durationTweenPosition;
                tween.tweenFactor = randomTweenFactor;

                TweenRotation tr = tween.GetComponent<TweenRotation>();
                if (tr != null)
                {
                    // A rotation tween on the same object gets the same start factor. The rotation
                    // branch sets only angles and duration, so the two stay in step whichever is
                    // visited first.
                    tr.tweenFactor = randomTweenFactor;
                }
            }
            else if (tween.GetType().IsDerivedFromType<TweenRotation>())
            {
                TweenRotation tr = (TweenRotation)tween;
                // With the default -5, the swing runs from 5 to -5 degrees.
                tr.from = new Vector3(tr.from.x, tr.from.y, -_angleTweenRotation);
                tr.to = new Vector3(tr.to.x, tr.to.y, _angleTweenRotation);
                tr.duration = _durationTweenPosition;
            }
            else if (tween.GetType().IsDerivedFromType<TweenAlpha>())
            {
                TweenAlpha ta = (TweenAlpha)tween;
                ta.to = Random.Range(_alphaMin, _alphaMax);
                ta.duration = Random.Range(_alphaDurationMin, _alphaDurationMax);
                tween.tweenFactor = Random.Range(0f, 1f);
            }

            if (tween.duration > maximumDuration)
            {
                maximumDuration = tween.duration;
            }
        }

        // Adjust the tweens factors to be in phase
        foreach (UITweener tween in GetComponentsInChildren<UITweener>())
        {
            // Example with a longest duration of 20: a 20 s tween gets +1, which leaves its factor
            // unchanged, while a 3 s alpha tween at 0.9 moves to (0.15 + 0.9) % 1 = 0.05.
            tween.tweenFactor = ((tween.duration / maximumDuration) + tween.tweenFactor) % 1f;
        }
    }
}
