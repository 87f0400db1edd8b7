/*
 * Spawns one prefab chosen at random from a list at the placeholder's own position and needs no
 * progressive population.
 */
using UnityEngine;
using System.Collections.Generic;

public class MultipleChoiceItemPlaceholder : ItemPlaceholder
{
    [SerializeField]
    private List<GameObject> _possiblePrefabs = new List<GameObject>();

    protected override bool Populate(float speedScale, float speed)
    {
        if (_possiblePrefabs.Count > 0)
        {
            // The int overload's upper bound is exclusive, so every entry can be picked with equal
            // chance; a null entry spawns nothing.
            GameObject randomPrefab = _possiblePrefabs[Random.Range(0, _possiblePrefabs.Count)];
            if (randomPrefab != null)
            {
                IntegrateObjectByPrefab(randomPrefab, transform.position, speedScale, speed);
            }
        }
        // Always false: nothing is left for ProgressivePopulate.
        return false;
    }

    public override void DrawGizmos(float speedScale, float speed, Vector3 simulatedCharacterPos)
    {
        Gizmos.color = Color.cyan;
        Gizmos.DrawWireSphere(transform.position, 1);
    }

}
