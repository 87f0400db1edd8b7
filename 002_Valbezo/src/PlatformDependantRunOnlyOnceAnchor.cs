/*
 * Sets the UIAnchor on this GameObject to run only once, at start.
 */
using UnityEngine;

[RequireComponent(typeof(UIAnchor))]
public class PlatformDependantRunOnlyOnceAnchor : MonoBehaviour 
{
	private void Start ()
	{
		GetComponent<UIAnchor>().runOnlyOnce = true;
	}
	
}
