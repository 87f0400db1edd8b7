/*
 * Plays pooled one-shot effects by prefab through a singleton that is set in Awake. Init is called
 * with increasing indices; each call starts one Pool and registers it under its prefab, and it
 * returns true once all are started. The play methods take an instance, position it, optionally
 * parent it to a target, and start its SimpleFx. The completion callback returns the instance to
 * its pool.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class FxPools : MonoBehaviour
{
    private static FxPools _instance = null;
    public static FxPools Instance {get{return _instance;}}

    void Awake()
    {
        _instance = this;
    }

    [SerializeField]
    private List<Pool> _fxPools = new List<Pool>();
    private Dictionary<GameObject, Pool> _fxPoolsByPrefab = new Dictionary<GameObject, Pool>();

    public bool Init(int initIndex)
    {
        if (initIndex >= _fxPools.Count)
        {
            return true;
        }

        // The creation callback deactivates each new instance so it waits in the pool unused.
        _fxPools[initIndex].Start(gameObject, Pool.DeactivateBasicFunction, Pool.ActivateBasicFunction, Pool.DeactivateBasicFunction);
        // Dictionary.Add throws if two pools share a prefab or if the same index is initialized
        // twice.
        _fxPoolsByPrefab.Add(_fxPools[initIndex].Prefab, _fxPools[initIndex]);

        return false;
    }

    public void PlayAtPosition(GameObject prefab, Vector3 position)
    {
        if (!_fxPoolsByPrefab.ContainsKey(prefab))
        {
            ValbezoDebug.LogError("[FxPools] Prefab " + prefab.name + " is not in the fx pool.");
            return;
        }

        GameObject go = _fxPoolsByPrefab[prefab].GetInstance();
        // A null instance means nothing is played and no error is logged.
        if (go == null)
        {
            return;
        }

        SimpleFx simpleFx = go.GetComponent<SimpleFx>();
        if (simpleFx == null)
        {
            ValbezoDebug.LogError("[FxPools] There is no simpleFx component on prefab " + prefab.name + ".");
            // The unusable instance is handed back to its pool rather than left active.
            go.GetComponent<AutoDisposablePooledObject>().AutoDispose();
            return;
        }

        simpleFx.transform.position = position;
        simpleFx.StartFx((thisFx) => 
        {
            // Completion callback: returns the effect to its pool when SimpleFx reports that it is
            // finished.
            thisFx.GetComponent<AutoDisposablePooledObject>().AutoDispose();// This will not be executed synchronously and the life cycle will continue
        });
    }

    public void PlayOnTransform(GameObject prefab, Vector3 position, Transform target)
    {
        if (!_fxPoolsByPrefab.ContainsKey(prefab))
        {
            ValbezoDebug.LogError("[FxPools] Prefab " + prefab.name + " is not in the fx pool.");
            return;
        }

        GameObject go = _fxPoolsByPrefab[prefab].GetInstance();
        if (go == null)
        {
            return;
        }

        SimpleFx simpleFx = go.GetComponent<SimpleFx>();
        if (simpleFx == null)
        {
            ValbezoDebug.LogError("[FxPools] There is no simpleFx component on prefab " + prefab.name + ".");
            go.GetComponent<AutoDisposablePooledObject>().AutoDispose();
            return;
        }

        simpleFx.transform.position = position;
        // Position is set before parenting; assigning transform.parent keeps the world position,
        // so the effect starts there and then follows target.
        simpleFx.transform.parent = target;
        simpleFx.StartFx((thisFx) => 
        {
            // Back under the pools' object, so a finished effect no longer follows the target.
            thisFx.transform.parent = transform;
            thisFx.GetComponent<AutoDisposablePooledObject>().AutoDispose();// This will not be executed synchronously and the life cycle will continue
        });
    }
}
