/*
 * Stand-in for the phone's Java plug-in com.valbezo.googlecloudmessaging.GoogleCloudMessagingPlugin:
 * push registration held in memory (no push ever arrives).
 */
namespace StubsAndroid
{
	[JavaClass("com.valbezo.googlecloudmessaging.GoogleCloudMessagingPlugin")]
	public class GoogleCloudMessagingPlugin
	{
		static readonly GoogleCloudMessagingPlugin s_instance = new GoogleCloudMessagingPlugin();

		bool _registered;

		public static GoogleCloudMessagingPlugin instance()
		{
			return s_instance;
		}

		/// <summary>Registers (true) or unregisters (false); answers that the request went through.</summary>
		public bool register(bool register)
		{
			PluginLog.Call("GoogleCloudMessaging", "register", register);
			_registered = register;
			return true;
		}

		public bool isRegistered()
		{
			PluginLog.Call("GoogleCloudMessaging", "isRegistered", _registered);
			return _registered;
		}
	}
}
