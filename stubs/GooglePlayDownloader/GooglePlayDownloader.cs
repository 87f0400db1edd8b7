/*
 * Stand-in for the Google Play OBB downloader plug-in (GooglePlayDownloader): the expansion folder
 * is "obb" under GAME_DATA_DIR; the main OBB is a "main.*.obb" file there; nothing is downloaded.
 */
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
		Debug.Log("[GooglePlayDownloader] FetchOBB: no download in this build");
	}
}
