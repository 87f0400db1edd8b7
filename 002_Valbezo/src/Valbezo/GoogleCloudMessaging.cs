/*
 * A push notification driver that checks once, at construction, whether the push plugin is enabled
 * and keeps its Java singleton if so. Every other member consults that flag, so with the plugin
 * disabled the registration calls return false and toggling only logs an error.
 */
using UnityEngine;

namespace Valbezo 
{
	public class GoogleCloudMessaging : PushNotificationDriver
	{
		private bool _enabled;
		private AndroidJavaObject _gcmPlugin;
		
		public GoogleCloudMessaging() 
		{
			_enabled = PlatformBridge.Instance.IsPluginEnabled("com.valbezo.googlecloudmessaging");
			if (_enabled)
			{
				using (var pluginClass = new AndroidJavaClass("com.valbezo.googlecloudmessaging.GoogleCloudMessagingPlugin"))
				{
					_gcmPlugin = pluginClass.CallStatic<AndroidJavaObject>("instance");
				}
			}
		}
			
		private bool IsEnabled()
		{
			return _enabled;
		}
		
		private bool IsRegistered() 
		{
			bool ret = false;
			
			if (_enabled)
			{
				ValbezoDebug.Log("[GCM] JNI call isRegistered");
				ret = _gcmPlugin.Call<bool>("isRegistered");
			}
			
			return ret;
		}
		
		/// <summary>
		/// The flag is passed straight to the plugin's register call, and its boolean result is
		/// returned; false without the plugin.
		/// </summary>
		private bool Register(bool bRegister) 
		{
			bool ret = false;
			
			if (_enabled)
			{
				ValbezoDebug.Log("[GCM] JNI call register");
				ret = _gcmPlugin.Call<bool>("register", bRegister);
			}
			
			return ret;
		}
		
		public bool Initialize(bool register)
		{
			return Register(register);
		}
		
		public void EnableNotification(bool enable) 
		{
			if (!_enabled) 
			{
				ValbezoDebug.LogError("[GoogleCloudMessaging] attempting to enable/disable notifications but plugin is not enabled!");
				return;
			}
			
			// Only an enable request while already registered is refused with a log; a disable, or
			// an enable while unregistered, goes to Register.
			if (IsRegistered() && enable)
			{
				string cmd = ((enable) ? "enable" : "disable");
				ValbezoDebug.LogError("[GoogleCloudMessaging] attempting to " + cmd + " notifications but already " + cmd + "!");
			}
			else
			{
				Register(enable);
			}
		}
		
		/// <summary>
		/// True exactly when the plugin was enabled at construction.
		/// </summary>
		public bool CanToggleNotifications { 
			get 
			{ 
				return _enabled; 
			}
		}
	}
}
