/*
 * Groups child collision items so a hit on any one disables the colliders of all of them, the hit
 * item included, and the group reacts once.
 */
using UnityEngine;

public class CompoundCollisionItems : MonoBehaviour
{	
	void Start()
	{
		 AbstractCollisionItem[] children = GetComponentsInChildren<AbstractCollisionItem>();
		foreach (AbstractCollisionItem item in children)
		{
			item.SetCompoundedObject(this);
		}
	}
	
	public void Trigger()
	{
		// Children are looked up again on each trigger.
		AbstractCollisionItem[] children = GetComponentsInChildren<AbstractCollisionItem>();
		foreach (AbstractCollisionItem item in children)
		{
			item.collider.enabled = false;
		}
	}
}
