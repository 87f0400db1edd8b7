using System;
using System.IO;
using System.Text.Json;
using UnityEngine;
using Valbezo;
using Xunit;

public class CloudLoaderTests : EngineTest, IDisposable
{
	/// <summary>
	/// The other device has best score 900, LastLifeUse 100 and its own distant save id, which
	/// differs from this device's GUID.
	/// </summary>
	const string OtherDevice = "{\"E_PRODUCTION\":{\"level001BestScore\":900,\"LastLifeUse\":100},\"Version\":{\"DistantSaveId\":\"other-device\"}}";

	public void Dispose()
	{
		Environment.SetEnvironmentVariable("GAME_CLOUD_SAVE", null);
		Environment.SetEnvironmentVariable("GAME_BUILDCONFIG", null);
		Environment.SetEnvironmentVariable("GAME_EXPANSION_SOURCE", null);
	}

	string WriteOtherDeviceCopy()
	{
		string path = Path.Combine(DataDir, "other-device.json");
		File.WriteAllText(path, OtherDevice);
		Environment.SetEnvironmentVariable("GAME_CLOUD_SAVE", path);
		return path;
	}

	string CloudState()
	{
		string file = Path.Combine(DataDir, "googleplaycloud.json");
		// The state property holds the uploaded save as a JSON string.
		return JsonDocument.Parse(File.ReadAllText(file)).RootElement.GetProperty("state").GetString();
	}

	static long Stored(EEnvDict section, string key)
	{
		long value;
		Assert.True(UserSettingsSystem.CurrentSave.GetStoredValue(section, key, out value), key + " not stored");
		return value;
	}

	/// <summary>What the game over does with the save.</summary>
	static EUserSettingsResult GameOverSave()
	{
		// The result is whatever the callback set before SaveOnServer returned, or UnknowError if
		// it has not been called by then.
		EUserSettingsResult result = EUserSettingsResult.UnknowError;
		UserSettingsSystem.Instance.Save();
		DistantUserSettingsSystem.Instance.SaveOnServer(res => result = res);
		return result;
	}

	#region Cloud save
	[Fact]
	public void AnotherDevicesCopyIsMergedWhenTheMenusOpenAndTheSaveGoesBackToTheCloud()
	{
		// The copy exists before boot, so it is merged while the menus open.
		WriteOtherDeviceCopy();
		BootUntil(GameScene.TitleStageName);

		Assert.False(DistantUserSettingsSystem.Instance.IsConflicting);
		Assert.Equal(900, Stored(EEnvDict.E_PRODUCTION, "level001BestScore"));

		UserSettingsSystem.CurrentSave.SetStoredValue(EEnvDict.E_PRODUCTION, "level001BestScore", 1200);
		Assert.Equal(EUserSettingsResult.Success, GameOverSave());
		// The uploaded copy must hold the new score and this device's GUID as its owner.
		UserSettings cloud = new UserSettings(CloudState());
		long best;
		string owner;
		Assert.True(cloud.GetStoredValue(EEnvDict.E_PRODUCTION, "level001BestScore", out best) && best == 1200);
		Assert.True(cloud.GetStoredValue(EEnvDict.Version, "DistantSaveId", out owner) && owner == DistantUserSettingsSystem.Instance.DistantSaveGuid);
	}

	[Fact]
	public void ASaveAfterAnotherDeviceWroteConflictsAndIsResolvedOnTheCloudWhenThePlayScreenOpens()
	{
		BootUntil(GameScene.TitleStageName);
		// Away from the title, which resolves a new conflict at once.
		Frames(2);
		// The Google popup is dismissed so the options button can take the click.
		UICamera.SimulateClick(GameObject.Find("GooglePopupNoButton"));
		Frames(20);
		UICamera.SimulateClick(GameObject.Find("OptionsButton"));
		Assert.True(RunUntil(() => ActiveStage(GameScene.OptionsStageName) != null, 100), "options not reached");
		// Locally 500 against 100 on the other device; after resolving, 100 is kept.
		UserSettingsSystem.CurrentSave.SetStoredValue(EEnvDict.E_PRODUCTION, "LastLifeUse", 500L);
		WriteOtherDeviceCopy();

		// The other device wrote after this device's last sync, so the upload reports a conflict.
		Assert.Equal(EUserSettingsResult.Conflicting, GameOverSave());
		Assert.True(DistantUserSettingsSystem.Instance.IsConflicting);
		// Blocked until the conflict is resolved.
		Assert.Equal(EUserSettingsResult.Conflicting, GameOverSave());

		// What the play screen does when it opens (HUDPlayStage.OnEnterStage).
		EUserSettingsResult resolved = EUserSettingsResult.UnknowError;
		DistantUserSettingsSystem.Instance.LoadFromCacheAndAutoResolveConflicts(res => resolved = res);

		Assert.Equal(EUserSettingsResult.Success, resolved);
		Assert.False(DistantUserSettingsSystem.Instance.IsConflicting);
		// The best score comes from the other device, since this device never stored one higher.
		Assert.Equal(900, Stored(EEnvDict.E_PRODUCTION, "level001BestScore"));
		Assert.Equal(100, Stored(EEnvDict.E_PRODUCTION, "LastLifeUse"));
		Assert.Contains("\"level001BestScore\":900", CloudState());
		// Once resolved, saving succeeds again.
		Assert.Equal(EUserSettingsResult.Success, GameOverSave());
	}
	#endregion

