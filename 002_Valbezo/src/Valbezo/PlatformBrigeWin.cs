/*
 * Windows standalone driver that serves build config from one properties file. It answers plugin
 * and country queries from that file and input queries from Unity's joystick names.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Valbezo
{
	internal class PlatformBrigeWin : PlatformBridgeAbstractDriver
	{
		private Dictionary<string,string> _buildConfigDict;

		public PlatformBrigeWin()
		{
			_buildConfigDict = BuildConfigParsers.ParseProperties("BuildConfig/WindowsStandalone.properties");

			// Log some data about it ...
			if (_buildConfigDict.Count == 0)
			{
				Debug.LogWarning("[PlatformBridge] Could not find any build config for the current platform. This is strange.");
			}
			else
			{
				Debug.Log("[PlatformBridge] Found " + _buildConfigDict.Count + " build config variables.");
			}
		}

		internal override string GetBuildConfigVariable(string variableName)
		{
			if (_buildConfigDict.ContainsKey(variableName))
			{
				return _buildConfigDict[variableName];
			}
			else
			{
				// A missing key gives an empty string; PlatformBridge treats empty like null and
				// falls back to its common properties.
				return string.Empty;
			}
		}

		internal override bool ContainsBuildConfigVariable(string variableName)
		{
			return _buildConfigDict.ContainsKey(variableName);
		}

		internal override bool IsPluginEnabled(string sPluginName)
		{
			string sEnableValue = GetBuildConfigVariable(sPluginName + ".enabled");
			string sValue = GetBuildConfigVariable(sPluginName);

			// The comparison is exact and case-sensitive: a plugin named p is on when p.enabled or
			// p itself equals "true", and "True" counts as off.
			if (sEnableValue == "true" || sValue == "true")
			{
				return true;
			}
			
			return false;
		}
		
		internal override string GetGraphicConfigPath()
		{
			return null;
		}
		
		internal override string GetLocalCountry()
		{
			return GetBuildConfigVariable("valbezo.game.country.code");
		}

		internal override bool IsInputEnabled(string sInputName)
		{
			// Sanity.
			string[] inputs = Input.GetJoystickNames();
			// This check is required because the do-while reads index 0 before it tests the count.
			if(inputs.Length == 0)
			{
				ValbezoDebug.Log("[PlatformBridgeWin] No input devices detected or connected");
				return false; // No input devices
			}

			// Check available inputs names from Unity engine
			int inputNameCount=0;
			string inputName = string.Empty;
			do
			{
				inputName = inputs[inputNameCount];
				// Matching is a case-insensitive substring test, so asking for "pad" matches a
				// device named "USB Gamepad".
				if(inputName.ToLower().Contains(sInputName.ToLower()))
				{
					ValbezoDebug.Log("[PlatformBridgeWin] Device " + inputName + " is connected");
					return true; // Input found !
				}
				inputNameCount++;
			}
			while (inputNameCount < inputs.Length);

			// No necessary input devices connected !
			return false;
		}
	}
}
