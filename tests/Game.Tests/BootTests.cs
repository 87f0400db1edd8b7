/*
 * Drives the game's boot, age gate, notification options, analytics list, get-more-games service
 * and debug console through the engine test base. Most tests either boot the scene up to a named
 * stage with BootUntil and then click through its screens, or initialize single singletons by hand
 * and check their state. The environment variables GAME_COUNTRY and GAME_SERVER_URL are
 * process-wide, so Dispose clears them and stops the local get-more-games server after every test.
 * The helpers step frames around clicks, poll for asynchronous web results and read values back
 * from the current save.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using StubsAndroid;
using UnityEngine;
using Valbezo;
using Xunit;

/// <summary>A console module that keeps the arguments of its last command.</summary>
public class ProbeConsoleModule : MonoBehaviour, IDebugConsoleModule
{
	/// <summary>
	/// Arguments of the most recent Echo call, left null until Echo has run.
	/// </summary>
	public object[] Last;
	public string NameAsCategory { get { return "Probe"; } }
	public bool RelevantAsCategory() { return true; }
	public List<string> GetCommands() { return new List<string>(); }
	public void Echo(object[] args) { Last = args; }
	/// <summary>
	/// Always throws, so the console test can check that a command which fails is still reported as
	/// known.
	/// </summary>
	public void Fail(object[] args) { throw new InvalidOperationException("probe"); }
}

public class BootTests : EngineTest, IDisposable
{
	/// <summary>
	/// xUnit calls Dispose after each test, so a country or server URL set by one test does not
	/// leak into the next.
	/// </summary>
	public void Dispose()
	{
		Environment.SetEnvironmentVariable("GAME_COUNTRY", null);
		Environment.SetEnvironmentVariable("GAME_SERVER_URL", null);
		GetMoreGamesServer.Stop();
	}

	/// <summary>
	/// Searches the scene on every read, so it is null until a DebugConsole has been created.
	/// </summary>
	static DebugConsole TheConsole { get { return UnityEngine.Object.FindObjectOfType<DebugConsole>(); } }

	/// <summary>Clicks the active object of that name once its screen has taken input.</summary>
	static void Click(string name)
	{
		Frames(60);
		// Only objects active in the hierarchy count; when several share the name, the first one
		// in AllObjects is clicked.
		GameObject target = EngineHost.AllObjects.FirstOrDefault(go => go.activeInHierarchy && go.name == name);
		Assert.NotNull(target);
		UICamera.SimulateClick(target);
		// The two extra frames let the click's handlers run before the caller asserts on their
		// effects.
		Frames(2);
	}

	/// <summary>Runs frames until the condition holds, for up to 10 s of real time (web requests).</summary>
	static bool SpinUntil(Func<bool> condition)
	{
		// Each poll advances one frame before testing, and the 10000 ms timeout makes it return
		// false, so callers wrap it in Assert.True.
		return SpinWait.SpinUntil(() => { Frames(1); return condition(); }, 10000);
	}

	static int Stored(string key)
	{
		int value;
		// Reads only the E_PRODUCTION section, and passes the key as the failure message so a
		// missing key names itself.
		Assert.True(UserSettingsSystem.CurrentSave.GetStoredValue(EEnvDict.E_PRODUCTION, key, out value), key);
		return value;
	}

	static List<string> AnalyticsRows()
	{
		// Returns the text of every label under the analytics stage, empty ones included.
		return GameScene.AnalyticsEvents.GetComponentsInChildren<UILabel>().Select(l => l.text).ToList();
	}

	#region Jobs
	[Fact]
	public void BootRunsEveryStepOnceThenEntersTheNextStage()
	{
		string log = Logged(() => BootUntil("MainGameflow"));

		string[] steps = { "InitializePlatformBridge", "InitializeNotifications", "InitializeUserSettings", "InitializeLiveVariables",
			"InitializeAudio", "InitializeCOPPA", "InitializeAds", "InitializePushNotifications", "InitializeLocalNotifications",
			"InitializeAnalytics", "InitializeGetMoreGames", "InitializeRateThisApp", "InitializeGameCenter", "InitializeDistantSave",
			"InitializeFacebook", "InitializeShop", "InitializeFabZat", "InitializeGooglePlus", "Displaying loading stage!",
			"Initialize next stages!", "Initialize Debug console!" };
		// Each search starts at the previous match, so the steps must appear in the log in this
		// exact order.
		int at = 0;
		foreach(string step in steps)
		{
			at = log.IndexOf("[SystemsInitializationStage] " + step, at);
			Assert.True(at >= 0, step);
		}
		// The GCM registration call must happen exactly once during the whole boot.
		Assert.Single(Regex.Matches(log, Regex.Escape("[GCM] JNI call register")));
		Assert.False(GameScene.Systems.StageIsActive);
		Assert.NotNull(TheConsole);
	}

	[Fact]
	public void AgeGateOnAUsCountryAsksOnceAndRemembersTheAnswer()
	{
		Environment.SetEnvironmentVariable("GAME_COUNTRY", "en_US");
		GameScene.Build();
		Assert.True(RunUntil(() => NotificationsManager.CurrentPopup is COPPAPopup, 50));
		// Answers No to the age question.
		UICamera.SimulateClick(NotificationsManager.CurrentPopup.transform.Find("COPPANo").gameObject);
		Assert.True(RunUntil(() => ActiveStage("MainGameflow") != null, 3000));
		Assert.False(LegalTermsSystem.Instance.AgeCriteriaMet);

		// Shutting down, resetting the world and the singletons simulates a restart while the
		// stored answer survives, so the second boot shows no popup.
		EngineHost.Shutdown();
		EngineHost.ResetWorld();
		ResetSingletons();
		BootUntil("MainGameflow");
		Assert.False(NotificationsManager.DisplayingPopup);
		Assert.False(LegalTermsSystem.Instance.AgeCriteriaMet);
	}

	[Fact]
	public void PushNotificationsToggleOffAndOnInTheOptions()
	{
		BootUntil("HUDTitleStage");
		Click("OptionsButton");
		GoogleCloudMessagingPlugin gcm = GoogleCloudMessagingPlugin.instance();
		Assert.True(gcm.isRegistered());

		Click("NotificationsOffButton");
		// The OR fails if either the setting or the GCM registration is still on.
		Assert.False(SystemPushNotification.Instance.PushNotificationsAreEnabled || gcm.isRegistered());
		Click("NotificationsOnButton");
		Assert.True(SystemPushNotification.Instance.PushNotificationsAreEnabled && gcm.isRegistered());
	}

	[Fact]
	public void AnAnalyticsEventLoggedByTheGameShowsInTheInternalList()
	{
		BootUntil("HUDTitleStage");
		Click("GetMoreGamesButton");
		TheConsole.Execute("ToggleAnalyticsEvents");
		Frames(30);

		Assert.True(GameScene.AnalyticsEvents.StageIsActive);
		Assert.Contains(AnalyticsRows(), row => row.StartsWith("ads_display_get_more_game "));
	}

	[Fact]
	public void GetMoreGamesOpens()
	{
		BootUntil("HUDTitleStage");
		// Compares against the count before the click, so displays during boot do not matter.
		int shown = GetMoreGamesPlugin.instance().DisplayCount;
		Click("GetMoreGamesButton");
		Assert.Equal(shown + 1, GetMoreGamesPlugin.instance().DisplayCount);
	}

	[Fact]
	public void ConsoleCommandSetsTheSavedLevelProgress()
	{
		BootUntil("MainGameflow");
		Assert.True(TheConsole.Execute("SetProgression 2 3"));
		// SetProgression 2 3 gives levels 0 and 1 four pieces each, level 2 three pieces and level
		// 3 none.
		Assert.Equal(new[] { 4, 4, 3, 0 }, Enumerable.Range(0, 4).Select(i => Stored("level" + i + "NumberOfPiecesCollected")));
		int pastTheLast;
		// No key is written for the index one past the last level.
		Assert.False(UserSettingsSystem.CurrentSave.GetStoredValue(EEnvDict.E_PRODUCTION,
			"level" + InGameStageOceanRun.Instance.TotalNumberOfLevels + "NumberOfPiecesCollected", out pastTheLast));
	}

	[Fact]
	public void GetMoreGamesServiceListsTheOtherGamesAndThePlayedOnes()
	{
		// Port 0 lets the system pick a free port; the listener is stopped so the server can bind
		// it.
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		string url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		Environment.SetEnvironmentVariable("GAME_SERVER_URL", url);
		// 4201 is expected back as the played game, and 4202 and 4203 as the other games with
		// links of the form url/games/id.
		GetMoreGamesServer.Start(url, "4201", "4202", "4203");
		PlatformBridge.Instance.Initialize(() => { });
		ValbezoGetMoreGames service = ValbezoGetMoreGames.Instance;

		bool updated = false;
		List<string> played = null;
		List<BeanGetMoreGames> games = null;
		// The two reads start only after the update reports success.
		service.UpdatePlayerGamesServiceCall(ok => updated = ok);
		Assert.True(SpinUntil(() => updated));
		service.GetPlayedGamesServiceCall(list => played = list);
		service.GetMoreGamesServiceCall(list => games = list);
		Assert.True(SpinUntil(() => played != null && games != null));
		Assert.Equal(new[] { "4201" }, played);
		Assert.Equal(new[] { "4202", "4203" }, games.Select(g => g.GameID));
		Assert.Equal(url + "/games/4202", games[0].Link);
	}
	#endregion

	#region Rules
	[Theory]
	[InlineData("en_US", false)]
	[InlineData("en_GB", true)]
	public void AgeGateAppliesOnlyToUsCountriesAndItsAnswerIsWrittenOnce(string country, bool met)
	{
		Environment.SetEnvironmentVariable("GAME_COUNTRY", country);
		PlatformBridge.Instance.Initialize(() => { });
		LegalTermsSystem.Instance.Initialize(() => { });
		// en_GB gets the age criterion set at initialization, en_US leaves it unset.
		Assert.Equal(met, LegalTermsSystem.Instance.IsAgeCriteriaSet);

		LegalTermsSystem.Instance.AgeCriteriaMet = false;
		// For en_US the first write, false, sticks and the later true is ignored; for en_GB both
		// writes are ignored and it stays true.
		LegalTermsSystem.Instance.AgeCriteriaMet = true;
		Assert.Equal(met, LegalTermsSystem.Instance.AgeCriteriaMet);
	}

	[Fact]
	public void PushStartsFromTheStoredChoiceAndLocalOffClearsTheScheduledOnes()
	{
		PlatformBridge.Instance.Initialize(() => { });
		// The choice is stored before Initialize so that Initialize starts from it.
		UserSettingsSystem.CurrentSave.SetStoredValue(EEnvDict.Options, "EnablePushNotifications", false);
		SystemPushNotification.Instance.Initialize(() => { });
		Assert.False(SystemPushNotification.Instance.PushNotificationsAreEnabled || GoogleCloudMessagingPlugin.instance().isRegistered());

		LocalNotification local = LocalNotification.Instance;
		local.Initialize(() => { });
		local.CreateNotification("lives", "Your lives are back", DateTime.Now.AddHours(1), "icon", "sound");
		Assert.Single(LocalNotificationPlugin.instance().Notifications);
		// Turning local notifications off removes the scheduled one and stores false under
		// Options.
		local.LocalNotificationsAreEnabled = false;
		Assert.Empty(LocalNotificationPlugin.instance().Notifications);
		bool stored;
		Assert.True(UserSettingsSystem.CurrentSave.GetStoredValue(EEnvDict.Options, "EnableLocalNotifications", out stored) && !stored);
	}

	[Fact]
	public void AnalyticsListFiltersProgressEventsAndHidesOnTheSameToggle()
	{
		BootUntil("MainGameflow");
		foreach(string name in new[] { "progress_finish_level_1", "level_started", "progress_skip_tutorials" })
			Analytics.instance.LogEvent(name, new Dictionary<string, string>());

		// Two of the three events carry the progress_ prefix and should be the only rows shown.
		TheConsole.Execute("ToggleAnalyticsProgressEvents");
		Frames(30);
		// Empty labels are dropped before comparing.
		Assert.Equal(new[] { "progress_finish_level_1", "progress_skip_tutorials" }, AnalyticsRows().Where(r => r.Length > 0));
		// The first toggle shows the full list, the second hides the stage again.
		TheConsole.Execute("ToggleAnalyticsEvents");
		Assert.Contains("level_started", AnalyticsRows());
		TheConsole.Execute("ToggleAnalyticsEvents");
		Frames(30);
		Assert.False(GameScene.AnalyticsEvents.StageIsActive);
	}

	[Theory]
	[InlineData("Echo 12 1.5 word -3", true)]
	[InlineData("Probe.Echo", true)]
	[InlineData("Probe.Fail", true)]
	[InlineData("MockupCheats.DoNothing", true)]
	[InlineData("Utils.ShowFPS", true)]
	[InlineData("Utils.Echo 1", false)]
	[InlineData("Nope 1", false)]
	public void ConsoleRunsACommandOfItsModulesWithParsedArguments(string line, bool known)
	{
		// The modules are added while the console is inactive and it is activated last.
		DebugConsole console = Scene.Make<DebugConsole>("Console");
		ProbeConsoleModule probe = console.gameObject.AddComponent<ProbeConsoleModule>();
		console.gameObject.AddComponent<DebugConsoleUtils>();
		console.gameObject.AddComponent<DebugConsoleMockupCheats>();
		console.gameObject.SetActive(true);

		// An unqualified Echo resolves to the probe module, while Utils.Echo fails because that
		// module has no Echo and Nope matches nothing.
		Assert.Equal(known, console.Execute(line));
		if(line.StartsWith("Echo"))
			Assert.Equal(new object[] { 12L, 1.5, "word", -3L }, probe.Last);
	}
	#endregion
}
