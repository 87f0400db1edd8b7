/// <summary>
/// Menu stage component. Defines common interface for MenuStage components.
/// </summary>
using UnityEngine;

/// <summary>
/// Hooks a MenuStage calls on every such component among its children, before and after each
/// transition.
/// </summary>
public abstract class MenuStageComponent : MonoBehaviour
{
	public virtual void OnEnterStage()
	{
	}

	public virtual void OnLeaveStage()
	{
	}

	public virtual void OnEnterStageAfterTransition()
	{
	}

	public virtual void OnLeaveStageAfterTransition()
	{
	}
}
