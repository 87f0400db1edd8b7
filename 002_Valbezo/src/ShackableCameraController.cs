/*
 * Static front end for camera shakes that forwards every call to a driver registered through
 * Driver. Without a driver, calls do nothing beyond a warning, and the looping variants return
 * null.
 */
using UnityEngine;

public class ShackableCameraController
{
	#region Static methods

	static IShackableCameraController _driver;
	public static IShackableCameraController Driver
	{
		// The getter is private, so outside code can only register a driver; every read while none
		// is set logs a warning.
		private get
		{
			if (_driver == null)
				ValbezoDebug.LogWarning("[ShackableCameraController] Driver is null!");
			return _driver;
		}
		set
		{
			_driver = value;
		}
	}

	public static void AddAmortizedRandomShake(float scale, float frequency, float duration, float amortizement, float startDuration)
	{
		if (Driver != null)
			Driver.AddAmortizedRandomShake(scale, frequency, duration, amortizement, startDuration);
	}

	public static void AddAmortizedRandomShake(float scale, float frequency, float duration, float amortizement, float startDuration, float cameraDistanceAmortizement, Transform t)
	{
		if (Driver != null)
			Driver.AddAmortizedRandomShake(scale, frequency, duration, amortizement, startDuration, cameraDistanceAmortizement, t);
	}

	public static AmortizedRandomShake AddLoopingRandomShake(float scale, float frequency, float duration, float amortizement, float startDuration)
	{
		// Returns the shake handle from the driver, or null when no driver is set, so callers must
		// check it before use.
		return Driver == null ? null : Driver.AddLoopingRandomShake(scale, frequency, duration, amortizement, startDuration);
	}

	public static AmortizedRandomShake AddLoopingRandomShake(float scale, float frequency, float duration, float amortizement, float startDuration, float cameraDistanceAmortizement, Transform t)
	{
		return Driver == null ? null : Driver.AddLoopingRandomShake(scale, frequency, duration, amortizement, startDuration, cameraDistanceAmortizement, t);
	}
	#endregion
}
