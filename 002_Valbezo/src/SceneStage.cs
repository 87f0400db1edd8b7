/*
 * A stage bound to a scene. Entering while a different scene is loaded starts an asynchronous
 * load, optionally shows a loading object, and postpones entering the child stages. Update
 * finishes that entry once Unity reports that loading has ended.
 */
using UnityEngine;

public class SceneStage : SubStageStageByChildren 
{
	#region inspector

	[SerializeField]
	private string _sceneName = string.Empty;

	[SerializeField]
	private GameObject _containerLoading = null;

	#endregion

	private GameObject _currentLoadingObj = null;

	private bool _bNeedToCallEnterStage = false;

	#region AbstractStage

	protected override void OnEnterStage ()
	{
		if(Application.loadedLevelName != _sceneName)
		{
			LoadLevel();
			return;
		}
		base.OnEnterStage ();
	}

	void LoadLevel()
	{
		Application.LoadLevelAsync(_sceneName);
		_bNeedToCallEnterStage = true;

		if(_containerLoading != null)
		{
			_currentLoadingObj = (GameObject)Instantiate(_containerLoading);
			_currentLoadingObj.SetActive(true);
			// The loading object is marked to survive the scene change it covers; otherwise the
			// load would destroy it.
			DontDestroyOnLoad(_currentLoadingObj);
		}
	}

	protected override void OnLeaveStage ()
	{
		base.OnLeaveStage ();
	}
	
	void Update()
	{
		// Polled every frame: the first frame with no level loading removes the loading object,
		// enters the child stages and clears the flag, so this runs once per load.
		if(!Application.isLoadingLevel && _bNeedToCallEnterStage)
		{
			if(_currentLoadingObj != null)
			{
				Destroy(_currentLoadingObj);
				_currentLoadingObj = null;
			}

			base.OnEnterStage ();
			_bNeedToCallEnterStage = false;
		}
	}

	#endregion

}
