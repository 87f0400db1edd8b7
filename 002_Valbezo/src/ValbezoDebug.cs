/*
 * The framework's logging front over UnityEngine.Debug. Logs can be switched off as a whole
 * (Enabled); warnings and errors always go through.
 */
using UnityEngine;

public static class ValbezoDebug
{
	/// <summary>When false, Log is silent (warnings and errors still print).</summary>
	public static bool Enabled = true;

	public static void Log(string message)
	{
		if(Enabled)
			Debug.Log(message);
	}

	public static void LogWarning(string message)
	{
		Debug.LogWarning(message);
	}

	public static void LogError(string message)
	{
		Debug.LogError(message);
	}
}
