/*
 * The build configuration as the game reads it: typed reads over the registered reader (the
 * platform bridge), giving the caller's default when a variable is absent or does not parse.
 * Booleans accept any letter case, since the phone bridge hands JSON booleans on as "True".
 * The setting GAME_BUILDCONFIG ("key=value;key=value") overrides single variables for one run.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

public class BuildConfigVariables
{
	#region Singleton
	private static BuildConfigVariables _instance = null;
	public static BuildConfigVariables Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new BuildConfigVariables();
			}
			return _instance;
		}
	}
	#endregion

	private IBuildConfigVariablesReader _reader = null;
	private Dictionary<string, string> _overrides = null;

	public void Initialize(IBuildConfigVariablesReader reader)
	{
		_reader = reader;
	}

	#region Reads
	public string GetVariable(string variableName)
	{
		string value;
		if (Overrides.TryGetValue(variableName, out value))
		{
			return value;
		}
		return _reader != null ? _reader.GetBuildConfigVariable(variableName) : null;
	}

	public bool ContainsVariable(string variableName)
	{
		return Overrides.ContainsKey(variableName)
			|| (_reader != null && _reader.ContainsBuildConfigVariable(variableName));
	}

	public bool GetVariableAsBool(string variableName)
	{
		bool value;
		return bool.TryParse(GetVariable(variableName), out value) && value;
	}

	public int GetVariableAsInteger(string variableName, int defaultValue)
	{
		int value;
		if (int.TryParse(GetVariable(variableName), NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
		{
			return value;
		}
		return defaultValue;
	}

	public float GetVariableAsFloat(string variableName, float defaultValue)
	{
		float value;
		if (float.TryParse(GetVariable(variableName), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
		{
			return value;
		}
		return defaultValue;
	}
	#endregion

	private Dictionary<string, string> Overrides
	{
		get
		{
			if (_overrides == null)
			{
				_overrides = new Dictionary<string, string>();
				string setting = Environment.GetEnvironmentVariable("GAME_BUILDCONFIG");
				if (!string.IsNullOrEmpty(setting))
				{
					foreach (string pair in setting.Split(';'))
					{
						int separator = pair.IndexOf('=');
						if (separator > 0)
						{
							_overrides[pair.Substring(0, separator).Trim()] = pair.Substring(separator + 1).Trim();
						}
					}
					ValbezoDebug.Log("[BuildConfigVariables] Overridden by GAME_BUILDCONFIG: " + string.Join(", ", _overrides.Keys));
				}
			}
			return _overrides;
		}
	}
}
