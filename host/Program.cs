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
		// The live-variables server stand-in serves the run's patch at GAME_SERVER_URL.
		string serverUrl = Environment.GetEnvironmentVariable("GAME_SERVER_URL");
		bool serve = !string.IsNullOrEmpty(serverUrl) && !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("GAME_LIVEVARIABLES_PATCH"));
		if(serve)
			LiveVariablesServer.Start(serverUrl);
		// GAME_START_SCENE=Loader starts with the loader scene, as the phone build does; Downloader
		// with the expansion downloader scene, as the phone build that ships an expansion file does.
		string startScene = Environment.GetEnvironmentVariable("GAME_START_SCENE");
		if(startScene == LoaderScene.Name)
			LoaderScene.Start();
		else if(startScene == DownloaderScene.Name)
			DownloaderScene.Start();
		else
			GameScene.Build();
		int result = new ScriptRunner(Console.Out).Run(script);
		EngineHost.Shutdown();
		if(serve)
			LiveVariablesServer.Stop();
		return result;
	}
}
