/*
 * Base class for scene stages. Hot spots forward clicks and special actions to the nearest
 * enclosing stage, which reacts by overriding the virtual hooks. Each entry raises a static event
 * and then refreshes the display.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(CreateSpriteFactory))] 
public abstract class GameScreenStage : MenuStage
{
    public static event Action OnGameScreenStageEnterEvent;

	public virtual void OnHotSpotClick(HotSpot obj)
	{
	}

	public virtual bool OnSpecialActionStarted(HotSpot obj, string sActionName)
	{
		return false;
	}

    //Return true if you did something on specialaction end
	public virtual bool OnSpecialActionEnded(HotSpot obj, string sActionName)
	{
		return false;
	}
	
	protected override void OnEnterStage()
	{
		base.OnEnterStage();

		if (OnGameScreenStageEnterEvent != null)
		{
			OnGameScreenStageEnterEvent();
		}

		UpdateDisplay();
	}
	
	protected override void OnLeaveStage()
	{
		base.OnLeaveStage();
		// Stored statically, so the next stage to enter can see which stage was left.
		_previousScreenStage = this;
	}

	public abstract void UpdateDisplay();

	protected static GameScreenStage _previousScreenStage;
}
