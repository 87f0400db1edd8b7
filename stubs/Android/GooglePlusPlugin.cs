/*
 * Stand-in for the phone's Java plug-in com.valbezo.googleplus.GooglePlusPlugin: the share dialog
 * and the +1 button, whose visibility is kept in memory.
 */
namespace StubsAndroid
{
	[JavaClass("com.valbezo.googleplus.GooglePlusPlugin")]
	public class GooglePlusPlugin
	{
		static readonly GooglePlusPlugin s_instance = new GooglePlusPlugin();

		public static GooglePlusPlugin instance()
		{
			return s_instance;
		}

		public bool PlusButtonShown { get; private set; }

		public void googleShare()
		{
			PluginLog.Call("GooglePlus", "googleShare");
		}

		public void googlePlus()
		{
			PluginLog.Call("GooglePlus", "googlePlus");
			PlusButtonShown = true;
		}

		public void googlePlusHide()
		{
			PluginLog.Call("GooglePlus", "googlePlusHide");
			PlusButtonShown = false;
		}
	}
}
