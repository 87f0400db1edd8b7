/*
 * Plays the transition of a menu stage that enters or leaves, then calls the stage back
 * (MenuStage.ReallyEnter / ReallyLeave). The kind is the one set by SetTransition during the
 * frame, else the default; a timed kind lasts 1 / TransitionSpeed seconds and fades the stage's
 * UIPanel, if it has one.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class MenuTransitionManager : MonoBehaviour
{
	public enum EMenuTransition
	{
		IMMEDIATE,
		NONE,
		FADE_IN,
		Sonar,
	}

	private class Transition
	{
		public GameObject target;
		public UIPanel panel;
		public bool enter;
		public Action onDone;
		public bool done;
	}

	#region Serialized
	/// <summary>
	/// Transitions per second: a timed transition lasts 1 / TransitionSpeed seconds.
	/// </summary>
	[SerializeField]
	private float _transitionSpeed = 2f;

	/// <summary>
	/// Used by the Transit calls of a frame in which SetTransition was not called.
	/// </summary>
	[SerializeField]
	private EMenuTransition _defaultTransition = EMenuTransition.FADE_IN;
	#endregion

	private static MenuTransitionManager _instance = null;

	private EMenuTransition _pendingTransition = EMenuTransition.IMMEDIATE;
	private int _pendingTransitionFrame = -1;
	private List<Transition> _runningTransitions = new List<Transition>();

	public static MenuTransitionManager Instance
	{
		get { return _instance; }
	}

	public float TransitionSpeed
	{
		get { return _transitionSpeed; }
	}

	private void Awake()
	{
		_instance = this;
	}

	/// <summary>
	/// The transition set during a frame serves every Transit of that frame (a GoToStage leaves one
	/// stage and enters another), then the default applies again.
	/// </summary>
	public void SetTransition(EMenuTransition transition)
	{
		_pendingTransition = transition;
		_pendingTransitionFrame = Time.frameCount;
	}

	/// <summary>
	/// Calls onDone at once for IMMEDIATE and NONE, else when the transition ends. A new transition
	/// on the same object replaces the running one, whose onDone is dropped: the stage has turned
	/// the other way (a leave's callback would hide the stage that is entering again).
	/// </summary>
	public void Transit(bool enter, GameObject target, Action onDone)
	{
		EMenuTransition transition = _pendingTransitionFrame == Time.frameCount ? _pendingTransition : _defaultTransition;

		for (int i = _runningTransitions.Count - 1; i >= 0; --i)
		{
			if (_runningTransitions[i].target == target)
			{
				_runningTransitions[i].done = true;
				_runningTransitions.RemoveAt(i);
			}
		}

		Transition running = new Transition();
		running.target = target;
		running.panel = target != null ? target.GetComponent<UIPanel>() : null;
		running.enter = enter;
		running.onDone = onDone;

		if (transition == EMenuTransition.IMMEDIATE || transition == EMenuTransition.NONE || _transitionSpeed <= 0f)
		{
			if (enter && running.panel != null)
			{
				running.panel.alpha = 1f;
			}
			running.done = true;
			if (onDone != null)
			{
				onDone();
			}
			return;
		}

		_runningTransitions.Add(running);
		StartCoroutine(PlayTransition(running));
	}

	/// <summary>
	/// FADE_IN and Sonar both fade the panel in on enter and out on leave.
	/// </summary>
	private IEnumerator PlayTransition(Transition running)
	{
		float duration = 1f / _transitionSpeed;
		float elapsed = 0f;
		while (!running.done && elapsed < duration)
		{
			float ratio = elapsed / duration;
			if (running.panel != null)
			{
				running.panel.alpha = running.enter ? ratio : 1f - ratio;
			}
			yield return null;
			elapsed += Time.deltaTime;
		}

		if (!running.done)
		{
			Complete(running);
		}
	}

	private void Complete(Transition running)
	{
		running.done = true;
		_runningTransitions.Remove(running);

		if (running.panel != null)
		{
			running.panel.alpha = running.enter ? 1f : 0f;
		}
		if (running.onDone != null)
		{
			running.onDone();
		}
	}
}
