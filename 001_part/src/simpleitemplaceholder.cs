/*
 * Placeholder that places one configured prefab at its own position through the base class,
 * passing on both speed values.
 */
using UnityEngine;

public class SimpleItemPlaceholder : ItemPlaceholder
{
    [SerializeField]
    private GameObject _prefab;

    protected override bool Populate(float speedScale, float speed)
    {
        IntegrateObjectByPrefab(_prefab, transform.position, speedScale, speed);

        // Returning false means this placeholder never needs progressive population.
        return false;
    }

    public override void DrawGizmos(float speedScale, float speed, Vector3 simulatedCharacterPos)
    {
        Gizmos.color = Color.cyan;
        Gizmos.DrawWireSphere(transform.position, 1.0f);
        DrawGizmosObjectByPrefab(_prefab, transform.position, speedScale, speed, simulatedCharacterPos);
    }
}
