/*
 * Holds per-button overrides for navigation inputs. Each pair links a MenuInput to an optional
 * object to click and an optional next collider, and KeyboardNavigation reads them through
 * Respond.
 */
using UnityEngine;
using System.Collections.Generic;


public class NavigationActions : MonoBehaviour {

	[SerializeField]
	private List<PairMenuInputAction> _inputs= new List<PairMenuInputAction>();
	
	[System.Serializable]
	private class PairMenuInputAction
	{
		public KeyboardNavigation.MenuInput input;
		public Action action;
	}
	
	[System.Serializable]
	private class Action
	{
		public Collider goToCollider;
		public GameObject doClick;
	}

	/// <summary>
	/// When several pairs share an input, the last one wins. A match clicks doClick, then returns
	/// goToCollider or, if that is unset, this object's own collider.
	/// </summary>
	public Collider Respond(KeyboardNavigation.MenuInput input)
	{
		
		Action action = null;
		bool validInput= false;
		foreach (PairMenuInputAction pair in _inputs)
		{
			if (pair.input.Equals(input))
			{
				validInput = true;
				action = pair.action;
			}
		}
		
		if (!validInput)
		{
			return null;
		}
		if (action.doClick != null)
		{
			action.doClick.SendMessage("OnClick", true, SendMessageOptions.DontRequireReceiver);
		}
		if (action.goToCollider != null)
		{
			return action.goToCollider;
		}
		return collider;
	}
}
