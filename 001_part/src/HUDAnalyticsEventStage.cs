/*
 * Shows recorded analytics events as a scrolling debug list. RefreshMenu copies the events from
 * Analytics into _events, filtered by CurrentFilter, and then runs the base refresh.
 * InitContentAtIndex writes one event's value into a row's label. OnInit publishes the stage
 * through Instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Valbezo;

public class HUDAnalyticsEventStage : SlidableMenuStage
{ 
	#region EEventFilter enum

	public enum EEventFilter
	{
		ALL,
		PROGRESS
	}

	#endregion

	protected override bool OnInit()
	{
		_instance = this;

		return base.OnInit();
	}

	#region SlidableList

	protected override int MaxNumberOfElements
	{
		get
		{
			// Caps the list at 400 rows while internal events are enabled, and at 0 otherwise.
			return Analytics.instance.InternalEventsAreEnabled ? 400 : 0;
		}
	}

	#endregion

	#region ListeningList

	private EEventFilter _efilter = EEventFilter.ALL;

	public EEventFilter CurrentFilter
	{
		get
		{
			return _efilter;
		}

		set
		{
			// A change refreshes immediately only while the stage is active; otherwise the new
			// filter applies on the next RefreshMenu.
			if (_efilter != value)
			{
				_efilter = value;

				if (Active)
				{
					RefreshMenu();
				}
			}
		}
	}

	#endregion
		
	private static HUDAnalyticsEventStage _instance = null;
	public static HUDAnalyticsEventStage Instance
	{
		get
		{
			return _instance;
		}
	}

	#region Implementation

	private List<KeyValuePair<string, string>> _events = new List<KeyValuePair<string, string>> ();

	#endregion

	#region SlidableMenuStage
	
	public override void RefreshMenu()
	{
		_events.Clear ();

		switch (_efilter) {
		case EEventFilter.ALL: 
		{
			_events.AddRange(Analytics.instance.InternalEvents);
			break;
		}
		case EEventFilter.PROGRESS: 
		{
			// PROGRESS keeps only events whose key starts with "progress_".
			_events.AddRange(Analytics.instance.InternalEvents.Where(arg => arg.Key.StartsWith("progress_")));
			break;
		}
		}

		// _events is rebuilt first, so rows built during the base refresh read the new list.
		base.RefreshMenu ();
	}

	protected override bool InitContentAtIndex(int index, GameObject content)
	{
		// For example, with 3 events, index 3 returns false and the row gets no content.
		if (index >= _events.Count) {
			return false;
		}
		
		UILabel label = content.GetComponentInChildren<UILabel>();
		if(label != null)
		{
			label.text = _events[index].Value;
		}
		
		return true;
	}
	
	#endregion
}
