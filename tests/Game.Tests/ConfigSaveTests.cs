/*
 * Checks how the game reads its build configuration and how the user settings save outlives a
 * restart, stored either in PlayerPrefs or in a local file, including migration of a legacy binary
 * save. ConfigTest boots only the systems steps. Restart followed by BootSystems plays a second
 * run on the same data folder, so a test writes in one run and reads in the next. Settings a test
 * needs go into environment variables before the boot that reads them, and Dispose clears them.
 * The legacy save is written with BinaryFormatter through PhoneAssemblyBinder and then split into
 * PlayerPrefs chunks for the boot to find.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using Valbezo;
using Xunit;

/// <summary>Boots the systems steps as the host does, restarts the game on the same data folder and clears the settings a test set.</summary>
public abstract class ConfigTest : EngineTest, IDisposable
{
	/// <summary>
	/// Every environment variable a test in this family may set. Tests run one after another in one
	/// process, so a variable missing from this list would carry into the next test's boot.
	/// </summary>
	static readonly string[] Settings = { "GAME_BUILDCONFIG", "GAME_SERVER_URL", "GAME_LIVEVARIABLES_PATCH", "GAME_RESOURCES" };

	public virtual void Dispose()
	{
		foreach(string setting in Settings)
			Environment.SetEnvironmentVariable(setting, null);
	}

	/// <summary>Builds the scene and runs frames until SystemsInitializationStage has passed steps 0 to 4.</summary>
	protected static void BootSystems()
	{
		GameScene.Build();
		// Reads the private field _currentInitializationStep by name. RunUntil checks before each
		// frame and once after the last, so at most 50 frames run before the assertion fails with
		// its message.
		Assert.True(RunUntil(() => (int)Scene.Get(GameScene.Systems, "_currentInitializationStep") > 4, 50), "systems steps 0-4 not passed");
	}

	/// <summary>A second run: a fresh world and no game singletons, on the same data folder.</summary>
	protected static void Restart()
	{
		// Only the world and the singletons are reset. The data folder and PlayerPrefs stay, which
		// is what lets the next boot load the save the previous run wrote.
		EngineHost.ResetWorld();
		ResetSingletons();
	}

	/// <summary>
	/// Read through on each use rather than held, so after Restart and BootSystems it gives the new
	/// run's save object.
	/// </summary>
	protected static UserSettings Save
	{
		get { return UserSettingsSystem.CurrentSave; }
	}
}

/// <summary>A build configuration given as a table.</summary>
class TableReader : IBuildConfigVariablesReader
{
	readonly Dictionary<string, string> _values = new Dictionary<string, string>();

	/// <summary>
	/// Arguments come as name and value pairs, so ("k", "1") maps k to "1". A repeated name keeps
	/// its last value, and an odd count throws IndexOutOfRangeException on the last name.
	/// </summary>
	public TableReader(params string[] keysAndValues)
	{
		for(int i = 0; i < keysAndValues.Length; i += 2)
			_values[keysAndValues[i]] = keysAndValues[i + 1];
	}

	public string GetBuildConfigVariable(string name)
	{
		string value;
		// A missing name gives null, which is how the conversion tests present an absent variable.
		return _values.TryGetValue(name, out value) ? value : null;
	}

	public bool ContainsBuildConfigVariable(string name)
	{
		return _values.ContainsKey(name);
	}
}

/// <summary>Names this build's types in Assembly-CSharp, the phone engine's script assembly, also inside generic arguments.</summary>
class PhoneAssemblyBinder : SerializationBinder
{
	/// <summary>
	/// Written in place of this build's assembly name; only BindToName uses it.
	/// </summary>
	const string Phone = "Assembly-CSharp, Version=0.0.0.0, Culture=neutral, PublicKeyToken=null";

	public override void BindToName(Type type, out string assemblyName, out string typeName)
	{
		string game = typeof(Valbezo.Game.SaveData).Assembly.FullName;
		// Only types from the assembly holding Valbezo.Game.SaveData are renamed. A null name
		// leaves the formatter's own naming for every other type.
		assemblyName = type.Assembly.FullName == game ? Phone : null;
		// The FullName of a generic type carries the assembly-qualified names of its arguments, so
		// the Replace also renames a game type used inside a dictionary or list. A FullName
		// without the game's assembly name gives null and keeps the default.
		typeName = type.FullName.Contains(game) ? type.FullName.Replace(game, Phone) : null;
	}

	public override Type BindToType(string assemblyName, string typeName)
	{
		// Returning null leaves binding to the formatter's default; the binder only matters for
		// writing here.
		return null;
	}
}

public class ConfigSaveTests : ConfigTest
{
	/// <summary>
	/// GAME_BUILDCONFIG value that sends the save to UserSettings.json in the data folder. Without
	/// it, the save goes to PlayerPrefs under UserSettings, as the round-trip test checks.
	/// </summary>
	const string LocalFile = "valbezo.usersettings.saveToFile=true";

	[Fact]
	public void BootReadsTheBuildConfigurationAndThePhoneBuildsPlugins()
	{
		BootSystems();

		// -1 is the fallback, so a missing game id fails against 4201 instead of throwing.
		Assert.Equal(4201, BuildConfigVariables.Instance.GetVariableAsInteger("valbezo.game.gameid", -1));
		Assert.True(BuildConfigVariables.Instance.GetVariableAsBool("valbezo.quality.enabled"));
		Assert.Equal("5;30;80;130;200;320", BuildConfigVariables.Instance.GetVariable("valbezo.quality.levelscore"));
		Assert.True(PlatformBridge.Instance.IsPluginEnabled("valbezo.chartboost"));
		Assert.False(PlatformBridge.Instance.IsPluginEnabled("valbezo.flurry"));
		// An unknown plugin name answers false rather than failing.
		Assert.False(PlatformBridge.Instance.IsPluginEnabled("no.such.plugin"));
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void AValueSavedInOneRunIsReadInTheNext(bool localFile)
	{
		// Set before BootSystems, since the boot is what reads the build configuration.
		if(localFile)
			Environment.SetEnvironmentVariable("GAME_BUILDCONFIG", LocalFile);
		BootSystems();
		Save.SetStoredValue(EEnvDict.E_PRODUCTION, "level3BestScore", "120");
		Assert.Equal(EUserSettingsResult.Success, UserSettingsSystem.Instance.Save());

		Restart();
		BootSystems();

		string score;
		Assert.True(Save.GetStoredValue(EEnvDict.E_PRODUCTION, "level3BestScore", out score));
		Assert.Equal("120", score);
		// Exactly one storage is used in each mode: the file with the local setting, the
		// PlayerPrefs key without it.
		Assert.Equal(localFile, File.Exists(Path.Combine(DataDir, "UserSettings.json")));
		Assert.Equal(!localFile, PlayerPrefs.HasKey("UserSettings"));
	}

	[Fact]
	public void ALegacySaveIsMigratedOnTheFirstRun()
	{
		Valbezo.Game.SaveData legacy = new Valbezo.Game.SaveData();
		legacy.Data[Valbezo.Game.EEnvDict.Player] = new Dictionary<string, object> { { "adsDisabled", true } };
		legacy.Data[Valbezo.Game.EEnvDict.Options] = new Dictionary<string, object> { { "SoundVolume", 0.25f } };
		byte[] bytes;
		using(MemoryStream stream = new MemoryStream())
		{
#pragma warning disable SYSLIB0011
			// The binder makes the written type names name the phone build's assembly instead of
			// this one. SYSLIB0011 is the warning for the obsolete BinaryFormatter, and it is
			// turned off only around this call.
			new BinaryFormatter { Binder = new PhoneAssemblyBinder() }.Serialize(stream, legacy);
#pragma warning restore SYSLIB0011
			bytes = stream.ToArray();
		}
		// Checks that the rename reached EEnvDict, the enum used as the key type inside the data.
		Assert.Contains("Valbezo.Game.EEnvDict, Assembly-CSharp", System.Text.Encoding.UTF8.GetString(bytes));
		// Two chunks, as the legacy writer split them.
		PlayerPrefs.SetString("MainSave", Convert.ToBase64String(bytes, 0, 100));
		// The second chunk starts at byte 100, so this needs more than 100 serialized bytes or
		// Convert throws.
		PlayerPrefs.SetString("MainSave1", Convert.ToBase64String(bytes, 100, bytes.Length - 100));
		// Flushed before the boot reads the chunks.
		PlayerPrefs.Save();

		BootSystems();
		bool adsDisabled;
		float volume;
		Assert.True(Save.GetStoredValue(EEnvDict.Player, "adsDisabled", out adsDisabled) && adsDisabled);
		Assert.True(Save.GetStoredValue(EEnvDict.Options, "SoundVolume", out volume));
		Assert.Equal(0.25f, volume);
		// Saving here writes the new format.
		Assert.Equal(EUserSettingsResult.Success, UserSettingsSystem.Instance.Save());

		// With the first legacy chunk gone, a value still found after the restart can only come
		// from the new save.
		PlayerPrefs.DeleteKey("MainSave");
		PlayerPrefs.Save();
		Restart();
		BootSystems();
		Assert.True(Save.GetStoredValue(EEnvDict.Player, "adsDisabled", out adsDisabled) && adsDisabled);
	}

	/// <summary>
	/// Cases: spaces around '=', the last duplicate wins, an empty value drops the key, quotes keep
	/// a ';', ';' separates pairs, and '#' starts a comment. A value may also hold '=' and '?', and
	/// a trailing CR LF is dropped.
	/// </summary>
	[Theory]
	[InlineData("a = 1", "a", "1")]
	[InlineData("a=1\na=2", "a", "2")]
	[InlineData("a=\nb=2", "b", "2")]
	[InlineData("a=\nb=2", "a", null)]
	[InlineData("a='x;y'", "a", "x;y")]
	[InlineData("a=1;b=2", "b", "2")]
	[InlineData("# a=1\nb=2 # note", "a", null)]
	[InlineData("url=http://h/x?a=1\r\n", "url", "http://h/x?a=1")]
	public void PropertiesParsing(string text, string key, string expected)
	{
		string folder = Path.Combine(DataDir, "res");
		Directory.CreateDirectory(folder);
		// ParseProperties is given the name without ".txt" and finds this file through the
		// GAME_RESOURCES folder set next.
		File.WriteAllText(Path.Combine(folder, "Test.properties.txt"), text);
		Environment.SetEnvironmentVariable("GAME_RESOURCES", folder);

		Dictionary<string, string> pairs = BuildConfigParsers.ParseProperties("Test.properties");

		string value;
		// The value is trimmed here, so no case depends on whether the parser keeps surrounding
		// spaces.
		Assert.Equal(expected, pairs.TryGetValue(key, out value) ? value.Trim() : null);
	}

	/// <summary>
	/// Only "true", in any letter case, converts to true; "1" and a missing name give false.
	/// </summary>
	[Theory]
	[InlineData("true", true)]
	[InlineData("True", true)]
	[InlineData("false", false)]
	[InlineData("1", false)]
	[InlineData(null, false)]
	public void BoolConversion(string value, bool expected)
	{
		BuildConfigVariables.Instance.Initialize(value == null ? new TableReader() : new TableReader("k", value));
		Assert.Equal(expected, BuildConfigVariables.Instance.GetVariableAsBool("k"));
	}

	/// <summary>
	/// " 7 " reads as 7, and "2.5" is no integer, so it falls back to -1 while its float value is
	/// kept. "abc", "" and a missing name give both defaults.
	/// </summary>
	[Theory]
	[InlineData("42", 42, 42f)]
	[InlineData(" 7 ", 7, 7f)]
	[InlineData("2.5", -1, 2.5f)]
	[InlineData("abc", -1, -1f)]
	[InlineData("", -1, -1f)]
	[InlineData(null, -1, -1f)]
	public void IntAndFloatConversionsFallBackToTheDefault(string value, int asInt, float asFloat)
	{
		CultureInfo culture = CultureInfo.CurrentCulture;
		// fr-FR uses ',' as its decimal separator, so "2.5" reading as 2.5 shows the float
		// conversion does not follow the current culture. The finally restores the culture for
		// later tests.
		CultureInfo.CurrentCulture = new CultureInfo("fr-FR");
		try
		{
			BuildConfigVariables.Instance.Initialize(value == null ? new TableReader() : new TableReader("k", value));
			Assert.Equal(asInt, BuildConfigVariables.Instance.GetVariableAsInteger("k", -1));
			Assert.Equal(asFloat, BuildConfigVariables.Instance.GetVariableAsFloat("k", -1f));
		}
		finally
		{
			CultureInfo.CurrentCulture = culture;
		}
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void SaveRoundTripKeepsTypesAndChunks(bool localFile)
	{
		if(localFile)
			Environment.SetEnvironmentVariable("GAME_BUILDCONFIG", LocalFile);
		BootSystems();
		long lastLife = new DateTime(2014, 3, 1, 12, 0, 0, DateTimeKind.Utc).ToBinary();
		// "0|1|...|299" is 1089 characters long, enough for the PlayerPrefs save to need a chunk
		// under UserSettings2.
		string tips = string.Join("|", Enumerable.Range(0, 300));
		Save.SetStoredValue(EEnvDict.Global, "TipsShuffleList", tips);
		Assert.Equal(EUserSettingsResult.Success, UserSettingsSystem.Instance.Save());
		// True in PlayerPrefs mode only; the file mode leaves that key unset.
		Assert.True(PlayerPrefs.HasKey("UserSettings2") != localFile);
		// A shorter save leaves no stale chunk behind.
		Save.SetStoredValue(EEnvDict.Global, "TipsShuffleList", "1|2");
		// One value of each stored type (long, float, int and bool), each read back as the same
		// type after the restart.
		Save.SetStoredValue(EEnvDict.E_PRODUCTION, "LastLifeUse", lastLife);
		Save.SetStoredValue(EEnvDict.E_PRODUCTION, "TotalTimePlayed", 12.5f);
		Save.SetStoredValue(EEnvDict.E_PRODUCTION, "level2NumberOfPiecesCollected", 3);
		Save.SetStoredValue(EEnvDict.E_SCORE, "HasConfirmUnlockLevel4", true);
		UserSettingsSystem.Instance.Save();

		Restart();
		BootSystems();

		string text;
		long binary;
		float time;
		int pieces;
		bool confirmed;
		Assert.True(Save.GetStoredValue(EEnvDict.Global, "TipsShuffleList", out text));
		Assert.Equal("1|2", text);
		Assert.True(Save.GetStoredValue(EEnvDict.E_PRODUCTION, "LastLifeUse", out binary));
		Assert.Equal(lastLife, binary);
		Assert.True(Save.GetStoredValue(EEnvDict.E_PRODUCTION, "TotalTimePlayed", out time));
		Assert.Equal(12.5f, time);
		Assert.True(Save.GetStoredValue(EEnvDict.E_PRODUCTION, "level2NumberOfPiecesCollected", out pieces));
		Assert.Equal(3, pieces);
		Assert.True(Save.GetStoredValue(EEnvDict.E_SCORE, "HasConfirmUnlockLevel4", out confirmed) && confirmed);
		// A name never stored answers false.
		Assert.False(Save.GetStoredValue(EEnvDict.E_SCORE, "Missing", out pieces));
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void CleanSaveThenLoadFindsNoSave(bool localFile)
	{
		if(localFile)
			Environment.SetEnvironmentVariable("GAME_BUILDCONFIG", LocalFile);
		BootSystems();
		// Longer than the list that needed UserSettings2, so CleanSave has more than one chunk to
		// remove.
		Save.SetStoredValue(EEnvDict.Global, "TipsShuffleList", new string('x', 2000));
		UserSettingsSystem.Instance.Save();

		UserSettingsSystem.Instance.CleanSave();

		string tips;
		// After CleanSave, Load reports FileNotExist and the value is also gone from the current
		// save. The restart then shows nothing was left in the file or in PlayerPrefs.
		Assert.Equal(EUserSettingsResult.FileNotExist, UserSettingsSystem.Instance.Load());
		Assert.False(Save.GetStoredValue(EEnvDict.Global, "TipsShuffleList", out tips));
		Restart();
		BootSystems();
		Assert.False(Save.GetStoredValue(EEnvDict.Global, "TipsShuffleList", out tips));
	}

	[Fact]
	public void InitializeCallsBackOnEveryCall()
	{
		int calls = 0;
		// The second call on the same instance still runs its callback, so calls reaches 2.
		UserSettingsSystem.Instance.Initialize(() => ++calls);
		UserSettingsSystem.Instance.Initialize(() => ++calls);
		Assert.Equal(2, calls);
	}
}
