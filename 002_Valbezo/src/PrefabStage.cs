/*
 * Wraps one stage prefab. The prefab is instantiated either while the initialization list is being
 * gathered or lazily on first entry. Its MenuStage children are hidden, and its own stage tree is
 * initialized on the spot. Enter and leave calls are then forwarded to the instance, which can be
 * destroyed once it has really left.
 */
using UnityEngine;
using System.Collections.Generic;

public class PrefabStage : AbstractStage
{
    [SerializeField]
    private AbstractStage _prefabStage = null;
	private AbstractStage _instantiatedStage = null;

	[SerializeField]
    private bool _parentToMainPopup = false;

	[SerializeField]
	private bool _instantiateOnEnterStage = false;

	[SerializeField]
	private bool _destroyOnLeaveStage = false;

	protected override void OnGatherInitializationList (ref List<AbstractStage> gatheredStageToInit)
	{
		// With _instantiateOnEnterStage set, nothing is created here, so none of the prefab's
		// stages join the caller's list; they are initialized later, inside
		// InstantiateStagePrefab.
		if(_instantiateOnEnterStage)
			return;

		InstantiateStagePrefab();

	}

	void InstantiateStagePrefab ()
	{
		if(_prefabStage == null)
		{
			ValbezoDebug.LogError("[PrefabSubStageStage] Stage has no prefab ! " + name);
			return;
		}

		_instantiatedStage = (AbstractStage)Instantiate(_prefabStage);

		if(_parentToMainPopup)
			_instantiatedStage.transform.parent = AnchorPopup.GetLastAnchorPopup().transform;

		_instantiatedStage.transform.localPosition = Vector3.zero;
		_instantiatedStage.transform.localScale = Vector3.one;

		foreach(MenuStage menu in _instantiatedStage.GetComponentsInChildren<MenuStage>())
		{
			NGUITools.SetActive(menu.gameObject, false);
		}

		List<AbstractStage> initializationStageList = new List<AbstractStage>();
		// The instance gathers with ParentStage as its parent into a fresh local list rather than
		// the caller's list, so its stages are initialized here and nowhere else.
		_instantiatedStage.GatherInitializationList(ParentStage, ref initializationStageList);
		foreach(AbstractStage stage in initializationStageList)
		{
			// Init is called again and again within the same frame until it returns true.
			while(!stage.Init())
			{
				
			}
		}
	}

	protected override void OnEnterStage ()
	{
		if(_instantiateOnEnterStage && _instantiatedStage == null)
			InstantiateStagePrefab();

		if(_instantiatedStage != null)
			_instantiatedStage.EnterStage();
	}

	protected override void OnLeaveStage ()
	{
		if(_instantiatedStage == null)
			return;

		// The handler is attached before LeaveStage so that a leave completing during that call is
		// still caught.
		if(_destroyOnLeaveStage)
			_instantiatedStage.onReallyLeaveStageEvent += DestroyStageOnLeave;

		_instantiatedStage.LeaveStage();

		// Clearing the reference lets the next OnEnterStage build a fresh instance, but only when
		// _instantiateOnEnterStage is also set; otherwise no instance exists after this.
		if(_destroyOnLeaveStage)
			_instantiatedStage = null;
	}

	void DestroyStageOnLeave (AbstractStage sender)
	{
		// Unsubscribing first makes the handler run once per leave.
		sender.onReallyLeaveStageEvent -= DestroyStageOnLeave;

		MonoBehaviour.Destroy(sender.gameObject);
	}

}
