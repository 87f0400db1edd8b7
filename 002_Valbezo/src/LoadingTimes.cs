/*
 * The loading-time record of a loading stage: each step's name with the time it began, logged
 * once loading is done with the time each step took (until the next step, or until the log).
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class LoadingTimes
{
	private readonly List<KeyValuePair<string, float>> _steps = new List<KeyValuePair<string, float>>();

	public void AddName(string name)
	{
		_steps.Add(new KeyValuePair<string, float>(name, Time.realtimeSinceStartup));
	}

	/// <summary>Sets the start time of the last step.</summary>
	public void SetTime(float time)
	{
		if (_steps.Count > 0)
		{
			_steps[_steps.Count - 1] = new KeyValuePair<string, float>(_steps[_steps.Count - 1].Key, time);
		}
	}

	public void Log(string owner)
	{
		float end = Time.realtimeSinceStartup;
		StringBuilder text = new StringBuilder("[" + owner + "] Loading times:");
		for (int i = 0; i < _steps.Count; ++i)
		{
			float next = i + 1 < _steps.Count ? _steps[i + 1].Value : end;
			text.Append("\n  ").Append(_steps[i].Key).Append(": ").Append(((next - _steps[i].Value) * 1000f).ToString("0")).Append(" ms");
		}
		ValbezoDebug.Log(text.ToString());
		_steps.Clear();
	}
}
