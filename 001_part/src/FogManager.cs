/*
 * On start, switches shaders to the Unity fog keyword and turns fog on.
 */
using UnityEngine;

public class FogManager : MonoBehaviour
{
	void Start ()
	{
		Shader.DisableKeyword("CUSTOM_FOG");
		Shader.EnableKeyword("UNITY_FOG");
		RenderSettings.fog = true;
	}
}
