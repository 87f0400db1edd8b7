/*
 * Places a subclass's 2D curve in 3D. Curve x runs along the object's local forward axis and curve
 * y along local up, and the object's matrix then maps the result to world space. InitForProjectile
 * stretches local z so that the curve point at x 1, y 0 lands on the aim point.
 */
using UnityEngine;

public abstract class Abstract2DFunction : MonoBehaviour {

    public Vector3 GetPosition(float t)
    {
        return transform.localToWorldMatrix.MultiplyPoint3x4(GetUnitTransformPosition(t));
    }

    public Vector3 GetUnitTransformPosition(float t)
    {
        Vector2 r = Get2DPosition(t);
        return new Vector3(0, r.y, r.x);
    }

    public abstract Vector2 Get2DPosition(float t);

    public virtual Vector3 InitForProjectile(Vector3 vFrom, Vector3 vAim, params float[] argsControl)
    {
        transform.position = vFrom;
        transform.LookAt(vAim);

        Vector3 localScale = transform.localScale;
        localScale.z = (vAim - vFrom).magnitude;
        transform.localScale = localScale;

        return new Vector3(0, 1, 2);
    }

    public void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.green;
        int step = 50;
        for (int i = 0; i < step; ++i)
        {
            Gizmos.DrawLine(GetPosition((float)i / step), GetPosition((float)(i + 1) / step));
        }
    }
}
