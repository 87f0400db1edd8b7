/*
 * Stand-in for the phone build's Java class com.valbezo.game.GameConfig: the build variables, the
 * plug-ins and inputs enabled in the phone build and the phone's country. The build's values come
 * from Resources/BuildConfig/Android.json ({"variables": {...}, "plugins": {...}, "inputs": {...}});
 * GAME_PLUGINS ("id=on,id=off") overrides single plug-ins, GAME_BUILDCONFIG ("key=value;key=value")
 * single build variables, GAME_COUNTRY gives the country.
 */
using System;
using System.IO;
using System.Text.Json.Nodes;
using UnityEngine;

namespace StubsAndroid
{
	[JavaClass("com.valbezo.game.GameConfig")]
	public class GameConfig
	{
		#region Fields
		static JsonObject s_config;
		#endregion

		#region Java statics
		/// <summary>JSON text of the build variables, e.g. {"valbezo.x": true}.</summary>
		public static string getBuildConfig()
		{
			JsonObject variables = Section("variables");
			JsonObject result = variables == null ? new JsonObject() : (JsonObject)JsonNode.Parse(variables.ToJsonString());
			string overrides = Environment.GetEnvironmentVariable("GAME_BUILDCONFIG");
			if (!string.IsNullOrEmpty(overrides))
			{
				foreach (string pair in overrides.Split(';'))
				{
					int separator = pair.IndexOf('=');
					if (separator > 0)
					{
						result[pair.Substring(0, separator).Trim()] = pair.Substring(separator + 1).Trim();
					}
				}
			}
			return result.ToJsonString();
		}

		public static bool isPluginEnabled(string pluginName)
		{
			string overrides = Environment.GetEnvironmentVariable("GAME_PLUGINS");
			if (!string.IsNullOrEmpty(overrides))
			{
				foreach (string entry in overrides.Split(','))
				{
					string[] pair = entry.Split('=');
					if (pair.Length == 2 && pair[0].Trim() == pluginName)
					{
						string state = pair[1].Trim().ToLowerInvariant();
						return state == "on" || state == "true" || state == "1";
					}
				}
			}
			return IsSet(Section("plugins"), pluginName);
		}

		public static string getLocalCountry()
		{
			string country = Environment.GetEnvironmentVariable("GAME_COUNTRY");
			return string.IsNullOrEmpty(country) ? "en_FR" : country;
		}

		public static bool isInputEnabled(string inputName)
		{
			return IsSet(Section("inputs"), inputName);
		}
		#endregion

		#region Internals
		static bool IsSet(JsonObject section, string key)
		{
			JsonNode value;
			if (section == null || !section.TryGetPropertyValue(key, out value) || value == null)
			{
				return false;
			}
			bool enabled;
			return value.AsValue().TryGetValue(out enabled) && enabled;
		}

		static JsonObject Section(string name)
		{
			if (s_config == null)
			{
				string root = Environment.GetEnvironmentVariable("GAME_RESOURCES");
				if (string.IsNullOrEmpty(root))
				{
					root = Path.Combine(AppContext.BaseDirectory, "Resources");
				}
				string path = Path.Combine(root, "BuildConfig", "Android.json");
				if (File.Exists(path))
				{
					s_config = JsonNode.Parse(File.ReadAllText(path)) as JsonObject;
				}
				else
				{
					Debug.LogWarning("[Plugin GameConfig] No phone build configuration at " + path);
				}
				if (s_config == null)
				{
					s_config = new JsonObject();
				}
			}
			return s_config[name] as JsonObject;
		}
		#endregion
	}
}
