/*
 * Builds a camera offset that moves through the shared ring of points in CameraFx, blending
 * linearly between neighbours. Each offset is scaled by a ramp-in at the start, a decay toward the
 * end, and a fade with the distance between target and camera. Init converts seconds into ratio
 * units, where a ratio of 1 is one full pass over the ring. A looping shake keeps pushing its end
 * ahead and never finishes until StopFx starts the decay from the current position.
 */
using UnityEngine;

public class AmortizedRandomShake : CameraFx
{
	//camera effect filter parameters
	private float _inverseSquarredCameraFadeDistance													= 0;

	private Transform _target;
	private bool _looping
	;
	private float _scale;
	private float _totalRatio;
	private float _startEndRatio;
	private float _timeRatioFactor;
	private float _amortizement;
	private float _inverseEndStartRatio;
	private float _inverseEndMinusEndStartRatio;
	private float _currentRatio;
	private float _duration;

	private Transform _camera;

	public AmortizedRandomShake(float scale, float frequency, float duration, float amortizement, float startDuration)
	{
		// With fadeDistance 0 the inverse fade distance becomes infinity, but the null target and
		// camera mean it is never read.
		Init(scale, frequency, duration, amortizement, startDuration, 0, null, null, false);
	}

	public AmortizedRandomShake(float scale, float frequency, float duration, float amortizement, float startDuration, float fadeDistance, Transform t, Transform camera, bool looping)
	{
		Init(scale, frequency, duration, amortizement, startDuration, fadeDistance, t, camera, looping);
	}

	private static Vector3 LinearRandomShake(float totalRatio)
	{
		// step is the floor position and index is it wrapped into range, e.g. ratio 1.3 with 8
		// points gives 10 and 2.
		int step = Mathf.FloorToInt(totalRatio * CameraFx._randomShakeNormalizedPoints.Length);
		int index = step % CameraFx._randomShakeNormalizedPoints.Length;

		// fraction is the position between index and nextIndex, always in [0, 1).
		float fraction = totalRatio * CameraFx._randomShakeNormalizedPoints.Length - step;

		int nextIndex = (index + 1) % CameraFx._randomShakeNormalizedPoints.Length;

		// With fraction 0.4 the result is 0.4 of the next point plus 0.6 of the current one.
		return fraction * CameraFx._randomShakeNormalizedPoints[nextIndex] + (1 - fraction) * CameraFx._randomShakeNormalizedPoints[index];
	}

	private void Init(float scale, float frequency, float duration, float amortizement, float startDuration, float fadeDistance, Transform t, Transform camera, bool looping)
	{
		_inverseSquarredCameraFadeDistance													= 1.0f / (fadeDistance*fadeDistance);
		_target = t;
		_looping = looping;
		_scale = scale;
		_amortizement = amortizement;
		// Dividing by 8 matches the ring length, so frequency counts points per second; for
		// example, frequency 16 gives a factor of 2, which is two full passes per second.
		_timeRatioFactor = frequency / 8f;
		_duration = duration;
		_totalRatio = _timeRatioFactor * duration;
		// With startDuration 0 this is infinity, so the ramp-in clamps to 1 as soon as the ratio
		// is above zero.
		_inverseEndStartRatio = 1f / (_timeRatioFactor * startDuration);
		_startEndRatio = _timeRatioFactor * startDuration;
		// This inverts the ratio span from the end of the ramp-in to the end, which the decay
		// covers. For example, frequency 8, duration 2 and startDuration 0.5 give a factor of 1, a
		// total of 2, a start end of 0.5 and an inverse of 1/1.5.
		_inverseEndMinusEndStartRatio = 1f / (_totalRatio - _timeRatioFactor * startDuration);
		_camera = camera;
	}

	public void StopFx()
	{
		_looping = false;
		// While looping, _totalRatio was kept one duration ahead of _currentRatio, so after StopFx
		// the decay lasts about one duration from the current ratio.
		_inverseEndMinusEndStartRatio = 1f / (_totalRatio - _currentRatio);
		_startEndRatio = _currentRatio;
	}

	public override bool IsFinished
	{
		get {
			if(_looping)
				return false;
			else
				return (_currentRatio >= _totalRatio);
		}
	}

	public override Vector3 Update(float dt)
	{
		_currentRatio += dt * _timeRatioFactor;
		
		// Amortized shake
		float amortizationfactor;
		if(_looping)
		{
			// This moves the end one duration past the current ratio every frame, so IsFinished
			// stays false.
			_totalRatio = _currentRatio + _duration * _timeRatioFactor;
			amortizationfactor = 1f;
		}
		else
		{
			// With the example values, a ratio of 1.25 gives 1 - 0.75/1.5 = 0.5, and amortizement
			// 2 turns it into 0.25. Before the ramp-in ends, the value exceeds 1 and clamps to 1.
			amortizationfactor = Mathf.Pow(Mathf.Clamp(1f - (_currentRatio - _startEndRatio) * _inverseEndMinusEndStartRatio, 0f, 1f), _amortizement);
		}

		// start transition -- shake increase in magnitude within a certain time
		float rampInFactor = Mathf.Clamp(_currentRatio * _inverseEndStartRatio, 0f, 1f);
		
		//Camera effect filter on the node fx ---> parameter _inverseFadeDistance																				
		float cameraCamShakeAmplitude = 1.0f;																				

		// Without both transforms there is no fade, and the amplitude stays 1.
		if(_target != null && _camera != null)																				
		{																				
			// The amplitude falls linearly with squared distance and reaches 0 at fadeDistance; at
			// half that distance it is 1 - 0.25 = 0.75.
			float sqrDistance = (_target.position - _camera.position).sqrMagnitude;																			
																																										
			//Determine the fx amplitude according the distance with the camera ( farther the object is the less the fx is perceived )
			cameraCamShakeAmplitude = 1.0f - Mathf.Clamp((sqrDistance) * _inverseSquarredCameraFadeDistance, 0.0f, 1.0f);
		}
		
		return _scale * rampInFactor * cameraCamShakeAmplitude * amortizationfactor * LinearRandomShake(_currentRatio);
	}
}
