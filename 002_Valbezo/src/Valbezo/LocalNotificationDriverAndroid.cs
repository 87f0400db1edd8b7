/*
 * An Android local notification driver that fetches the native plugin's singleton once at
 * construction. It forwards create and delete-all requests to that singleton and skips them when
 * it is null.
 */
using UnityEngine;
using System; 

namespace Valbezo 
{
	public class LocalNotificationDriverAndroid : LocalNotificationDriver
	{
		private AndroidJavaObject _localNotificationPlugin;
		public LocalNotificationDriverAndroid()
		{
			using (var pluginClass = new AndroidJavaClass("com.valbezo.localnotification.LocalNotificationPlugin"))
			{
				_localNotificationPlugin = pluginClass.CallStatic<AndroidJavaObject>("instance");
			}
		}
		
		public void CreateNotification(string name, string description, DateTime fireDate, string iconResName, string soundResName)
		{
			if (_localNotificationPlugin != null)
			{
				ValbezoDebug.Log("[LocalNotification] JNI call createNotification");
				// The fire date crosses to Java as DateTime.ToString() text, so its format follows
				// the current culture's default date formatting.
				_localNotificationPlugin.Call("createNotification", name, description, fireDate.ToString(), iconResName, soundResName);
			}
		}
		
		public void DeleteAllNotifications()
		{
			if (_localNotificationPlugin != null)
			{
				ValbezoDebug.Log("[LocalNotification] JNI call deleteAllNotifications");
				_localNotificationPlugin.Call("deleteAllNotifications");
			}
		}
		
		public bool CanToggleNotifications { get { return true; } }
	}
}
