/*
 * A UITweener that keeps an object spinning by adding an interpolated Euler rotation to its
 * current rotation on every update.
 */
using UnityEngine;

/// <summary>
/// Keeps rotating the object by an angle interpolated between two rotations.
/// </summary>

public class TweenPermanentRotation : UITweener
{
	Vector3 CurrentAngleRotSpeed;
    public Vector3 from;
	public Vector3 to;
	Transform mTrans;

	public Transform cachedTransform { get { if (mTrans == null) mTrans = transform; return mTrans; } }

    public Quaternion rotation { get { return cachedTransform.localRotation; } set { cachedTransform.localRotation = value; } }
	
	/// <summary>
	/// Rotate adds to the current orientation, so the interpolated angle between from and to is
	/// applied again on every update rather than set as a pose.
	/// </summary>
	protected override void OnUpdate (float factor, bool isFinished) { 
        CurrentAngleRotSpeed=Quaternion.Slerp(Quaternion.Euler(from), Quaternion.Euler(to), factor).eulerAngles;
		cachedTransform.Rotate(CurrentAngleRotSpeed);
	}

    static public TweenPermanentRotation Begin(GameObject go, float duration, Quaternion rot)
	{
		TweenPermanentRotation comp = UITweener.Begin<TweenPermanentRotation>(go, duration);
		comp.from = comp.rotation.eulerAngles;
		comp.to = rot.eulerAngles;

		if (duration <= 0f)
		{
			comp.Sample(1f, true);
			comp.enabled = false;
		}
		return comp;
	}
}
