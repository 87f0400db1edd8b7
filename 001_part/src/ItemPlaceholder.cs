/*
 * Forms the base for scene markers that fill part of a level with pooled objects. The public
 * Populate stores the pattern name and calls the subclass's Populate; if that returns true, the
 * caller continues with ProgressivePopulate until it returns true. Every object obtained through
 * IntegrateObjectByPrefab is recorded, so UnPopulate and OnDestroy stop and return all of them.
 */
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public abstract class ItemPlaceholder : MonoBehaviour
{
    private List<GameObject> _population = new List<GameObject>();

    [SerializeField]
    private float _oscillatingAmplitudeRatioAtHit = 0.5f;
    [SerializeField]
    private bool _oscillatingDirectionUpAtHit = true;

    private string _patternName = string.Empty;

    public virtual float Length
    {
        // Zero unless a subclass reports how far along z its content reaches.
        get { return 0; }
    }

    public float MaxZPosition
    {
        get
        {
            return transform.position.z + Length;
        }
    }

    //Return if it need progressive population.
    public bool Populate(float speedScale, float speed, string name)
    {
        // Kept so that items spawned later by ProgressivePopulate are initialized with the same
        // name.
        _patternName = name;
        return Populate(speedScale, speed);
    }

    protected abstract bool Populate(float speedScale, float speed);

    public virtual bool ProgressivePopulate(float upToLocalZPosition)
    {
        // True means nothing is left to place, the right answer for placeholders that place
        // everything in Populate.
        return true;
    }

    public void UnPopulate()
    {
        foreach (GameObject item in _population)
        {
            DisposeObject(item);
        }
        _population.Clear();
    }

    void OnDestroy()
    {
        UnPopulate();
    }

    protected bool IntegrateObjectByPrefab(GameObject prefab, Vector3 position, float speedScale, float speed)
    {
        // A null result counts as a failed spawn: nothing is recorded and false is returned, which
        // CurveItemPlaceholder treats as a signal to stop.
        GameObject item = InGameStageOceanRun.Instance.GetObjectFromPrefab(prefab);

        if (item != null)
        {
            item.transform.position = position;
            if (ShouldInit)
            {
                // Includes inactive children, and every component receives the same initialization
                // info built from this placeholder's oscillation settings and pattern name.
                AbstractItemComponent[] components = item.GetComponentsInChildren<AbstractItemComponent>(true);
                foreach (AbstractItemComponent component in components)
                {
                    component.Init(new AbstractItemComponent.ItemInitializationInfo(speedScale, speed, _oscillatingAmplitudeRatioAtHit, _oscillatingDirectionUpAtHit, _patternName));
                }
            }
            _population.Add(item);
        }
        else
        {
            return false;
        }

        return true;
    }

    protected bool DrawGizmosObjectByPrefab(GameObject prefab, Vector3 position, float speedScale, float speed, Vector3 simulatedCharacterPos)
    {
        if (prefab != null)
        {
            // Works on the prefab asset's components rather than on a spawned instance, so the
            // preview needs no pool.
            AbstractItemComponent[] components = prefab.GetComponentsInChildren<AbstractItemComponent>(true);
            foreach (AbstractItemComponent component in components)
            {
                component.DrawGizmos(position, new AbstractItemComponent.ItemInitializationInfo(speedScale, speed, _oscillatingAmplitudeRatioAtHit, _oscillatingDirectionUpAtHit, _patternName), simulatedCharacterPos);
            }
        }

        // False for a missing prefab lets callers stop previewing.
        return prefab != null;
    }

    private void DisposeObject(GameObject obj)
    {
        AbstractItemComponent[] components = obj.GetComponentsInChildren<AbstractItemComponent>(true);
        foreach (AbstractItemComponent component in components)
        {
            // Components are stopped before the object goes back, so behavior such as MovingItem's
            // lane actions ends first.
            component.Stop();
        }
        // Expects an AutoDisposablePooledObject on the root of every spawned object.
        obj.GetComponent<AutoDisposablePooledObject>().AutoDispose();
    }

    public abstract void DrawGizmos(float speedScale, float speed, Vector3 simulatedCharacterPos);

    private bool ShouldInit
    {
        get { return true; }
    }
}
