/*
 * Stand-in for UnityEngine.Application and AsyncOperation of the Unity 4 engine. The player runs
 * as the phone build (platform Android); persistentDataPath is the data folder (env GAME_DATA_DIR,
 * default ./gamedata); dataPath is the program's folder, or the main expansion file once the
 * downloader stand-in has fetched it. LoadLevel asks EngineHost to build a registered scene after
 * the frame; Quit raises a flag the host reads; OpenURL and ExternalCall are logged.
 */
using System;
using System.IO;

namespace UnityEngine
{
	public class AsyncOperation : YieldInstruction
	{
		internal bool _isDone;
		internal float _progress;

		public bool isDone
		{
			get { return _isDone; }
		}

		public float progress
		{
			get { return _progress; }
		}

		public int priority { get; set; }

		public bool allowSceneActivation { get; set; } = true;

		internal void Complete()
		{
			_progress = 1f;
			_isDone = true;
		}
	}

	public sealed class Application
	{
		#region State
		internal static bool s_quitRequested;
		internal static string s_mountedExpansion;
		static string s_loadedLevelName = "";
		static int s_pendingLevel = -1;
		static AsyncOperation s_pendingOperation;

		internal static void Reset()
		{
			s_quitRequested = false;
			s_mountedExpansion = null;
			s_loadedLevelName = "";
			s_pendingLevel = -1;
			s_pendingOperation = null;
			targetFrameRate = -1;
			runInBackground = false;
		}
		#endregion

		#region Platform
		public static RuntimePlatform platform
		{
			get { return RuntimePlatform.Android; }
		}

		public static bool isPlaying
		{
			get { return true; }
		}

		/// <summary>The writable folder kept between runs: env GAME_DATA_DIR, default ./gamedata.</summary>
		public static string persistentDataPath
		{
			get
			{
				string path = DataDirectory;
				Directory.CreateDirectory(path);
				return path;
			}
		}

		internal static string DataDirectory
		{
			get
			{
				string path = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
				if(string.IsNullOrEmpty(path))
					path = "gamedata";
				return Path.GetFullPath(path);
			}
		}

		/// <summary>The program's folder, or the mounted main expansion file.</summary>
		public static string dataPath
		{
			get { return s_mountedExpansion ?? AppContext.BaseDirectory.TrimEnd('/', '\\'); }
		}

		public static string version
		{
			get { return "1.0"; }
		}

		public static int targetFrameRate { get; set; } = -1;

		public static bool runInBackground { get; set; }
		#endregion

		#region Calls out
		public static void Quit()
		{
			s_quitRequested = true;
		}

		public static void OpenURL(string url)
		{
			Debug.Log("[Application] OpenURL " + url);
		}

		public static void ExternalCall(string functionName, params object[] args)
		{
			Debug.Log("[Application] ExternalCall " + functionName + " " + string.Join(" ", Array.ConvertAll(args ?? new object[0], a => a == null ? "null" : a.ToString())));
		}
		#endregion

		#region Levels
		public static string loadedLevelName
		{
			get { return s_loadedLevelName; }
		}

		public static bool isLoadingLevel
		{
			get { return s_pendingLevel >= 0; }
		}

		public static void LoadLevel(string name)
		{
			RequestLoad(LevelIndex(name));
		}

		public static void LoadLevel(int index)
		{
			RequestLoad(LevelIndex(index));
		}

		public static AsyncOperation LoadLevelAsync(string levelName)
		{
			return RequestLoad(LevelIndex(levelName));
		}

		public static AsyncOperation LoadLevelAsync(int index)
		{
			return RequestLoad(LevelIndex(index));
		}

		static int LevelIndex(string name)
		{
			int index = EngineHost.SceneIndex(name);
			if(index < 0)
				Debug.LogError("Level '" + name + "' (-1) couldn't be loaded because it has not been added to the build settings.");
			return index;
		}

		static int LevelIndex(int index)
		{
			if(EngineHost.SceneName(index) == null)
			{
				Debug.LogError("Level '' (" + index + ") couldn't be loaded because it has not been added to the build settings.");
				return -1;
			}
			return index;
		}

		static AsyncOperation RequestLoad(int index)
		{
			if(index < 0)
				return null;
			s_pendingLevel = index;
			s_pendingOperation = new AsyncOperation();
			return s_pendingOperation;
		}

		/// <summary>At the end of the frame: the requested scene replaces the current one.</summary>
		internal static void ApplyPendingLoad()
		{
			if(s_pendingLevel < 0)
				return;
			AsyncOperation operation = s_pendingOperation;
			if(!operation.allowSceneActivation)
			{
				operation._progress = 0.9f;
				return;
			}
			int index = s_pendingLevel;
			s_pendingLevel = -1;
			s_pendingOperation = null;
			s_loadedLevelName = EngineHost.SceneName(index);
			EngineHost.LoadScene(index);
			operation.Complete();
		}
		#endregion
	}
}
