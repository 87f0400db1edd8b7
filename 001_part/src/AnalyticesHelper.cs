/*
 * Starts analytics on wake-up and reports application quit to the game flow.
 */
using UnityEngine;

public class AnalyticesHelper : MonoBehaviour
{
	
	void Awake()
	{
		HighLevelGameFlow.AnalyticsInit();
	}
	
	void OnApplicationQuit()
	{
		HighLevelGameFlow.ApplicationWillQuit();
	}
}
