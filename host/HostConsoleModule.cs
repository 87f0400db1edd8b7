/*
 * The base of the host's debug console modules (DebugConsolePlay, DebugConsoleSocial,
 * DebugConsoleGameCenter): built with the scene, a module moves under the debug console once the
 * console exists; its commands are its public methods taking object[].
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class HostConsoleModule : MonoBehaviour, IDebugConsoleModule
{
	public abstract string NameAsCategory { get; }
	public bool RelevantAsCategory() { return true; }
	public List<string> GetCommands() { return new List<string>(); }

	void Update()
	{
		if (transform.parent == null)
		{
			DebugConsole console = FindObjectOfType<DebugConsole>();
			if (console != null)
				transform.parent = console.transform;
		}
	}
}
