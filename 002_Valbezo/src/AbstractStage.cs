/*
 * Base lifecycle for stages in a hierarchy. A parent stage first gathers itself and its
 * descendants into one flat list, which also records each child's parent. Init then runs each
 * stage's OnInit. EnterStage and LeaveStage flip the active flag, run the subclass hook, raise the
 * plain event, and finally call OnEndEnterStage or OnEndLeaveStage. By default those raise the
 * "really" enter or leave events, and subclasses can override them to delay that signal.
 * GetStageInParent walks the parent links upward.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class AbstractStage : MonoBehaviour
{
	// valued set by the parent. usefull to query stage in hierarchy
	private AbstractStage			_parentStage					= null;
	private bool					_gatheredIntoInitializationList;
	private bool					_initialized;
	private	bool					_stageIsActive;
	
	// callbacks for parent
	public event System.Action			onEnterStageEvent;
	public event System.Action			onLeaveStageEvent;
	public event System.Action<AbstractStage>	onReallyEnterStageEvent;
	public event System.Action<AbstractStage>	onReallyLeaveStageEvent;
	
	// getters
	public AbstractStage	ParentStage						{ get { return _parentStage; } }
	public bool				GatheredIntoInitializationList	{ get { return _gatheredIntoInitializationList; } }
	public bool				Initialized						{ get { return _initialized; } }
	
	[System.Obsolete("use StageIsActive instead")]
	public bool				Active							{ get { return _stageIsActive; } }
	
	public bool				StageIsActive					{ get { return _stageIsActive; } }
	
	// helper methods called by the parent stage
	public void GatherInitializationList(AbstractStage parentStage, ref List<AbstractStage> gatheredStageToInit)
	{
		// A stage gathered a second time only logs a warning, so the parent recorded on the first
		// gather stays in place.
		if (_gatheredIntoInitializationList)
		{
			if (_initialized)
			{
				ValbezoDebug.LogWarning ("[AbstractStage] Gathered into Init list but already gathered and initialized " +
				                       "( this might be normal under certain circomstances )!");
			}
			else
			{
				ValbezoDebug.LogWarning ("[AbstractStage] Gathered into Init list but already gathered " +
				                       "( this might be normal under certain circomstances )!");
			}
		}
		else
		{
			_parentStage = parentStage;
			
			// The stage adds itself before recursing, so a parent always comes ahead of its
			// children in the list.
			gatheredStageToInit.Add (this);
			OnGatherInitializationList (ref gatheredStageToInit);
			
			_gatheredIntoInitializationList = true;
		}
	}
	public bool Init()
	{
		if (_initialized)
		{
			ValbezoDebug.LogError ("[AbstractStage] Init but already initialized!");
			// Calling Init again counts as success, so callers do not treat it as a failure.
			return true;
		}
		
		// When OnInit returns false, _initialized stays false and Init may be retried later.
		if (OnInit ())
		{
			_initialized = true;
			return true;
		}
		
		return false;
	}
	public void EnterStage()
	{
		if (_stageIsActive)
		{
			ValbezoDebug.LogError ("[AbstractStage] EnterStage but already in active!");
			return;
		}
		
		// The flag is set before the hooks run, so OnEnterStage and event handlers already see
		// StageIsActive as true.
		_stageIsActive = true;
		OnEnterStage();
		if (onEnterStageEvent != null)
		{
			onEnterStageEvent();
		}
		OnEndEnterStage();
	}	
	public void LeaveStage()
	{
		if (!_stageIsActive)
		{
			ValbezoDebug.LogError ("[AbstractStage] LeaveStage but already not active!");
			return;
		}
		
		// The flag is cleared before the hooks run, so leave handlers already see StageIsActive as
		// false.
		_stageIsActive = false;
		OnLeaveStage();
		if (onLeaveStageEvent != null)
		{
			onLeaveStageEvent();
		}
		OnEndLeaveStage();
	}
	
	// callbacks defined by concrete stage
	protected virtual void OnGatherInitializationList(ref List<AbstractStage> gatheredStageToInit) {}
	protected virtual bool OnInit() { return true; }

	protected virtual void OnEnterStage() { }
	protected virtual void OnLeaveStage() { }

	protected void RaiseReallyEnterEvent() { if (onReallyEnterStageEvent != null) onReallyEnterStageEvent(this); }
	protected void RaiseReallyLeaveEvent() { if (onReallyLeaveStageEvent != null) onReallyLeaveStageEvent(this); }

	protected virtual void OnEndEnterStage() 
	{
		RaiseReallyEnterEvent();
	}
	protected virtual void OnEndLeaveStage() 
	{
		RaiseReallyLeaveEvent();
	}
}


public static class StageExtensions
{
	public static T GetStageInParent<T>(this AbstractStage self) where T:AbstractStage
	{
		// Full type names are compared, so only an exact type matches. For example,
		// GetStageInParent<PausableStage>() called on a BasicGameStage skips it and checks its
		// parent.
		if (typeof(T).ToString() == self.GetType().ToString())
			return self as T;
		
		if (self.ParentStage != null)
			return self.ParentStage.GetStageInParent<T>();
		
		return null;
	}
}
