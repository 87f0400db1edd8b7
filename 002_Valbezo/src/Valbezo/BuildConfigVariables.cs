/*
 * The build configuration as the game reads it: typed reads over the registered reader (the
 * platform bridge), giving the caller's default when a variable is absent or does not parse.
 * Booleans accept any letter case, since the phone bridge hands JSON booleans on as "True".
 */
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

	public void Initialize(IBuildConfigVariablesReader reader)
	{
		_reader = reader;
	}

	#region Reads
	public string GetVariable(string variableName)
	{
		return _reader != null ? _reader.GetBuildConfigVariable(variableName) : null;
	}

	public bool ContainsVariable(string variableName)
	{
		return _reader != null && _reader.ContainsBuildConfigVariable(variableName);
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
}