	#region Merge rules
	static UserSettings Merge(string local, string distant, out EUserSettingsResult result)
	{
		IUserSettingsConflictResolver resolver = UserSettingsResolverFromConfigFile.CreateFromResource("UserSettingsConflictsRules.json", false);
		UserSettings merged = null;
		EUserSettingsResult status = EUserSettingsResult.UnknowError;
		// The resolver reports its status and merged save through the callback, and both are read
		// right after the call.
		resolver.SolveConflict((res, save) => { status = res; merged = save; }, new UserSettings(local), new UserSettings(distant));
		result = status;
		return merged;
	}

	/// <summary>
	/// Rows show each rule: LastLifeUse keeps 300 over 500, a best score keeps 900 over 100, pieces
	/// keep 2.5 over 2, the age flag keeps false, the unlock flag keeps true, MusicVolume keeps the
	/// local value, while Shop keeps 9 but the same key under Options keeps the local 3; an unruled
	/// number takes the distant value and an unruled bool keeps the local one.
	/// </summary>
	[Theory]
	[InlineData("E_PRODUCTION", "LastLifeUse", "500", "300", "300")]
	[InlineData("E_PRODUCTION", "level007BestScore", "100", "900", "900")]
	[InlineData("E_PRODUCTION", "level7NumberOfPiecesCollected", "2.5", "2", "2.5")]
	[InlineData("Player", "TermsLegalAgeCriteriaMet", "true", "false", "false")]
	[InlineData("E_SCORE", "HasConfirmUnlockLevel8", "false", "true", "true")]
	[InlineData("Options", "MusicVolume", "0.5", "0.1", "0.5")]
	[InlineData("Player", "TestForDistantSave", "1", "7", "7")]
	[InlineData("Shop", "RefillOneLifeItem", "3", "9", "9")]
	[InlineData("Options", "RefillOneLifeItem", "3", "9", "3")]
	[InlineData("E_PRODUCTION", "NoRuleNumber", "4", "7", "7")]
	[InlineData("Custom", "NoRuleBool", "true", "false", "true")]
	public void ConflictingValuesFollowTheirSectionsRule(string section, string key, string local, string distant, string expected)
	{
		EUserSettingsResult result;
		// Each side holds one section with one key, and the expected save is compared as exact
		// JSON text, so key order and number format matter.
		UserSettings merged = Merge("{\"" + section + "\":{\"" + key + "\":" + local + "}}", "{\"" + section + "\":{\"" + key + "\":" + distant + "}}", out result);

		Assert.Equal(EUserSettingsResult.Success, result);
		Assert.Equal("{\"" + section + "\":{\"" + key + "\":" + expected + "}}", merged.ToJson());
	}

	[Fact]
	public void SectionsOutsideTheEnumKeepTheirNamesAndKeysOnOneSideAreTaken()
	{
		EUserSettingsResult result;
		// Custom and custom are kept as separate sections, a key present only locally (b) or only
		// distantly (c, d) is kept, and a is taken from the distant side.
		UserSettings merged = Merge("{\"Custom\":{\"a\":1},\"Player\":{\"b\":true}}", "{\"Custom\":{\"a\":3,\"c\":\"x\"},\"custom\":{\"d\":2}}", out result);

		Assert.Equal(EUserSettingsResult.Success, result);
		Assert.Equal("{\"Custom\":{\"a\":3,\"c\":\"x\"},\"Player\":{\"b\":true},\"custom\":{\"d\":2}}", merged.ToJson());
	}

	[Fact]
	public void AnUnruledStringKeepsTheLocalValueAndReportsAConflict()
	{
		EUserSettingsResult result;
		UserSettings merged = Merge("{\"Player\":{\"name\":\"a\"}}", "{\"Player\":{\"name\":\"b\"}}", out result);

		// A string with no rule keeps the local value, yet the result reports Conflicting.
		Assert.Equal(EUserSettingsResult.Conflicting, result);
		Assert.Equal("{\"Player\":{\"name\":\"a\"}}", merged.ToJson());
	}
	#endregion

