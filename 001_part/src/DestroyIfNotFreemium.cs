/*
 * Removes its game object on wake-up unless the game runs as freemium.
 */
using UnityEngine;

public class DestroyIfNotFreemium : MonoBehaviour
{
	void Awake ()
	{
		if (!HighLevelGameFlow.IsFreemium) 
		{
			Destroy(gameObject);
		}
	}
}
