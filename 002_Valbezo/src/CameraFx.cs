/*
 * Base for camera effects that return an offset from Update(dt) each frame until IsFinished. It
 * holds a ring of eight unit directions in the XY plane for subclasses to step through.
 */
using UnityEngine;

public abstract class CameraFx
{
	protected static readonly float sqrt2By2 = Mathf.Sqrt(2) * 0.5f;

	protected static readonly Vector3[] _randomShakeNormalizedPoints = new Vector3[]
	{
		new Vector3(1f, 0f,     0f),
		new Vector3(-sqrt2By2, sqrt2By2, 0f),
		new Vector3(0f, -1f,    0f),
		new Vector3(sqrt2By2, sqrt2By2, 0f),
		new Vector3(-1f, 0f,    0f),
		new Vector3(sqrt2By2, -sqrt2By2, 0f),
		new Vector3(0f,  1f,    0f),
		new Vector3(-sqrt2By2, -sqrt2By2, 0f),
	};

	public abstract bool IsFinished { get; }

	public abstract Vector3 Update(float dt);
}
