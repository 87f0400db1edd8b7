/*
 * Pins the object's height to 0.05 after each frame's movement, keeping x and z.
 */
using UnityEngine;

public class ForceHeight : MonoBehaviour 
{
	private void LateUpdate () 
	{
		Vector3 pos = transform.position;
		pos.y = 0.05f;
		transform.position = pos;
	}
}
