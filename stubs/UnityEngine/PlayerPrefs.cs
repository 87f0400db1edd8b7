/*
 * Stand-in for UnityEngine.PlayerPrefs of the Unity 4 engine: typed keys (int, float, string)
 * kept in PlayerPrefs.json in the data folder (env GAME_DATA_DIR, default ./gamedata). Save
 * writes the file; a key of another type reads as the default.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace UnityEngine
{
	public sealed class PlayerPrefs
	{
		const string FileName = "PlayerPrefs.json";
		static Dictionary<string, object> s_values;

		static Dictionary<string, object> Values
		{
			get
			{
				if(s_values == null)
					Reload();
				return s_values;
			}
		}

		static string FilePath
		{
			get { return Path.Combine(Application.DataDirectory, FileName); }
		}

		/// <summary>Drops the keys in memory and reads the file again.</summary>
		internal static void Reload()
		{
			s_values = new Dictionary<string, object>();
			string path = FilePath;
			if(!File.Exists(path))
				return;
			JsonObject root = JsonNode.Parse(File.ReadAllText(path)) as JsonObject;
			if(root == null)
				return;
			foreach(KeyValuePair<string, JsonNode> entry in root)
			{
				JsonObject typed = entry.Value as JsonObject;
				if(typed == null)
					continue;
				string type = (string)typed["type"];
				JsonNode value = typed["value"];
				if(type == "int")
					s_values[entry.Key] = (int)value;
				else if(type == "float")
					s_values[entry.Key] = float.Parse((string)value, CultureInfo.InvariantCulture);
				else
					s_values[entry.Key] = (string)value;
			}
		}

		/// <summary>
		/// Only this method writes the file, unlike Unity, which also writes its preferences when
		/// the application quits.
		/// </summary>
		public static void Save()
		{
			if(s_values == null)
				return;
			JsonObject root = new JsonObject();
			foreach(KeyValuePair<string, object> entry in s_values)
			{
				JsonObject typed = new JsonObject();
				if(entry.Value is int)
				{
					typed["type"] = "int";
					typed["value"] = (int)entry.Value;
				}
				else if(entry.Value is float)
				{
					typed["type"] = "float";
					typed["value"] = ((float)entry.Value).ToString("R", CultureInfo.InvariantCulture);
				}
				else
				{
					typed["type"] = "string";
					typed["value"] = (string)entry.Value;
				}
				root[entry.Key] = typed;
			}
			Directory.CreateDirectory(Application.DataDirectory);
			File.WriteAllText(FilePath, root.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
		}

		#region Getters
		public static int GetInt(string key)
		{
			return GetInt(key, 0);
		}

		public static int GetInt(string key, int defaultValue)
		{
			object value;
			return Values.TryGetValue(key, out value) && value is int ? (int)value : defaultValue;
		}

		public static float GetFloat(string key)
		{
			return GetFloat(key, 0f);
		}

		public static float GetFloat(string key, float defaultValue)
		{
			object value;
			return Values.TryGetValue(key, out value) && value is float ? (float)value : defaultValue;
		}

		public static string GetString(string key)
		{
			return GetString(key, "");
		}

		public static string GetString(string key, string defaultValue)
		{
			object value;
			return Values.TryGetValue(key, out value) && value is string ? (string)value : defaultValue;
		}

		public static bool HasKey(string key)
		{
			return Values.ContainsKey(key);
		}
		#endregion

		#region Setters
		public static void SetInt(string key, int value)
		{
			Values[key] = value;
		}

		public static void SetFloat(string key, float value)
		{
			Values[key] = value;
		}

		public static void SetString(string key, string value)
		{
			Values[key] = value ?? "";
		}

		public static void DeleteKey(string key)
		{
			Values.Remove(key);
		}
		#endregion
	}
}
