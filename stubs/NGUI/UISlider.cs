// Stands in for NGUI 3.x UIProgressBar and UISlider: a 0..1 value whose changes run onChange.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds a value within 0..1 (snapped to numberOfSteps when there are more than one). Setting a
/// different value runs onChange with current set to this bar; setting the same value does nothing.
/// </summary>
public class UIProgressBar : UIWidgetContainer
{
	/// <summary>Bar whose onChange list is running.</summary>
	public static UIProgressBar current;

	#region Inspector fields
	[SerializeField] protected float mValue = 1f;

	/// <summary>0 or 1 = continuous; otherwise the number of values the bar can take.</summary>
	public int numberOfSteps = 0;

	public List<EventDelegate> onChange = new List<EventDelegate>();
	#endregion

	public float value
	{
		get
		{
			if (numberOfSteps > 1)
			{
				return Mathf.Round(mValue * (numberOfSteps - 1)) / (numberOfSteps - 1);
			}
			return mValue;
		}
		set
		{
			float val = Mathf.Clamp01(value);
			if (mValue == val)
			{
				return;
			}
			float before = this.value;
			mValue = val;
			if (before != this.value && current == null)
			{
				current = this;
				EventDelegate.Execute(onChange);
				current = null;
			}
		}
	}
}

/// <summary>A progress bar the player can drag.</summary>
public class UISlider : UIProgressBar
{
	/// <summary>NGUI 2 name of value.</summary>
	[Obsolete("Use 'value' instead")]
	public float sliderValue
	{
		get { return value; }
		set { this.value = value; }
	}
}
