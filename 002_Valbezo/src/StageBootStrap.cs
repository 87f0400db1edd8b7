/*
 * Starts the stage system. Start gathers the whole tree under _rootStage, calls Init on each
 * gathered stage until it returns true, and then enters the root. Unless _allowDestroyOnLoad is
 * set, the object survives scene loads, and Awake destroys any later copy so that only one
 * persistent bootstrap stays.
 */
using System.Collections.Generic;
using UnityEngine;

public class StageBootStrap : MonoBehaviour
{
	#region inspector
	[SerializeField]
	private AbstractStage _rootStage = null;

	[SerializeField]
	private bool _allowDestroyOnLoad = false;
	#endregion

	static StageBootStrap _instance = null;

	void Awake()
	{
		// With _allowDestroyOnLoad set, the instance is never registered, so extra copies are not
		// detected or removed.
		if(_allowDestroyOnLoad)
			return;

		if(_instance != null)
		{
			Debug.LogWarning("[StageBootStrap] Another instance has been detected. Destroying myself!");
			Destroy(gameObject);
		}
		else
		{
			_instance = this;
		}
	}

	void Start ()
	{
		List<AbstractStage> initializationStageList = new List<AbstractStage>();
		// A null parent marks _rootStage as the top of the tree.
		_rootStage.GatherInitializationList(null, ref initializationStageList);
		foreach(AbstractStage stage in initializationStageList)
		{
			while(!stage.Init())
			{

			}
		}

		_rootStage.EnterStage();
		
		if(!_allowDestroyOnLoad)
			DontDestroyOnLoad(gameObject);
	}
	
}
