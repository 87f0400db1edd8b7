/*
 * The expansion downloader scene, the first scene of the phone build that ships an expansion file
 * (GAME_START_SCENE=Downloader): one object with AndroidGooglePlayDownloaderInitializer. The scene
 * list is the build's: 0 "Downloader", 1 the game scene (GameScene) under the name the build
 * configuration gives in valbezo.game.firstScene, which the initializer's Application.LoadLevel(1)
 * asks the host for.
 */
using UnityEngine;

public static class DownloaderScene
{
	public const string Name = "Downloader";

	/// <summary>Registers the build's scenes, then builds the downloader scene as the first one.</summary>
	public static void Start()
	{
		LoaderScene.StartAt(Name, Build);
	}

	public static void Build()
	{
		Scene.Make<AndroidGooglePlayDownloaderInitializer>(Name).gameObject.SetActive(true);
	}
}
