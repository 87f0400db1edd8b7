/*
 * Stand-in helper of the phone's Java plug-ins: the log line each plug-in stand-in writes for a call,
 * "[Plugin <name>] <method> <args>".
 */
using System.Collections.Generic;
using UnityEngine;

namespace StubsAndroid
{
	public static class PluginLog
	{
		public static void Call(string plugin, string method, params object[] args)
		{
			List<string> texts = new List<string>();
			foreach (object arg in args)
			{
				texts.Add(arg == null ? "null" : arg.ToString());
			}
			Debug.Log("[Plugin " + plugin + "] " + method + " " + string.Join(", ", texts));
		}
	}
}
