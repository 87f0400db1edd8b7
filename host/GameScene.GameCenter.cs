/*
 * The game center's part of the scene: DebugConsoleGameCenter (host only), which joins the debug
 * console once it exists and gives the scripts what only days of play give on a phone: the last
 * play day and the streak of days in a row, saved as the game saves them.
 */
using UnityEngine;
using Valbezo;

public static partial class GameScene
{
	static partial void BuildGameCenter();

	static partial void BuildGameCenter()
	{
		Active<DebugConsoleGameCenter>("DebugConsoleGameCenter");
	}
}

/// <summary>Host debug console module: the play days of the days-in-a-row achievement.</summary>
public class DebugConsoleGameCenter : HostConsoleModule
{
	public override string NameAsCategory { get { return "GameCenter"; } }

	/// <summary>PlayDays N: the game last played yesterday, on the N-th day in a row.</summary>
	public void PlayDays(object[] args)
	{
		UserSettingsSystem.CurrentSave.SetStoredValue(EEnvDict.E_PRODUCTION, "AchievementPlayTheGameSeveralDaysInARowLastDay", System.DateTime.Now.AddDays(-1).ToBinary());
		UserSettingsSystem.CurrentSave.SetStoredValue(EEnvDict.E_PRODUCTION, "AchievementPlayTheGameSeveralDaysInARowNumberOfDays", System.Convert.ToInt32(args[0]));
	}
}
