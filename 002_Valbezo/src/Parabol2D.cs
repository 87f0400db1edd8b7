using UnityEngine;

/// <summary>
/// Unit parabola y = -4x(x - 1): zero at x = 0 and 1, peak height 1 at x = 0.5.
/// </summary>
public class Parabol2D : Abstract2DFunction
{
    private float getFirstRoot(float hb)
    {
        return (1 - Mathf.Sqrt(1 - hb)) * 0.5f;
    }

    private float GetY(float x)
    {
        return -4 * x * (x - 1);
    }

    public override Vector2 Get2DPosition(float x)
    {
        return new Vector2(x, GetY(x));
    }

    /// <summary>
    /// argsControl[0] is the extra height above the start; the transform is scaled so the arc peaks
    /// at vFrom.y + hb and ends on vAim.
    /// </summary>
    public override Vector3 InitForProjectile(Vector3 vFrom, Vector3 vAim, params float[] argsControl)
    {
        float hb = argsControl[0];
        float k = vFrom.y + hb - vAim.y;
        float hb2 = (vFrom.y - vAim.y) / k;
        float rx0;
        float dS;
        float rx0b;
        // When the start lies too far below the target for that height, the arc is raised to peak
        // as far above the target as the start lies below it.
        if (hb2 <= -1 || hb2 > 1)
        {
            k = vAim.y - vFrom.y;
            hb2 = -1;
            rx0b = getFirstRoot(hb2);
        }
        else
        {
            // rx0b is the unit x where the rising side reaches the start height; it is negative,
            // so the start sits before the origin, when the start is below the target.
            rx0b = getFirstRoot(hb2);
        }
        Vector3 vFlat = vFrom;
        vFlat.y = vAim.y;
        dS = (vAim - vFlat).magnitude;
        // Scales z so the span from rx0b to 1 covers the flat distance; for rx0b = -0.5 and dS =
        // 3, rx0 is 2.
        rx0 = dS / (1 - rx0b);
        transform.position = vFlat;
        transform.LookAt(vAim);
        // Shifts the origin back so unit x = rx0b lands on the start point.
        transform.position = vFlat - transform.forward * rx0b * rx0;
        transform.localScale = new Vector3(1, k, rx0);

        return new Vector3(rx0b, 1, 1.5f);
    }
}
