using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PlatformBridgeComponent : MonoBehaviour
{
	// Area in which PlatformBridge need to register to Unity API
	void OnApplicationPause (bool pause)
	{
		Valbezo.PlatformBridge.Instance.OnApplicationPause(pause);
	}
	
	public void Update()
	{
		Valbezo.PlatformBridge.Instance.Update();
	}
}

namespace Valbezo
{
	public abstract class PlatformBridgeAbstractDriver
	{		
		virtual internal void Initialize(System.Action onComplete)
		{
			if (onComplete != null)
				onComplete();
		}

		virtual internal string GetBuildConfigVariable(string sVariableName)
		{
			return null;
		}

		virtual internal bool ContainsBuildConfigVariable(string sVariableName)
		{
			return false;
		}
		
		virtual internal string GetGraphicConfigPath()
		{
			return null;
		}
		
		internal abstract bool IsPluginEnabled(string sPluginName);
		internal abstract string GetLocalCountry();
		internal virtual bool IsInputEnabled(string sInputName)
		{
			return false;
		}
	}
	
	public class PlatformBridge : IBuildConfigVariablesReader, ISystem
	{
		private PlatformBridgeAbstractDriver _driver;
		private Dictionary<string,string> _buildConfig;

		private bool _initialized = false;
		private bool _isPaused = false;
	
		private Queue<System.Action> _onResumeQueuedActions = new Queue<System.Action>();
		
		public event System.Action UnityUpdateEvent;
		
		private static PlatformBridge _instance = null;
		public static PlatformBridge Instance
		{
			get
			{
				if (_instance == null) _instance = new PlatformBridge();
				return _instance;
			}
		}
		
		/// <summary>
		/// Runs once; later calls log a warning but still invoke the callback, so callers can rely
		/// on it being called either way.
		/// </summary>
		public void Initialize(System.Action callback)
		{
			if (_initialized == false)
			{
				_initialized = true;
			
				// Select driver
				_driver = new PlatformBridgeAndroid();

				// Initialize our dictionary of build config variables
				// (This dictionnary will be used as a backup to driver values)
				string sConfigPath = "BuildConfig/Common.properties";
				_buildConfig = BuildConfigParsers.ParseProperties(sConfigPath);

				// The platform bridge is the default provider of IBuildConfigVariablesReader for BuildConfigVariables
				BuildConfigVariables.Instance.Initialize(this);
				
				// Outside play mode the bridge counts as paused, so actions passed to
				// InvokeIfUnityIsRunningOrQueue are queued rather than run.
				_isPaused = Application.isPlaying == false;
				
				// Inform platform bridge when game is Paused/Resumed
				if (Application.isPlaying)
				{
					GameObject obj = new GameObject("PlatformBridgeSystem");
					GameObject.DontDestroyOnLoad(obj);
					obj.AddComponent<PlatformBridgeComponent>();
				}
				
				// Delegate initialization to driver
				if (_driver != null)
				{
					_driver.Initialize(callback);
				}
				else if (callback != null)
				{
					callback();
				}
			}
			else
			{
				ValbezoDebug.LogWarning("[PlatformBridge] PlatformBridge has already been initialized!");

				// Lets call the callback anyway
				if (callback != null)
				{
					callback();
				}
			}
		}

        // Custom build configuration is a basic system, therefore always available
        #region ISystem implementation
        public bool IsEnable { get { return true; } }
        #endregion

		// IsPluginEnabled: Method to know if the desired manifest segment is enabled
		public bool IsPluginEnabled(string sPluginName)
		{
			return _driver != null && _driver.IsPluginEnabled(sPluginName);
		}

		#region IBuildConfigVariablesReader implementation
		// GetBuildConfigVariable: Look for a value of the desired variable in the platform build config    
		public string GetBuildConfigVariable(string variableName)
		{
			string variableValue = null;

			if (_driver != null)
			{
				// Try to find in driver
				variableValue = _driver.GetBuildConfigVariable(variableName);
			}
			
			// Fallback to default build config values
			if (string.IsNullOrEmpty(variableValue)
			    && _buildConfig != null && _buildConfig.ContainsKey(variableName))
			{
				variableValue = _buildConfig[variableName];
			}

			// Always trim strings
			if (variableValue != null)
			{
				variableValue = variableValue.Trim();
			}
			
			return variableValue;
		}
		
		// ContainsBuildConfigVariable: Find out if the desired variable has been set in the platform build config.
		public bool ContainsBuildConfigVariable(string variableName)
		{
			return
				(_buildConfig != null && _buildConfig.ContainsKey(variableName))
					||
				(_driver != null && _driver.ContainsBuildConfigVariable(variableName));
		}
		#endregion
		
		
		public string GetLocalCountry()
		{
			if (_driver != null)
			{
				return _driver.GetLocalCountry();
			}
			else
			{
				return string.Empty;
			}
		}

		// Used to manage custom inputs
		public bool IsInputEnabled(string sInputName)
		{
			return _driver != null && _driver.IsInputEnabled(sInputName);
		}

		public string QualityConfigPath
		{
			get
			{
				if (_driver != null)
				{
					return _driver.GetGraphicConfigPath();
				}
				else
				{
					return null;
				}
			}
		}
	
		// Called by PlatformBridgeComponent
		internal void OnApplicationPause(bool pause)
		{
			_isPaused = pause;
			
			if (!pause && _onResumeQueuedActions != null)
			{
				ValbezoDebug.Log("[PlatformBridge] Found some queued actions waiting for application resume. Calling them now.");
				
				// Actions run in queue order; an action that enqueues another while this loop runs
				// makes the enumeration throw, because the queue changes during iteration.
				foreach(System.Action action in _onResumeQueuedActions)
				{
					action();
				}
				
				// Clear list
				_onResumeQueuedActions.Clear();
			}
		}

		// Called from Unity Update method by PlatformBridgeComponent
		internal void Update()
		{
			if (UnityUpdateEvent != null)
			{
				UnityUpdateEvent();
			}
		}
		
		// Method that call action if unity is running or otherwise queue it for being running when Unity resume
		internal void InvokeIfUnityIsRunningOrQueue(System.Action action)
		{
			if (action == null)
				return;
			
			// Call now ?
			if (_isPaused == false)
			{
				action();
			}
			else
			{
				_onResumeQueuedActions.Enqueue(action);
			}
		}
	}
}