	#region Loader
	const string Bundles = "valbezo.authoring.dontLoadAssetBundle=false;valbezo.authoring.asset.bundle.size=12.5;"
		+ "valbezo.authoring.asset.bundle.name.1=ocean.unity3d;valbezo.authoring.asset.bundle.location.1=simple;valbezo.authoring.asset.bundle.weight.1=0.6;"
		+ "valbezo.authoring.asset.bundle.name.2=fish.unity3d;valbezo.authoring.asset.bundle.location.2=simple;valbezo.authoring.asset.bundle.weight.2=0.4;"
		+ "valbezo.downloader.simple.base.url=file://";

	string StartLoader(params string[] bundlesPresent)
	{
		string folder = Path.Combine(DataDir, "bundles");
		Directory.CreateDirectory(folder);
		foreach(string bundle in bundlesPresent)
			File.WriteAllText(Path.Combine(folder, bundle), "UnityRaw " + bundle);
		Environment.SetEnvironmentVariable("GAME_BUILDCONFIG", Bundles + folder);
		LoaderScene.Start();
		Frames(1);
		// The loader asks for confirmation before fetching anything.
		Assert.True(GameObject.Find("ConfirmDownloadPopup").activeInHierarchy);
		UICamera.SimulateClick(GameObject.Find("YesButton"));
		return folder;
	}

	static string Label(string name)
	{
		return GameObject.Find(name).GetComponent<UILabel>().text;
	}

	[Fact]
	public void TheLoaderFetchesItsBundlesShowsItsProgressAndLoadsTheFirstScene()
	{
		StartLoader("ocean.unity3d", "fish.unity3d");

		Frames(1);
		// After the first bundle the label shows 0.6 of 12.5 = 7.5 MB, then the full 12.5 MB after
		// the second.
		Assert.Equal("7.5 MB / 12.5 MB", Label("LoadingPercentLabel"));
		Frames(1);
		Assert.Equal("12.5 MB / 12.5 MB", Label("LoadingPercentLabel"));
		Assert.True(RunUntil(() => ActiveStage("SystemsInitialization") != null, 10), "the first scene was not loaded");
		Assert.Equal("Game", Application.loadedLevelName);
		// The loader object is gone once the first scene has loaded.
		Assert.Null(GameObject.Find("Loader"));
	}

	[Fact]
	public void AFailedFetchOffersARetryThatLoadsOnceTheBundleIsThere()
	{
		// Only the first bundle exists, so the second fetch fails.
		string folder = StartLoader("ocean.unity3d");
		Frames(3);
		Assert.True(GameObject.Find("RetryOrAbortPopup").activeInHierarchy);
		Assert.Equal("The download failed. Check your connection and try again.", Label("RetryOrAbortLabel"));

		// The missing bundle is written before Retry is clicked, so the retry finds it.
		File.WriteAllText(Path.Combine(folder, "fish.unity3d"), "UnityRaw fish");
		UICamera.SimulateClick(GameObject.Find("RetryButton"));

		Assert.True(RunUntil(() => Application.loadedLevelName == "Game", 10), "the first scene was not loaded after the retry");
	}
	#endregion

	#region Expansion downloader
	static void PauseAndResume()
	{
		// A pause and resume makes the downloader check again, and one frame lets it act on the
		// result.
		EngineHost.SendApplicationPause(true);
		EngineHost.SendApplicationPause(false);
		Frames(1);
	}

	[Fact]
	public void TheDownloaderFetchesUntilTheExpansionIsThereAndThenGoesOnAtOnce()
	{
		DownloaderScene.Start();
		// With no source set the downloader stays on screen.
		PauseAndResume();
		Assert.NotNull(GameObject.Find("Downloader"));

		string source = Path.Combine(DataDir, "expansion");
		Directory.CreateDirectory(source);
		File.WriteAllText(Path.Combine(source, "main.1.com.studio.example.game.obb"), "expansion");
		Environment.SetEnvironmentVariable("GAME_EXPANSION_SOURCE", source);
		// Two pause and resume cycles are needed before the Game level is loaded.
		PauseAndResume();
		PauseAndResume();
		Assert.Equal("Game", Application.loadedLevelName);

		// The next start finds the expansion in its folder.
		EngineHost.ResetWorld();
		// The singletons are reset but the expansion file stays, so the next start reaches Game
		// after one frame.
		ResetSingletons();
		DownloaderScene.Start();
		Frames(1);
		Assert.Equal("Game", Application.loadedLevelName);
	}
	#endregion

	[Fact]
	public void AWebPaymentGoesOutThroughExternalCall()
	{
		string log = Logged(() => Valbezo.Game.JavaScriptBridge.DoPayment("coins_100", 199, "EUR", "100 coins", "A bag of coins"));
		// The payment is expected as one ExternalCall log line with the arguments separated by
		// spaces and the price as the integer 199.
		Assert.Contains("ExternalCall doPayment coins_100 199 EUR 100 coins A bag of coins", log);
	}
}
