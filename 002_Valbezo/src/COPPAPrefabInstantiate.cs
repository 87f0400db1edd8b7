/*
 * Spawns a copy of the assigned prefab when this component wakes.
 */
using UnityEngine;

public class COPPAPrefabInstantiate : MonoBehaviour
{
	[SerializeField]
	private GameObject _gameObject;

	private void Awake ()
	{
		Instantiate (_gameObject);
	}
}
