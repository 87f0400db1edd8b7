/*
 * Animates a row of sprites as a looping wave: each frame, every sprite samples the shared alpha
 * and scale curves at its own phase.
 */
using UnityEngine;
using System.Collections.Generic;

public class LoadingFeedback : MonoBehaviour
{
    [SerializeField]
    AnimationCurve _alphaAnimationCurve = new AnimationCurve();

    [SerializeField]
    AnimationCurve _scaleAnimationCurve = new AnimationCurve();

    [SerializeField]
    float _totalDuration = 2f;

    [SerializeField]
    List<UISprite> _sprites = new List<UISprite>();

    void Update()
    {
        // With 4 sprites the offset is 0.25, so sprite 1 trails sprite 0 by a quarter of
        // _totalDuration. Using unscaled real time keeps the wave running when Time.timeScale is
        // 0.
        float offset = (_sprites.Count == 0) ? (0) : (1f / _sprites.Count);
        float time = Time.realtimeSinceStartup;
        for (int i = 0; i < _sprites.Count; ++i)
        {
            float curveTime = (- i * offset + time / _totalDuration) % 1f;
            _sprites[i].alpha = _alphaAnimationCurve.Evaluate(curveTime);
            float scale = Mathf.Max(0.01f, _scaleAnimationCurve.Evaluate(curveTime));
            _sprites[i].transform.localScale = new Vector3(scale, scale, 1f);
        }
    }
}
