/*
 * The debug console prefab. Its modules are the IDebugConsoleModule components on its object and
 * children, each listed under its NameAsCategory. A module's commands are those GetCommands names,
 * or else every public method taking object[]. A line "Command arg1 arg2" runs the first
 * module's command of that name; "Category.Command" picks the module. Numbers are passed as long
 * (or double), other words as strings.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;

public class DebugConsole : MonoBehaviour
{
	#region Modules
	public List<IDebugConsoleModule> Modules
	{
		get
		{
			return GetComponentsInChildren<MonoBehaviour>(true).OfType<IDebugConsoleModule>().Where(m => m.RelevantAsCategory()).ToList();
		}
	}

	public List<string> GetCommands(IDebugConsoleModule module)
	{
		List<string> commands = module.GetCommands();
		if(commands != null && commands.Count > 0)
			return commands;
		return module.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
			.Where(m => IsCommand(m)).Select(m => m.Name).ToList();
	}

	static bool IsCommand(MethodInfo method)
	{
		ParameterInfo[] parameters = method.GetParameters();
		return parameters.Length == 1 && parameters[0].ParameterType == typeof(object[]);
	}
	#endregion

	#region Commands
	/// <summary>Runs a typed line; false when no module has the command.</summary>
	public bool Execute(string line)
	{
		string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
		if(words.Length == 0)
			return false;
		string category = null;
		string command = words[0];
		int dot = command.IndexOf('.');
		if(dot > 0)
		{
			category = command.Substring(0, dot);
			command = command.Substring(dot + 1);
		}
		foreach(IDebugConsoleModule module in Modules)
		{
			if(category != null && module.NameAsCategory != category)
				continue;
			if(!GetCommands(module).Contains(command))
				continue;
			MethodInfo method = module.GetType().GetMethod(command, new[] { typeof(object[]) });
			if(method == null)
				continue;
			object[] arguments = words.Skip(1).Select(w => ParseArgument(w)).ToArray();
			ValbezoDebug.Log("[DebugConsole] " + module.NameAsCategory + "." + command + " " + string.Join(" ", words.Skip(1).ToArray()));
			try
			{
				method.Invoke(module, new object[] { arguments });
			}
			catch(TargetInvocationException e)
			{
				// As the engine does for a failing handler: logged, and the game goes on.
				ValbezoDebug.LogError("[DebugConsole] " + command + " failed: " + e.InnerException);
			}
			return true;
		}
		ValbezoDebug.LogWarning("[DebugConsole] Unknown command " + line);
		return false;
	}

	static object ParseArgument(string word)
	{
		long integer;
		if(long.TryParse(word, NumberStyles.Integer, CultureInfo.InvariantCulture, out integer))
			return integer;
		double number;
		if(word.Contains(".") && double.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
			return number;
		return word;
	}
	#endregion
}
