/*
 * Stand-in for the Google Play OBB downloader plug-in (GooglePlayDownloader): the expansion folder
 * is "obb" under GAME_DATA_DIR; the main OBB is a "main.*.obb" file there. FetchOBB does what the
 * phone's download does: it copies the main OBB of the folder GAME_EXPANSION_SOURCE into the
 * expansion folder, and Application.dataPath then names it (the mounted expansion). With no
 * GAME_EXPANSION_SOURCE, or no main OBB in it, nothing is fetched.
 */
using System;
using System.IO;
using UnityEngine;

public class GooglePlayDownloader
{
	public static string GetExpansionFilePath()
	{
		return Path.Combine(Application.persistentDataPath, "obb");
	}

	/// <summary>Path of the main expansion file in that folder, or null when absent.</summary>
	public static string GetMainOBBPath(string expansionFilePath)
	{
		if (expansionFilePath == null || !Directory.Exists(expansionFilePath))
		{
			return null;
		}
		string[] files = Directory.GetFiles(expansionFilePath, "main.*.obb");
		return files.Length > 0 ? files[0] : null;
	}

	public static void FetchOBB()
	{
		string source = GetMainOBBPath(Environment.GetEnvironmentVariable("GAME_EXPANSION_SOURCE"));
		if (source == null)
		{
			Debug.Log("[GooglePlayDownloader] FetchOBB: no main expansion file to fetch (GAME_EXPANSION_SOURCE)");
			return;
		}
		string expansionPath = GetExpansionFilePath();
		Directory.CreateDirectory(expansionPath);
		string target = Path.Combine(expansionPath, Path.GetFileName(source));
		File.Copy(source, target, true);
		Application.s_mountedExpansion = target;
		Debug.Log("[GooglePlayDownloader] FetchOBB: fetched and mounted " + target);
	}
}
