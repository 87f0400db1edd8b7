/*
 * A lazily created singleton fronts local notifications. Its private constructor attaches the
 * Android driver only when the plugin is enabled; without a driver every call is a no-op and
 * notifications read as disabled. Initialize restores the player's on/off choice, defaulting to
 * on. The LocalNotificationsAreEnabled setter persists changes and clears scheduled notifications
 * when switched off.
 */
using UnityEngine;
using System; 

namespace Valbezo 
{
	public class LocalNotification
	{
		private LocalNotificationDriver _driver;
		private bool _notificationsAreEnabled = true ;

		private LocalNotification()
		{
			if (PlatformBridge.Instance.IsPluginEnabled("com.valbezo.localnotification"))
			{
				_driver = new LocalNotificationDriverAndroid();
			}
		}
		
		private static LocalNotification _instance = null;
		
		public static LocalNotification Instance 
		{
			get 
			{
				if (_instance == null)
				{
					_instance = new LocalNotification();
				}
				return _instance;      
			}
		}

		public void Initialize(Action callback)
		{
			// When nothing is stored, notifications default to enabled.
			if(UserSettingsSystem.CurrentSave.GetStoredValue(EEnvDict.Options, "EnableLocalNotifications", out _notificationsAreEnabled) == false)
			{
				_notificationsAreEnabled = true;
			}

			// Invoked without a null check, so a null callback throws.
			callback();
		}

		public bool IsEnable
		{
			get
			{
				return (_driver != null);
			}
		}

		public void CreateNotification(string name, string description, DateTime fireDate, string iconResName, string soundResName) 
		{
			if (_driver != null)
			{
				_driver.CreateNotification(name, description, fireDate, iconResName, soundResName);
			}
		}
		
		public void DeleteAllNotifications() 
		{
			if (_driver != null)
			{
				_driver.DeleteAllNotifications();
			}
		}
		
		public bool CanToggleLocalNotifications
		{
			get
			{
				return _driver != null && _driver.CanToggleNotifications;
			}
		}

		/// <summary>
		/// Reads true only with a driver present and the player's choice on.
		/// </summary>
		public bool LocalNotificationsAreEnabled
		{
			get
			{
				return (IsEnable && _notificationsAreEnabled);
			}
			set
			{
				// Writes are ignored with a warning when there is no driver or it cannot toggle;
				// an unchanged value is neither saved nor acted on.
				if (IsEnable && _driver.CanToggleNotifications)
				{
					if (value != _notificationsAreEnabled)
					{
					   _notificationsAreEnabled = value;
					   UserSettingsSystem.CurrentSave.SetStoredValue(EEnvDict.Options, "EnableLocalNotifications", _notificationsAreEnabled);
						if (!_notificationsAreEnabled)
						{
							// Turning notifications off also removes any already scheduled through
							// the driver.
							DeleteAllNotifications();
						}
					}
				}
				else
				{
					ValbezoDebug.LogWarning("[SystemPushNotification] Attempting to " + ((value) ? "enable" : "disable") + " notifications but the driver can't handle it.");
				}
			}
		}
	}
}
