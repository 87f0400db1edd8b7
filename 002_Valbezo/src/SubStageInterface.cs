/*
 * Base for stages that show one named child at a time: _subStagesByName maps a name to an index
 * that each subclass resolves to a stage, _currentStage is the child entered, and _firstStageIndex
 * picks the child entered on entry.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class SubStageInterface : AbstractStage
{
	#region inspector
	[SerializeField]
	protected int _firstStageIndex = 0;
	#endregion

	protected AbstractStage _currentStage = null;

	protected Dictionary<string, int> _subStagesByName = new Dictionary<string, int>();

	public AbstractStage CurrentStage
	{
		get { return _currentStage; }
	}

	public abstract void GoToStage(string name);
	public abstract void SetFirstStage(string name);
	public abstract bool ContainsName(string name);
}
