/*
 * Holds a light-shaft renderer and a material reference hidden from the Inspector.
 */
using UnityEngine;

public class LightShaft : MonoBehaviour {

	public Renderer lightShaftRenderer;
	
	[HideInInspector]
	public Material material;
}
