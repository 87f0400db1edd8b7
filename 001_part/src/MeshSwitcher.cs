/*
 * Assigns a random mesh from the list to the object's mesh filter on each enable; nothing changes
 * when the filter is missing or the list is empty.
 */
using UnityEngine;
using System.Collections.Generic;

public class MeshSwitcher : MonoBehaviour 
{
	[SerializeField]
	private List<Mesh> _possibleMeshes = new List<Mesh>();
	
	private void OnEnable()
	{
		MeshFilter meshFilter = GetComponent<MeshFilter>();
		if (meshFilter != null && _possibleMeshes.Count > 0)
		{
			meshFilter.mesh = _possibleMeshes[Random.Range(0, _possibleMeshes.Count)];
		}
	}
}
