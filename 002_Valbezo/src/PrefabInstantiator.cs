/*
 * On Awake, instantiates every non-null prefab in the list and, when autoParent is set, puts each
 * one under this object.
 */
using System.Collections.Generic;
using UnityEngine;

public class PrefabInstantiator : MonoBehaviour 
{
	[SerializeField]
	List<GameObject> prefabs = new List<GameObject>();
	
	[SerializeField]
	bool autoParent = true;
	
	private void Awake()
	{
        foreach (GameObject prefab in prefabs)
        {
            if (prefab == null)
            {
                continue;
            }
            
            GameObject go = Instantiate(prefab) as GameObject;

            if (autoParent)
            {
                // Setting parent makes Unity adjust local values to keep the world pose, so the
                // prefab's own local scale, position and rotation are saved and restored.
                Vector3 initialLocalScale = go.transform.localScale;
                Vector3 initialLocalPosition = go.transform.localPosition;
                Quaternion initialLocalRotation = go.transform.localRotation;

                go.transform.parent = transform;
                go.transform.localScale = initialLocalScale;
                go.transform.localPosition = initialLocalPosition;
                go.transform.localRotation = initialLocalRotation;
            }
        }
	}
}
