/*
 * Stand-in for the phone's Java plug-in com.valbezo.google.downloader.GoogleDownloaderPlugin: the
 * expansion (OBB) files, read from the folder "obb" under GAME_DATA_DIR (nothing is downloaded).
 */
using System.IO;
using UnityEngine;

namespace StubsAndroid
{
	[JavaClass("com.valbezo.google.downloader.GoogleDownloaderPlugin")]
	public class GoogleDownloaderPlugin
	{
		static readonly GoogleDownloaderPlugin s_instance = new GoogleDownloaderPlugin();

		public static GoogleDownloaderPlugin instance()
		{
			return s_instance;
		}

		/// <summary>URL of an asset bundle inside the expansion folder.</summary>
		public string getLocalPathToExpansionFile(string assetBundleName)
		{
			PluginLog.Call("GoogleDownloader", "getLocalPathToExpansionFile", assetBundleName);
			return "file://" + Path.Combine(Application.persistentDataPath, "obb", assetBundleName);
		}

		public void retryDownload()
		{
			PluginLog.Call("GoogleDownloader", "retryDownload");
		}
	}
}
