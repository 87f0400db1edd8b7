using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// The engine stand-in is one static world: tests run one at a time, each on a fresh world.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts on a fresh world: an empty data folder, no engine objects and no game
/// singletons left from another test.
/// </summary>
public abstract class EngineTest
{
	protected readonly string DataDir;

	protected EngineTest()
	{
		DataDir = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(DataDir);
		Environment.SetEnvironmentVariable("GAME_DATA_DIR", DataDir);
		EngineHost.ResetWorld();
		ResetSingletons();
		// A run left paused (continue offer, game over) would hold the effects of the next world.
		Valbezo.InGameStageHelper.Paused = false;
		// Statics the menus read, at their start values (a run may have left them off).
		KeyboardNavigation.EnableKeyboardMovements = true;
		KeyboardNavigation.EnableKeyboardValidate = true;
		KeyboardNavigation.EnableKeyboardBack = true;
		NotificationsManager.InputDisabled = false;
		ResetAudio();
	}

	/// <summary>The audio volumes are statics loaded once from the save: a new start loads them again.</summary>
	protected static void ResetAudio()
	{
		typeof(Valbezo.SystemAudio).GetField("_initialized", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
	}

	/// <summary>Clears the static instance fields of the game's classes (the singletons) and their static events.</summary>
	protected static void ResetSingletons()
	{
		foreach(Type type in typeof(StageBootStrap).Assembly.GetTypes().Where(t => !t.IsGenericTypeDefinition))
		{
			foreach(FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
			{
				if(!field.IsLiteral && !field.IsInitOnly && (IsSingleton(type, field) || typeof(Delegate).IsAssignableFrom(field.FieldType)))
					field.SetValue(null, null);
			}
		}
	}

	static bool IsSingleton(Type type, FieldInfo field)
	{
		return field.FieldType == type && field.Name.IndexOf("instance", StringComparison.OrdinalIgnoreCase) >= 0;
	}

	/// <summary>What the run writes to standard output (the engine's log).</summary>
	protected static string Logged(Action run)
	{
		TextWriter output = Console.Out;
		StringWriter log = new StringWriter();
		Console.SetOut(log);
		try { run(); }
		finally { Console.SetOut(output); }
		return log.ToString();
	}

	protected static void Frames(int count)
	{
		for(int i = 0; i < count; ++i)
			EngineHost.Frame();
	}

	/// <summary>Builds the game's scene as the host does and runs frames until the stage is active.</summary>
	protected static void BootUntil(string stage, int maxFrames = 3000)
	{
		GameScene.Build();
		Assert.True(RunUntil(() => ActiveStage(stage) != null, maxFrames), "stage " + stage + " never became active");
	}

	protected static bool RunUntil(Func<bool> condition, int maxFrames)
	{
		for(int i = 0; i < maxFrames; ++i)
		{
			if(condition())
				return true;
			EngineHost.Frame();
		}
		return condition();
	}

	protected static AbstractStage ActiveStage(string name)
	{
		return EngineHost.AllObjects.SelectMany(go => go.GetComponents<AbstractStage>())
			.FirstOrDefault(s => s.StageIsActive && (s.name == name || s.GetType().Name == name));
	}
}
