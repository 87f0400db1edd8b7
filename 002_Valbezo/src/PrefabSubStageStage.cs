/*
 * Builds sub-stages from a list of prefabs. Each prefab is instantiated once while the
 * initialization list is gathered, parked inactive, renamed to the prefab's name and registered in
 * _subStagesByName under its index in the instance list. The stages inside it are appended to the
 * shared initialization list. Entering activates the instance at _firstStageIndex, and GoToStage
 * leaves the current instance and enters the named one.
 */
using UnityEngine;
using System.Collections.Generic;

public class PrefabSubStageStage : SubStageInterface
{
	#region inspector
	[SerializeField]
	private List<AbstractStage> _subStagesPrefabs = new List<AbstractStage>();	
	#endregion

	private List<AbstractStage> _subStagesInstantiated = new List<AbstractStage>();

	public List<AbstractStage> SubStagesPrefab
	{
		get { return _subStagesPrefabs; }
	}

	protected override void OnGatherInitializationList(ref List<AbstractStage> gatheredStageToInit)
	{
		// Null entries and names already registered are logged and skipped, so they never get an
		// instance.
		for(int i=0 ; i<_subStagesPrefabs.Count ; ++i)
		{
			AbstractStage subStagePrefab = _subStagesPrefabs[i];

			if(subStagePrefab == null)
			{
				ValbezoDebug.LogError("[PrefabSubStageStage] Stage at index " + i + " is null.");
				continue;
			}
			else if(_subStagesByName.ContainsKey(subStagePrefab.name))
			{
				ValbezoDebug.LogError("[PrefabSubStageStage] There is already a stage named " + subStagePrefab.name);
				continue;
			}

			AbstractStage subStageInstantiated = (AbstractStage)Instantiate(subStagePrefab);
			// add the prefab to the scene where this root stage is
			if(subStageInstantiated is GameScreenStage || subStageInstantiated.GetComponent<UIPanel>() != null || subStageInstantiated.GetComponentInChildren<UIPanel>() != null)
				subStageInstantiated.transform.parent = GameObject.FindObjectOfType<AnchorPopup>().transform;
			else
				subStageInstantiated.transform.parent = transform;

			subStageInstantiated.transform.localPosition = Vector3.zero;
			subStageInstantiated.transform.localScale = Vector3.one;
			// Instances stay inactive until their own EnterStage is called.
			subStageInstantiated.gameObject.SetActive(false);
			// Unity names clones with a "(Clone)" suffix, so the prefab name is restored here to
			// keep GoToStage lookups by prefab name working.
			subStageInstantiated.name = subStagePrefab.name;

			// The instance gathers into the same list this stage received, with this stage as its
			// parent.
			subStageInstantiated.GatherInitializationList(this, ref gatheredStageToInit);

			_subStagesByName.Add(subStagePrefab.name, _subStagesInstantiated.Count);
			_subStagesInstantiated.Add(subStageInstantiated);
		}
	}

	
	protected override void OnEnterStage()
	{
		_currentStage = _subStagesInstantiated[_firstStageIndex];
		_currentStage.EnterStage();
	}
	
	protected override void OnLeaveStage()
	{
		_currentStage.LeaveStage();
		_currentStage = null;
	}
	
	public override void GoToStage(string name)
	{
		// Switching is refused until this stage has been entered, because _currentStage is only
		// set on entry.
		if(!StageIsActive )
		{
			ValbezoDebug.LogError("[PrefabSubStageStage] Stage is not actif yet!");
			return;
		}
			
				
		if(!_subStagesByName.ContainsKey(name))
		{
			ValbezoDebug.LogError("[PrefabSubStageStage] There is no sub-stage named " + name);
			return;			
		}   
		
		// Asking for the stage that is already current still leaves it and enters it again.
		_currentStage.LeaveStage();
		_currentStage = _subStagesInstantiated[_subStagesByName[name]];
		_currentStage.EnterStage ();
	}
	
	public override void SetFirstStage (string name)
	{
		if(_subStagesByName.ContainsKey(name))
		{
			// Only the next entry uses the new first stage; the stage currently shown does not
			// change.
			_firstStageIndex = _subStagesByName[name];
			return;
		}
		ValbezoDebug.LogError("[PrefabSubStageStage] There is no sub-stage named " + name);
	}
	
	public override bool ContainsName (string name)
	{
		return _subStagesByName.ContainsKey(name);
	}
	
}
