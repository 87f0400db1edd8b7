/*
 * A lazily created singleton opens the more-games screen through a native plugin when that plugin
 * is enabled for the build, firing a static click hook first.
 */
using UnityEngine;

namespace Valbezo 
{
	public class GetMoreGames
	{
		public static System.Action OnGetMoreGamesClicked;
		 
		private static GetMoreGames _instance = null;

		public static GetMoreGames instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = new GetMoreGames();
				}
	
				return _instance;
			}
		}
		
		public bool IsEnabled()
		{
			bool ret = PlatformBridge.Instance.IsPluginEnabled("com.valbezo.getmoregames");
			ValbezoDebug.Log("[GMG] GetMoreGameButton is enabled : " + ret );
			return ret;
		}
		/// <summary>
		/// When disabled, returns false without firing the hook or touching the plugin; otherwise
		/// it returns the plugin's own boolean.
		/// </summary>
		public bool DisplayGMG()
		{
			bool ret = false;
			if(IsEnabled())
			{
				if(OnGetMoreGamesClicked != null)
				{
					OnGetMoreGamesClicked();
				}
				AndroidJavaObject gmgPlugin;
				using (var pluginClass = new AndroidJavaClass("com.valbezo.getmoregames.GetMoreGamesPlugin"))
				{	
					// The plugin singleton is fetched anew on every call rather than kept.
					gmgPlugin = pluginClass.CallStatic<AndroidJavaObject>("instance");
				}
				ValbezoDebug.Log("[GMG] JNI call displayGMG");
				ret = gmgPlugin.Call<bool>("displayGMG");
			}
			return ret;
		}
	}
}
