/*
 * Tests how the live variables combine three sources: the bundled JSON resource, a patch served by
 * a local test server, and the patch cached in PlayerPrefs. Serve writes the patch file and starts
 * the server on a free loopback port. It also points the game at that server through environment
 * variables, and BootSystems then starts the systems that make the request. WaitFor keeps running
 * frames with short sleeps, because the answer arrives off the main thread. Dispose stops the
 * server after each test.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using Valbezo;
using Xunit;

public class LiveVariablesTests : ConfigTest
{
	const string Motd = "Game.MessageOfTheDay";

	public override void Dispose()
	{
		// The server is stopped before the base cleanup, so no test leaves it listening.
		LiveVariablesServer.Stop();
		base.Dispose();
	}

	/// <summary>Serves a patch of that version changing the message of the day, on a free loopback port.</summary>
	void Serve(int version, string message)
	{
		string file = Path.Combine(DataDir, "patch.json");
		// The message is put into the JSON without escaping, so it must not contain quotes or
		// backslashes.
		File.WriteAllText(file, "{\"version\":" + version + ",\"patch\":{\"Game\":{\"MessageOfTheDay\":\"" + message + "\"}}}");
		// Port 0 lets the system choose a free port. The listener is stopped right away so the
		// test server can bind that port.
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		string url = "http://127.0.0.1:" + port;
		Environment.SetEnvironmentVariable("GAME_SERVER_URL", url);
		Environment.SetEnvironmentVariable("GAME_LIVEVARIABLES_PATCH", file);
		LiveVariablesServer.Start(url);
	}

	/// <summary>Runs frames until the condition holds, for at most five seconds (the server answers off the main thread).</summary>
	static bool WaitFor(Func<bool> condition)
	{
		Stopwatch watch = Stopwatch.StartNew();
		while(!condition() && watch.ElapsedMilliseconds < 5000)
		{
			Frames(1);
			System.Threading.Thread.Sleep(5);
		}
		// The condition is checked once more, so the result matches the last state even after the
		// five-second limit.
		return condition();
	}

	static string Message()
	{
		return LiveVariablesSystem.Current.GetVariable<string>(Motd);
	}

	static string BaseMessage()
	{
		TextAsset file = (TextAsset)Resources.Load("LiveVariables/LiveVariables.json");
		// Reads the value straight from the bundled resource, with no patch applied.
		return new LiveVariables(file.text).GetVariable<string>(Motd);
	}

	[Fact]
	public void AServerPatchChangesTheMessageOfTheDayAndTheCacheKeepsItWithTheServerOff()
	{
		Serve(3, "Patched");
		BootSystems();
		Assert.True(WaitFor(() => Message() == "Patched"));
		Assert.Equal(3, PlayerPrefs.GetInt("LiveVariablesVersion"));

		LiveVariablesServer.Stop();
		Environment.SetEnvironmentVariable("GAME_SERVER_URL", null);
		// After the restart the server is gone and its URL is cleared, so "Patched" can only come
		// from the cached patch.
		Restart();
		BootSystems();

		Assert.True(WaitFor(() => LiveVariablesSystem.Instance.LiveVariablesUpdated));
		Assert.Equal("Patched", Message());
		// A variable that the patch does not touch still keeps its bundled value of 20.
		Assert.Equal(20L, LiveVariablesSystem.Current.GetVariable<long>("Game.StartLivesNumber"));
	}

	[Theory]
	[InlineData(0, 3, "Patched")]
	[InlineData(5, 5, null)]
	public void OnlyANewerPatchVersionApplies(int heldVersion, int versionAfter, string expected)
	{
		// With version 0 stored, the served version 3 is newer and applies. With version 5 stored,
		// the served patch is not newer, so the version stays 5 and the bundled message remains.
		PlayerPrefs.SetInt("LiveVariablesVersion", heldVersion);
		PlayerPrefs.Save();
		Serve(3, "Patched");
		BootSystems();
		// Asked after the system's own request, so answered after it.
		int answered = -1;
		ValbezoWebService.Instance.ExecuteRequest(new LiveVariablesWebRequest(4201, heldVersion, false, (patch, version) => answered = version));

		Assert.True(WaitFor(() => answered >= 0 && Message() == (expected ?? BaseMessage())));
		Assert.Equal(versionAfter, answered);
		Assert.Equal(versionAfter, PlayerPrefs.GetInt("LiveVariablesVersion"));
	}

	[Theory]
	[InlineData("valbezo.livevariables.callserver=false")]
	[InlineData("valbezo.game.gameid=none")]
	[InlineData("")]
	public void TheCachedPatchAppliesWhenTheServerIsNotAsked(string setting)
	{
		PlayerPrefs.SetString("LiveVariablesPatch", "{\"Game\":{\"MessageOfTheDay\":\"Cached\"}}");
		PlayerPrefs.SetInt("LiveVariablesVersion", 2);
		PlayerPrefs.Save();
		// Each setting keeps the server from being asked, so only the cached version 2 patch can
		// supply "Cached".
		Environment.SetEnvironmentVariable("GAME_BUILDCONFIG", setting);

		BootSystems();

		Assert.True(WaitFor(() => Message() == "Cached"));
	}

	[Fact]
	public void WithoutAnyPatchTheBundledValuesApply()
	{
		BootSystems();
		Frames(2);

		// With no patch at all, the system never reports an update and every value comes from the
		// bundled file.
		Assert.False(LiveVariablesSystem.Instance.LiveVariablesUpdated);
		Assert.Equal(BaseMessage(), Message());
		Assert.Equal(30L, LiveVariablesSystem.Current.GetVariable<long>("Game.NumOfMinBetweenLifeGain"));
		// The level assets read whole and decimal JSON numbers through the float adapter.
		UnityLiveVariableFloat bronze = new UnityLiveVariableFloat();
		Scene.Set(bronze, "_liveVariableKey", "Game.Levels.Level0.Bronze");
		UnityLiveVariableFloat life = new UnityLiveVariableFloat();
		Scene.Set(life, "_liveVariableKey", "Game.Levels.Level0.LifeStart");
		// Both level values are read as floats through the adapter: 300 for the bronze threshold
		// and 60 for the starting life.
		Assert.Equal(300f, bronze.GetValue());
		Assert.Equal(60f, life.GetValue());
	}
}
