/*
 * The start: does the engine's part. It builds the objects of the game's scene in code, the way the
 * engine would load them (GameScene), starts StageBootStrap and runs frames, reading one command a
 * line from the script named on the command line, or from standard input.
 */
using System;
using System.IO;
using UnityEngine;

public static class Program
{
	public static int Main(string[] args)
	{
		TextReader script = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
		GameScene.Build();
		int result = new ScriptRunner(Console.Out).Run(script);
		EngineHost.Shutdown();
		return result;
	}
}
