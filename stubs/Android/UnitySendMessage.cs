/*
 * Stand-in for the phone's UnityPlayer.UnitySendMessage: how a Java plug-in answers the game, by a
 * message to a GameObject named in the scene. A real phone drops a message to a missing object;
 * here it is logged.
 */
using UnityEngine;

namespace StubsAndroid
{
	public static class Unity
	{
		public static void SendMessage(string gameObject, string method, string arg)
		{
			GameObject target = GameObject.Find(gameObject);
			if (target == null)
			{
				Debug.LogWarning("[UnitySendMessage] No GameObject " + gameObject + " for " + method + "(" + arg + ")");
				return;
			}
			target.SendMessage(method, arg);
		}
	}
}
