/*
 * Treats each direct child GameObject that carries an AbstractStage as a sub-stage, indexed in the
 * order Unity returns them. Names map to positions for GoToStage and SetFirstStage. Entering shows
 * the child at _firstStageIndex when that index is in range, and leaving hides whichever child is
 * current.
 */
using UnityEngine;
using System.Collections.Generic;

public class SubStageStageByChildren : SubStageInterface
{
	private List<AbstractStage> _stageList = null;

	protected override void OnGatherInitializationList(ref List<AbstractStage> gatheredStageToInit)
	{
		_stageList = new List<AbstractStage>();
		int stageIndex = 0;
		// GetComponentsInChildren also returns this object's own stage and, by default, only
		// active objects; the parent test below keeps direct children only.
		foreach(AbstractStage child in GetComponentsInChildren<AbstractStage>())
		{
			if(
				child != this
				&& child.transform.parent == transform)
			{
				if(_subStagesByName.ContainsKey(child.name))
				{
					Debug.LogError("[NamedSubStageStage] There is already a stage named " + child.name);
				}
				else
				{
					child.GatherInitializationList(this, ref gatheredStageToInit);
					_subStagesByName.Add(child.name, stageIndex);
					_stageList.Add(child);
					++stageIndex;
				}
			}
		}
	}

	protected override void OnEnterStage()
	{
		// If _firstStageIndex is past the end of the list, no child is entered and _currentStage
		// stays null.
		if(_stageList.Count > _firstStageIndex)
		{
			_currentStage = _stageList[_firstStageIndex];
			_currentStage.EnterStage();
		}
	}

	protected override void OnLeaveStage()
	{
		// The null check covers an entry where no child was entered.
		if(_currentStage != null)
		{
			_currentStage.LeaveStage();
		}

		_currentStage = null;
	}

	public override void GoToStage(string name)
	{
		if(!StageIsActive )
		{
			Debug.LogError("[NamedSubStageStage] Stage is not actif yet!");
			return;
		}
			
				
		// Names are those of child GameObjects, so renaming a child in the scene changes the
		// string GoToStage needs.
		if(!_subStagesByName.ContainsKey(name))
		{
			Debug.LogError("[NamedSubStageStage] There is no sub-stage named " + name + "(game object = " + gameObject.name +")");
			return;			
		}   
		
		if(_currentStage != null)
		{
			_currentStage.LeaveStage();
		}
		_currentStage = _stageList[_subStagesByName[name]];
		_currentStage.EnterStage ();
	}

	public override void SetFirstStage (string name)
	{
		if(_subStagesByName.ContainsKey(name))
		{
			_firstStageIndex = _subStagesByName[name];
			return;
		}
		Debug.LogError("[NamedSubStageStage] There is no sub-stage named " + name);
	}

	public override bool ContainsName (string name)
	{
		return _subStagesByName.ContainsKey(name);
	}
}
