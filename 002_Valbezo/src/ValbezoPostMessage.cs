/*
 * Runs an action once, a number of seconds of real time after it was posted. The actions are run
 * from the Update of a hidden object made on first use, kept across level loads.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ValbezoPostMessage : MonoBehaviour
{
	private struct PostedMessage
	{
		public float time;
		public Action action;
	}

	private static ValbezoPostMessage _instance = null;
	private List<PostedMessage> _messages = new List<PostedMessage>();

	public static void PostMessage(float seconds, Action action)
	{
		if (_instance == null)
		{
			GameObject host = new GameObject("ValbezoPostMessage");
			DontDestroyOnLoad(host);
			_instance = host.AddComponent<ValbezoPostMessage>();
		}
		PostedMessage message = new PostedMessage();
		message.time = Time.realtimeSinceStartup + seconds;
		message.action = action;
		_instance._messages.Add(message);
	}

	private void Update()
	{
		// Actions run in the order they were posted; one posted by a running action waits for a
		// later frame.
		float now = Time.realtimeSinceStartup;
		List<PostedMessage> due = _messages.FindAll(m => m.time <= now);
		if (due.Count == 0)
		{
			return;
		}
		_messages.RemoveAll(m => m.time <= now);
		foreach (PostedMessage message in due)
		{
			message.action();
		}
	}
}
