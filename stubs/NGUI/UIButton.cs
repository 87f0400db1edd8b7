// Stands in for NGUI 3.x buttons: UIWidgetContainer, UIButtonColor, UIButton and UIButtonMessage.
using System.Collections.Generic;
using UnityEngine;

/// <summary>Base of the NGUI components that hold widgets rather than draw (buttons, grids, sliders).</summary>
public abstract class UIWidgetContainer : MonoBehaviour
{
}

/// <summary>Holds a button's state colours; the colours themselves are never drawn here.</summary>
public class UIButtonColor : UIWidgetContainer
{
	public enum State
	{
		Normal,
		Hover,
		Pressed,
		Disabled,
	}

	#region Inspector fields
	public Color hover = new Color(225f / 255f, 200f / 255f, 150f / 255f, 1f);
	public Color pressed = new Color(183f / 255f, 163f / 255f, 123f / 255f, 1f);
	public float duration = 0.2f;
	#endregion

	protected State mState = State.Normal;

	public State state
	{
		get { return mState; }
		set { mState = value; }
	}

	public virtual bool isEnabled
	{
		get { return enabled; }
		set { enabled = value; }
	}

	protected virtual void OnHover(bool isOver)
	{
		if (isEnabled)
		{
			mState = isOver ? State.Hover : State.Normal;
		}
	}

	protected virtual void OnPress(bool isPressed)
	{
		if (isEnabled)
		{
			mState = isPressed ? State.Pressed : State.Normal;
		}
	}
}

/// <summary>Runs its onClick delegates when clicked while enabled.</summary>
public class UIButton : UIButtonColor
{
	/// <summary>Button whose onClick list is running.</summary>
	public static UIButton current;

	public List<EventDelegate> onClick = new List<EventDelegate>();

	/// <summary>Behaviour and collider enabled; the setter toggles the collider (or the behaviour when there is none).</summary>
	public override bool isEnabled
	{
		get
		{
			if (!enabled)
			{
				return false;
			}
			Collider col = collider;
			return col != null && col.enabled;
		}
		set
		{
			if (isEnabled == value)
			{
				return;
			}
			Collider col = collider;
			if (col != null)
			{
				col.enabled = value;
			}
			else
			{
				enabled = value;
			}
			mState = value ? State.Normal : State.Disabled;
		}
	}

	protected virtual void OnClick()
	{
		if (current == null && isEnabled)
		{
			current = this;
			EventDelegate.Execute(onClick);
			current = null;
		}
	}
}

/// <summary>On its trigger, sends functionName (with its own GameObject) to the target, or to every object under it.</summary>
public class UIButtonMessage : MonoBehaviour
{
	public enum Trigger
	{
		OnClick,
		OnMouseOver,
		OnMouseOut,
		OnPress,
		OnRelease,
		OnDoubleClick,
	}

	#region Inspector fields
	public GameObject target;
	public string functionName;
	public Trigger trigger = Trigger.OnClick;
	public bool includeChildren = false;
	#endregion

	#region NGUI events
	protected virtual void OnHover(bool isOver)
	{
		if ((isOver && trigger == Trigger.OnMouseOver) || (!isOver && trigger == Trigger.OnMouseOut))
		{
			Send();
		}
	}

	protected virtual void OnPress(bool isPressed)
	{
		if ((isPressed && trigger == Trigger.OnPress) || (!isPressed && trigger == Trigger.OnRelease))
		{
			Send();
		}
	}

	protected virtual void OnClick()
	{
		if (trigger == Trigger.OnClick)
		{
			Send();
		}
	}

	protected virtual void OnDoubleClick()
	{
		if (trigger == Trigger.OnDoubleClick)
		{
			Send();
		}
	}
	#endregion

	void Send()
	{
		if (string.IsNullOrEmpty(functionName))
		{
			return;
		}
		if (target == null)
		{
			target = gameObject;
		}
		if (includeChildren)
		{
			foreach (Transform t in target.GetComponentsInChildren<Transform>())
			{
				t.gameObject.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
			}
		}
		else
		{
			target.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
		}
	}
}
