/*
 * Picks a graphics quality tier once per run. Initialize first tries the tier saved under
 * "QualitySettings". If there is none, it reads an XML list that maps device models and GPU names
 * to tiers, and when neither matches it estimates a tier index from core count, video memory and
 * screen area. SetConfig is the single funnel for applying a tier: it swaps the shader keywords,
 * writes the tier back to the save and raises OnQualityConfigUpdated. All of this does nothing
 * unless the build variable "valbezo.quality.enabled" is true.
 */
namespace Valbezo
{
	using UnityEngine;
	using System.Collections.Generic;
	using System;
	using System.Globalization;
	using Valbezo.Utils;

	public class QualityConfigSystem
	{
		public static event System.Action OnQualityConfigUpdated;
		private bool _initialized = false;
		/// <summary>
		/// The instance is created lazily on the first read of Instance, and every caller then
		/// shares that one object.
		/// </summary>
		private static QualityConfigSystem _instance = null;
		public static QualityConfigSystem Instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = new QualityConfigSystem();
				}
				return _instance;
			}
		}

		/// <summary>
		/// This default stays in effect when the feature is disabled or no configuration could be
		/// loaded, because in those cases SetConfig is never called.
		/// </summary>
		private QualityConfig _currentConfig = QualityConfig.UltraHighConfig;

		public QualityConfig CurrentConfig
		{
			get
			{
				// The flag is set at the very start of Initialize, even on the disabled path, so
				// this automatic call happens at most once.
				if (!_initialized)
				{
					ValbezoDebug.LogWarning("[QualityConfig] Automatic initialization on first call. You should consider call QualityConfigSystem.Init yourselves.");
					Initialize();
				}
				return _currentConfig;
			}
			// The assignment is ignored when the feature is disabled, because SetConfig checks
			// IsEnabled before doing anything.
			set
			{
				ValbezoDebug.LogWarning("[QualityConfig] we force config change from " + _currentConfig + " to " + value);
				SetConfig(value);
			}
		}

		private Dictionary<string, QualityConfig> _settingsGraphConfigByDevice = new Dictionary<string, QualityConfig>();
		private Dictionary<string, QualityConfig> _settingsGraphConfigByGraphicProc = new Dictionary<string, QualityConfig>();

		public bool IsEnabled
		{
			get { return BuildConfigVariables.Instance.GetVariableAsBool("valbezo.quality.enabled"); }
		}

		public bool ShowInSettings
		{
			get { return IsEnabled && BuildConfigVariables.Instance.GetVariableAsBool("valbezo.quality.showInSettings"); }
		}

		public string DefaultConfig
		{
			get
			{
				// Always empty, whatever the build variables say.
				return string.Empty;
			}
		}

		private void SetConfig(QualityConfig config)
		{
			if (IsEnabled)
			{
				_currentConfig = config;
				// Every tier's keyword is turned off before the chosen one is turned on, so
				// exactly one tier keyword stays active. Each keyword is the enum name in upper
				// case.
				foreach (QualityConfig usedConfig in Enum.GetValues(typeof(QualityConfig)))
				{
					Shader.DisableKeyword(usedConfig.ToString().ToUpperInvariant());
				}
				Shader.EnableKeyword(config.ToString().ToUpperInvariant());

				// The enum name is saved as text, and Initialize later matches it exactly against
				// the enum names.
				UserSettingsSystem.CurrentSave.SetStoredValue(EEnvDict.Options, "QualitySettings", config.ToString());
				if (OnQualityConfigUpdated != null)
				{
					OnQualityConfigUpdated();
				}
			}
		}

		private float[] _manualLevelScores = null;
		private float[] _defaultLevelScores = new[] { 5.0f, 30.0f, 80.0f, 130.0f, 200.0f, 320.0f };
		private float[] LevelScores { get { return _manualLevelScores == null ? _defaultLevelScores : _manualLevelScores; } }

		private void LoadLevelScores()
		{
			bool useManual = BuildConfigVariables.Instance.ContainsVariable("valbezo.quality.levelscore");
			if (useManual)
			{
				string levelscores = BuildConfigVariables.Instance.GetVariable("valbezo.quality.levelscore");
				// Fields are separated by semicolons and parsed in the invariant culture. Fields
				// beyond the number of enum members are ignored, and any field that fails to parse
				// resets the array to null, so the defaults are used.
				string[] splitted = levelscores.Split(';');
				int nbLevels = Enum.GetNames(typeof(QualityConfig)).Length;
				// With fewer fields than enum members, _manualLevelScores keeps whatever value it
				// already had.
				if (splitted.Length >= nbLevels)
				{
					_manualLevelScores = new float[nbLevels];
					for (int i = 0; i < nbLevels; ++i)
					{
						if (!float.TryParse(splitted[i], NumberStyles.Any, CultureInfo.InvariantCulture, out _manualLevelScores[i]))
						{
							_manualLevelScores = null;
							break;
						}
					}
				}
			}
			else
			{
				_manualLevelScores = null;
			}
		}

		public void Initialize()
		{
			// Set before the early return so that reading CurrentConfig does not retry
			// initialization when the feature is off.
			_initialized = true;
			if (!IsEnabled)
			{
				ValbezoDebug.LogWarning("[QualityConfig] Feature is disabled. Aborting intitialization.");
				return;
			}
			string storedConfig = string.Empty;
			if (UserSettingsSystem.CurrentSave.GetStoredValue(EEnvDict.Options, "QualitySettings", out storedConfig))
			{
				ValbezoDebug.Log("[QualityConfig] Found saved quality config: " + storedConfig);
				foreach (QualityConfig usedConfig in Enum.GetValues(typeof(QualityConfig)))
				{
					// A saved name that matches no enum member falls through to detection from the
					// configuration file.
					if (storedConfig == usedConfig.ToString())
					{
						SetConfig(usedConfig);
						return;
					}
				}
			}

			var stopWatch = System.Diagnostics.Stopwatch.StartNew();

			string content = string.Empty;
			string platformPath = PlatformBridge.Instance.QualityConfigPath;
			if (platformPath != null)
			{
				try
				{
					WWW www = new WWW(platformPath);
					// This loop spins until the request completes, blocking the caller for the
					// whole load.
					while (!www.isDone)
					{
					}
					content = www.text;
				}
				catch (Exception)
				{
					ValbezoDebug.LogError("[QualityConfig] Could not load graphic configuration file: " + platformPath);
				}
			}

			// The bundled resource "graphic_config_properties" is used only when the platform path
			// is null, failed, or returned empty text.
			if (string.IsNullOrEmpty(content))
			{
				TextAsset textAsset = Resources.Load("graphic_config_properties") as TextAsset;
				if (textAsset != null)
				{
					content = textAsset.text;
				}
				else
				{
					ValbezoDebug.LogError("[QualityConfig] Can't load build config file");
				}
			}

			if (!string.IsNullOrEmpty(content))
			{
				XMLParser parser = new XMLParser(content);
				XMLElement root = parser.Parse();

				XMLElement child = null;
				foreach (IXMLNode node in root.Children)
				{
					if (node.type == XMLNodeType.ELEMENT)
					{
						child = node as XMLElement;
						if (node.value == "devices")
						{
							LoadEntries(child, _settingsGraphConfigByDevice);
						}
						else if (node.value == "graphicprocessor")
						{
							LoadEntries(child, _settingsGraphConfigByGraphicProc);
						}
					}
				}

				// A matching device or GPU entry takes precedence over the hardware estimate.
				QualityConfig? manualConfig = GetGraphicConfig();
				if (manualConfig != null && manualConfig.HasValue)
				{
					ValbezoDebug.Log("[QualityConfig] Setting quality from config file. Config: " + manualConfig);
					SetConfig(manualConfig.Value);
				}
				else
				{
					LoadLevelScores();
					int qualityLevel = ComputeQualityConfigAuto();
					ValbezoDebug.Log("[QualityConfig] Setting quality from auto level. Level: " + qualityLevel);
					// The computed number is used as a position in Enum.GetValues, which lists
					// members sorted by value. For example, 3 selects the fourth member.
					SetConfig((QualityConfig)Enum.GetValues(typeof(QualityConfig)).GetValue(qualityLevel));
				}
			}
			else
			{
				ValbezoDebug.LogError("[QualityConfig] Could not load graph config.");
			}

			stopWatch.Stop();
			ValbezoDebug.Log("[QualityConfig] Initialization load time: " + stopWatch.ElapsedMilliseconds);
		}

		private int ComputeQualityConfigAuto()
		{
			int shaderLevel = SystemInfo.graphicsShaderLevel;
			int pixelFillRate = SystemInfo.graphicsPixelFillrate;
			int graphicsMemorySize = SystemInfo.graphicsMemorySize;
			int processorCount = SystemInfo.processorCount;

			ValbezoDebug.Log("[QualityConfig] shaderLevel=" + shaderLevel + ", fillrate=" + pixelFillRate + ", vram=" + graphicsMemorySize + ", cpus=" + processorCount);

			// Windows Store players on x86 or x64 always get index 5, with no hardware check.
			if (Application.platform == RuntimePlatform.WSAPlayerX86 || Application.platform == RuntimePlatform.WSAPlayerX64)
			{
				return 5;
			}
			else
			{
				int screenWidth = Screen.width;
				int screenHeight = Screen.height;
				float screenBiggest = Mathf.Max(screenWidth, screenHeight);
				float screenSmallest = Mathf.Min(screenWidth, screenHeight);

				int levelConfig = 2;

				// The index starts at 2. A single-core CPU lowers it to 1. With more than one
				// core, at least 255 MB of video memory and a screen larger than 1280×720 raise it
				// to 3: for example, 1920×1080 gives 2,073,600 pixels, which exceeds 921,600. A
				// screen of exactly 1280×720 stays at 2.
				if (processorCount == 1)
				{
					levelConfig -= 1;
				}
				else if (graphicsMemorySize >= 255 && (screenBiggest * screenSmallest) > 1280f * 720f)
				{
					levelConfig += 1;
				}
				return levelConfig;
			}
		}

		private QualityConfig? GetGraphicConfig()
		{
			QualityConfig? configuration = null;

			string deviceModel = SystemInfo.deviceModel;
			string graphicsModel = SystemInfo.graphicsDeviceName;
			// Only the GPU name is trimmed, and both lookups need an exact, case-sensitive key
			// match.
			graphicsModel = graphicsModel.Trim();

			QualityConfig result;
			// A device-model entry wins over a GPU entry; the GPU table is consulted only when the
			// device model is not found.
			bool settingsFound = _settingsGraphConfigByDevice.TryGetValue(deviceModel, out result);
			if (!settingsFound)
				settingsFound = _settingsGraphConfigByGraphicProc.TryGetValue(graphicsModel, out result);
			if (settingsFound)
				configuration = result;

			ValbezoDebug.Log("[QualityConfig] Model: " + deviceModel + ", GPU: " + graphicsModel + ", Config: " + configuration);

			return configuration;
		}

		private void LoadEntries(XMLElement xmlEntries, Dictionary<string, QualityConfig> dict)
		{
			if (xmlEntries == null)
			{
				Debug.LogError("[GraphConfig] Unable to find the \"Settings\" tag in the buildConfigSettings xml file!");
				return;
			}

			// For each entries in the "Settings" tag.
			foreach (IXMLNode node in xmlEntries.Children)
			{
				if (!node.value.Equals("entry"))
					continue;

				if (node.type != XMLNodeType.ELEMENT)
				{
					Debug.LogWarning("[GraphConfig] Unexpected NodeType for Entry : " + node.type);
					continue;
				}

				string entryKey = null;
				string entryValue = null;

				//For each attributes
				foreach (XMLAttribute attribute in node.Attributes)
				{
					// Only the first attribute named "key" is used, and only the first text child
					// is taken as the value.
					if (attribute.name.Equals("key"))
					{
						entryKey = attribute.value;
						break;
					}
				}
				//For each children
				foreach (IXMLNode child in node.Children)
				{
					if (child.type == XMLNodeType.TEXT)
					{
						entryValue = child.value;
						break;
					}
				}

				if (entryKey == null)
				{
					Debug.LogWarning("[GraphConfig] Unable to retrieve the name attribute of an entry.");
					continue;
				}

				if (entryValue == null)
				{
					Debug.LogWarning("[GraphConfig] Unable to retrieve the configuration for device " + entryKey);
					continue;
				}

				// When a key appears twice, the first entry is kept and later ones only log a
				// warning.
				if (!dict.ContainsKey(entryKey))
				{
					foreach (QualityConfig usedQualityConfig in Enum.GetValues(typeof(QualityConfig)))
					{
						// The entry text gets "Config" appended before it is matched against the
						// enum names, so "High" maps to a member named HighConfig. Text that
						// matches no member is dropped without a warning.
						if (usedQualityConfig.ToString().Equals(entryValue + "Config"))
						{
							dict.Add(entryKey, usedQualityConfig);
							break;
						}
					}
				}
				else
				{
					Debug.LogWarning("[GraphConfig] There is already a settings entry with the name \"" + entryKey + "\" and value \"" + dict[entryKey] + "\". Replacing the value by \"" + entryValue + "\".");
				}
			}
		}
	}
}
