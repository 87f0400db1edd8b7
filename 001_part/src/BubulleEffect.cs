/*
 * Makes a UI panel pop in. It starts invisible at 1% scale, then a damped spring drives a size
 * ratio from 0 toward 1 each physics step. Alpha follows the ratio clamped to 0..1, and scale
 * follows it with a 0.01 floor.
 */
using UnityEngine;

[RequireComponent( typeof(UIPanel) )]
public class BubulleEffect : MonoBehaviour
{
	private float _sizeRatio = 0.0f;
	private static float _sizeRatioSpringConstant = 400.0f;
	private static float _sizeRatioFrictionConstant = 10.0f;
	private float _sizeRatioSpeed = 0.0f;
	private static float _maxSizeRatioSpeed = 20.0f;
	
	private void Start()
	{
		GetComponent<UIPanel>().alpha = 0.0f;
		transform.localScale = 0.01f * Vector3.one;
	}
	
	private void FixedUpdate()
	{
		float dt = Time.deltaTime;
		float targetSizeRatio = 1.0f;
		
		float sizeRatioForce = ( targetSizeRatio - _sizeRatio ) * _sizeRatioSpringConstant;
		sizeRatioForce += - _sizeRatioSpeed * _sizeRatioFrictionConstant;//friction
		
		// With dt 0.02, the first step gives force 400, speed 8 and ratio 0.16. Speed is capped at
		// 20 in either direction, and the ratio may overshoot 1 before settling.
		_sizeRatioSpeed = Mathf.Clamp( _sizeRatioSpeed + sizeRatioForce * dt , -_maxSizeRatioSpeed , _maxSizeRatioSpeed );
		_sizeRatio += _sizeRatioSpeed * dt;
		
		GetComponent<UIPanel>().alpha = Mathf.Clamp01(_sizeRatio);
		transform.localScale = Mathf.Max(0.01f, _sizeRatio) * Vector3.one;
	}
}
