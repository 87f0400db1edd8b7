using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Enters and leaves all substages together, and raises its own "really" event only after every
/// substage has raised its own.
/// </summary>
public class ConcurentStages : AbstractStage
{
	[SerializeField]
	private List<AbstractStage>	_concurrentStages	= new List<AbstractStage> ();

	private bool _inTransition;
	private int _numberOfSubstageInTransition;

	protected override void OnGatherInitializationList(ref List<AbstractStage> gatheredStageToInit)
	{
		foreach(AbstractStage stage in _concurrentStages)
		{
			if (stage == null)
			{
				ValbezoDebug.LogError ("[Stage] invalid concurrent stage ! " + name);
				return;
			}
			
			stage.GatherInitializationList(this, ref gatheredStageToInit);
		}
	}
	
	protected override void OnEnterStage()
	{
		// While the loop runs, substages that finish synchronously only decrement the counter, so
		// the event is raised once after the loop rather than early.
		_inTransition = true;
		foreach (AbstractStage stage in _concurrentStages)
		{
			++_numberOfSubstageInTransition;
			stage.onReallyEnterStageEvent += OnReallyEnterSubStage;
			stage.EnterStage ();
		}
		_inTransition = false;

		// no substage, we need to make the callback
		if (_numberOfSubstageInTransition == 0)
		{
			RaiseReallyEnterEvent();
		}
	}
	
	protected override void OnLeaveStage()
	{
		_inTransition = true;
		foreach (AbstractStage stage in _concurrentStages)
		{
			++_numberOfSubstageInTransition;
			stage.onReallyLeaveStageEvent += OnReallyLeaveSubStage;
			stage.LeaveStage ();
		}
		_inTransition = false;

		// no substage, we need to make the callback
		if (_numberOfSubstageInTransition == 0)
		{
			RaiseReallyLeaveEvent();
		}
	}
	
	private void OnReallyEnterSubStage(AbstractStage sender)
	{
		--_numberOfSubstageInTransition;
		if (!_inTransition && _numberOfSubstageInTransition == 0)
		{
			RaiseReallyEnterEvent();
		}
		
		// The handler unsubscribes after firing so that the next transition does not count this
		// substage twice.
		sender.onReallyEnterStageEvent -= OnReallyEnterSubStage;
	}
	
	private void OnReallyLeaveSubStage(AbstractStage sender)
	{
		--_numberOfSubstageInTransition;
		if (!_inTransition && _numberOfSubstageInTransition == 0)
		{
			RaiseReallyLeaveEvent();
		}
		
		sender.onReallyLeaveStageEvent -= OnReallyLeaveSubStage;
	}

	// overriden to avoid the substage to trigger this, since we don't want to leave this state immediately
	protected override void OnEndEnterStage()
	{
		// do nothing. leave the handling to finalize to concurrent menu.	
	}
	protected override void OnEndLeaveStage() 
	{
		// do nothing. leave the handling to finalize to concurrent menu.		
	}
	
	/// <summary>
	/// Returns the first substage assignable to T, subclasses included, or null.
	/// </summary>
	public T GetConcurrentStageOfType<T>() where T:AbstractStage
	{
		foreach (AbstractStage stage in _concurrentStages)
		{
			if (stage is T)
			{
				return stage as T;
			}
		}
		
		return null;
	}
}
