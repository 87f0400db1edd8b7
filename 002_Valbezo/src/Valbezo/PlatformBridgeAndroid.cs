/*
 * Android driver for the platform bridge. On Android it reaches a Java game-config class over JNI,
 * parses that class's build config JSON into a dictionary, and answers plugin, input and country
 * queries through static Java calls. If creating the class or the call throws, or on other
 * platforms, both fields stay null and these lookups return their empty defaults.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Valbezo
{
	internal class PlatformBridgeAndroid : PlatformBridgeAbstractDriver
	{
		private AndroidJavaClass _javaClass;
		private Dictionary<string, object> _platformBuildConfig;
		
		public PlatformBridgeAndroid()
		{
			if (Application.platform == RuntimePlatform.Android)
			{
				try
				{
					_javaClass = new AndroidJavaClass("com.valbezo.game.GameConfig");
					
					string buildConfigJson = _javaClass.CallStatic<string>("getBuildConfig");
					// JSON that is not an object makes the as-cast give null, which acts like a
					// missing config.
					_platformBuildConfig = MiniJSON.Json.Deserialize(buildConfigJson) as Dictionary<string, object>;
				}
				catch (System.Exception)
				{
					Debug.LogWarning("[PlatformBridge] Could not find ValbezoFramework jar. All plugins will be unavailable.");
					_javaClass = null;
					_platformBuildConfig = null;
				}
			}
		}

		internal override string GetBuildConfigVariable(string sVariableName)
		{
			if (_platformBuildConfig != null && _platformBuildConfig.ContainsKey(sVariableName))
			{
				// Parsed JSON values are objects such as strings, numbers or booleans, so each is
				// turned into a string for the caller.
				return _platformBuildConfig[sVariableName].ToString();
			}
			
			return null;
		}

		internal override bool ContainsBuildConfigVariable(string sVariableName)
		{
			return _platformBuildConfig != null && _platformBuildConfig.ContainsKey(sVariableName);
		}

		internal override bool IsPluginEnabled(string sPluginName)
		{
			bool isEnabled = false;
			
			if (null != _javaClass)
			{
				isEnabled = _javaClass.CallStatic<bool>("isPluginEnabled", sPluginName);
			}
			
			return isEnabled;
		}
		
		internal override string GetGraphicConfigPath()
		{
			// Returned on every call, even when the Java class is missing.
			return "jar:file://" + Application.dataPath + "!/assets/config/graphic_config_properties.xml";
		}

		internal override string GetLocalCountry()
		{
			string sLocalCountry = string.Empty;
			
			if (null != _javaClass)
			{
				sLocalCountry = _javaClass.CallStatic<string>("getLocalCountry");
			}
			
			return sLocalCountry;
		}

		internal override bool IsInputEnabled(string sInputName)
		{
			bool isEnabled = false;
			
			if (null != _javaClass)
			{
				isEnabled = _javaClass.CallStatic<bool>("isInputEnabled", sInputName);
			}
			
			return isEnabled;
		}
	}
}
