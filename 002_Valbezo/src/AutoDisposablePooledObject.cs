/*
 * Lets a pooled GameObject return itself to its assigned Pool, and does nothing without one.
 */
using UnityEngine;

public class AutoDisposablePooledObject : MonoBehaviour
{
	private Pool thePool;

	public Pool ThePool
	{
		get
		{
			return thePool;
		}

		set
		{
			thePool = value;
		}
	}

	public void AutoDispose()
	{
		if (thePool != null)
		{
			thePool.DisposeInstance(gameObject);
		}
	}
}
