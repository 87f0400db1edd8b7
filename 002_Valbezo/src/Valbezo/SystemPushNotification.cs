/*
 * Defines a driver that accepts every call and does nothing, reporting whether toggling is allowed
 * from a build configuration variable. It also defines a lazily created singleton that owns a
 * GoogleCloudMessaging driver. Initialize reads the stored enable flag, which defaults to on,
 * hands it to the driver and records whether the driver succeeded. The enable setter only saves
 * and forwards a change when that succeeded and the driver allows toggling.
 */
using UnityEngine;

namespace Valbezo
{
	public class FakePushNotificationDriver
		: PushNotificationDriver
	{
		public FakePushNotificationDriver ()
		{	
		}
		
		#region PushNotificationDriver implementation
		/// <summary>
		/// Always reports success, so IsEnable becomes true whenever this driver is used.
		/// </summary>
		public bool Initialize (bool register)
		{
			// do nothing here
			return true;
		}

		public void EnableNotification (bool enable)
		{
			//do nothing
		}

		public bool CanToggleNotifications 
		{
			// Whether toggling is allowed comes from a build configuration flag, not from the
			// device.
			get { return BuildConfigVariables.Instance.GetVariableAsBool("com.valbezo.pushnotification"); }
		}
		#endregion

	}
	
	public class SystemPushNotification
		: ISystem
	{
		#region singleton
		/// <summary>
		/// The constructor is private; Instance creates the single object on first access.
		/// </summary>
		private SystemPushNotification()
		{
			_driver = new GoogleCloudMessaging();//GCM is the default push notification serivce for android
		}
		
		private static SystemPushNotification _instance = null;
		public static SystemPushNotification Instance
		{
			get
			{
				if(_instance == null)
					_instance = new SystemPushNotification();
				
				return _instance;
			}
		}
		#endregion
		
		PushNotificationDriver _driver = null;
		bool _correctlyInitialized = false;
		bool _notificationsAreEnabled = true;
		
		/// <summary>
		/// Initialize on application's start this single instance for an application, stores important values and connects to the notification driver.
		/// 
		/// This method also register for new device tokens.
		/// </summary>
		/// 
		/// <param name='callback'>
		/// The action to be performed after end of the method
		/// </param>
		public void Initialize(System.Action callback)
		{
			// As with the volumes, a missing stored value is reset to true after GetStoredValue
			// has written the out field.
			if(!UserSettingsSystem.CurrentSave.GetStoredValue(EEnvDict.Options, "EnablePushNotifications", out _notificationsAreEnabled))
				_notificationsAreEnabled = true;
			
			if(_driver != null)
				_correctlyInitialized = _driver.Initialize(_notificationsAreEnabled);
			
			// The callback runs even when the driver failed to initialize.
			callback();
		}
		
		/// <summary>
		/// Retrieve the enable state of the push notification system
		/// </summary>
		public bool IsEnable{ get{ return _driver != null && _correctlyInitialized; } }
		
		/// <summary>
		/// Get or set whether or not push notifications are enabled.
		/// Enabling/Disabling push notifications should not cause the system to ask for new tokens.
		/// </summary>
		public bool PushNotificationsAreEnabled
		{
			get
			{
				// Reads false whenever initialization failed, even if the stored preference is
				// true.
				return IsEnable && _notificationsAreEnabled;
			}
			
			set
			{
				// Both conditions are required; otherwise the request is only logged and the
				// stored preference stays as it was.
				if(IsEnable && _driver.CanToggleNotifications)
				{
					// Setting the current value again saves nothing and sends nothing to the
					// driver.
					if(value != _notificationsAreEnabled)
					{
						_notificationsAreEnabled = value;
						UserSettingsSystem.CurrentSave.SetStoredValue(EEnvDict.Options, "EnablePushNotifications", _notificationsAreEnabled);
						_driver.EnableNotification(_notificationsAreEnabled);
					}
				}
				else
				{
					ValbezoDebug.LogWarning("[SystemPushNotification] Attempting to "+ (value?"enable":"disable") +" notifications but the driver can't handle it.");
				}
			}
		}

		/// <summary>
		/// Whether or not notifications may be toggled. They cannot be toggled if they were not registered in the manifest.
		/// </summary>
		public bool CanTogglePushNotifications
		{
			get
			{
				// Reads false before Initialize has succeeded, whatever the driver itself reports.
				return IsEnable && _driver.CanToggleNotifications;
			}
		}
	}
}
