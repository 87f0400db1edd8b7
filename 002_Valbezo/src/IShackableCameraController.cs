/*
 * Camera shake requests. One-shot amortized random shakes return nothing, while looping ones
 * return an AmortizedRandomShake handle. Each longer overload also takes a
 * cameraDistanceAmortizement and a Transform.
 */
using UnityEngine;

public interface IShackableCameraController
{
	void AddAmortizedRandomShake(float scale, float frequency, float duration, float amortizement, float startDuration );
	void AddAmortizedRandomShake(float scale, float frequency, float duration, float amortizement, float startDuration, float cameraDistanceAmortizement, Transform t );
	AmortizedRandomShake AddLoopingRandomShake(float scale, float frequency, float duration, float amortizement, float startDuration );
	AmortizedRandomShake AddLoopingRandomShake(float scale, float frequency, float duration, float amortizement, float startDuration, float cameraDistanceAmortizement, Transform t );
}
