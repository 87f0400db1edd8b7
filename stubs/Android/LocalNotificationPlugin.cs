/*
 * Stand-in for the phone's Java plug-in com.valbezo.localnotification.LocalNotificationPlugin: keeps
 * the scheduled local notifications in memory (nothing is shown).
 */
using System.Collections.Generic;

namespace StubsAndroid
{
	/// <summary>
	/// Each createNotification call is logged and appended to one list that every instance() caller
	/// shares; deleteAllNotifications logs and then empties that list.
	/// </summary>
	[JavaClass("com.valbezo.localnotification.LocalNotificationPlugin")]
	public class LocalNotificationPlugin
	{
		public class Notification
		{
			public string Name;
			public string Description;
			public string FireDate;
			public string IconResName;
			public string SoundResName;
		}

		static readonly LocalNotificationPlugin s_instance = new LocalNotificationPlugin();

		readonly List<Notification> _notifications = new List<Notification>();

		public static LocalNotificationPlugin instance()
		{
			return s_instance;
		}

		public List<Notification> Notifications
		{
			get { return _notifications; }
		}

		public void createNotification(string name, string description, string fireDate, string iconResName, string soundResName)
		{
			PluginLog.Call("LocalNotification", "createNotification", name, description, fireDate, iconResName, soundResName);
			_notifications.Add(new Notification { Name = name, Description = description, FireDate = fireDate, IconResName = iconResName, SoundResName = soundResName });
		}

		public void deleteAllNotifications()
		{
			PluginLog.Call("LocalNotification", "deleteAllNotifications");
			_notifications.Clear();
		}
	}
}
