/*
 * Spins the object about world up every frame, starting from its rotation in Awake, with an angle
 * offset by its z position.
 */
using UnityEngine;

// Auto-rotates decorations

public class RotateAroundYAxis : MonoBehaviour
{
    // 1 Turn per second
    private static readonly float _rotationSpeed = 360f;

    private static readonly float _rotationIncreasePerAdvancement = 10f;

    Transform cachedTransform;
    Quaternion baseRotation = Quaternion.identity;

    private void Awake()
    {
        baseRotation = transform.rotation;
        cachedTransform = transform;
    }

    private void Update()
    {
        // The angle comes from Time.time, so it is absolute and does not build up; for example, at
        // 0.5 s and z = 3 it is 180 + 30 = 210 degrees.
        var angle = _rotationSpeed * Time.time + cachedTransform.position.z * _rotationIncreasePerAdvancement;
        cachedTransform.rotation = Quaternion.AngleAxis(angle, Vector3.up) * baseRotation;
    }
}
