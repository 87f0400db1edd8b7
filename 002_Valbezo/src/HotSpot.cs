/*
 * Makes a scene object clickable. A click runs the configured onClick delegates, then tells the
 * closest GameScreenStage among its parents and has it redraw. Presses and releases run their own
 * delegate lists. Special actions are forwarded in the same way and return false when no stage
 * encloses the spot.
 */
using System.Collections.Generic;
using UnityEngine;

public class HotSpot : MonoBehaviour 
{
	public List<EventDelegate> onClick;
	public List<EventDelegate> onPress;
	public List<EventDelegate> onRelease;
	public ECursorType cursor = ECursorType.CursorAction;

	protected virtual void OnClick()
	{
		EventDelegate.Execute(onClick);
		
		// The search starts at this object and walks up its parents, so the nearest enclosing
		// stage receives the click.
		GameScreenStage gameScreenStage = GetComponentInParent<GameScreenStage>(); // boy this is convenient
		if (gameScreenStage != null) //just to play safe in case of hotspot being outside GameScreenStage
		{
			gameScreenStage.OnHotSpotClick(this);
			gameScreenStage.UpdateDisplay();
		}
	}
	
	private void OnPress(bool isPressed) 
	{
		if (isPressed)
		{
			EventDelegate.Execute(onPress);
		}
		else
		{
			EventDelegate.Execute(onRelease);
		}
	}
	
	public bool OnSpecialActionStarted(string sActionName)
	{
		GameScreenStage gameScreenStage = GetComponentInParent<GameScreenStage>(); // boy this is convenient
		if (gameScreenStage != null) //just to play safe in case of hotspot being outside GameScreenStage
		{
			return gameScreenStage.OnSpecialActionStarted(this, sActionName);
		}
		
		return false;
	}

	public bool OnSpecialActionEnded(string sActionName)
	{
		GameScreenStage gameScreenStage = GetComponentInParent<GameScreenStage>(); // boy this is convenient
		if (gameScreenStage != null) //just to play safe in case of hotspot being outside GameScreenStage
		{
			bool did_something = gameScreenStage.OnSpecialActionEnded(this, sActionName);
			// The display refreshes after the stage's handler whatever it returned, so any state
			// the handler changed is shown.
			gameScreenStage.UpdateDisplay();

            return did_something;
		}

		return false;
	}
}
