/*
 * Stands in for the phone build's Google Play Games services plug-in, the Java class
 * com.valbezo.googleplaygameservice.GooglePlayGameServicePlugin (a singleton reached through the
 * static instance()). It signs the player in (name from GAME_PLAYER_NAME, default "Player"),
 * unlocks achievements, keeps the best submitted score per leaderboard, and reads leaderboard
 * pages that mix the player's scores with the other players of the JSON file named by
 * GAME_LEADERBOARD_PLAYERS, [{"name", "friend", "scores": {"<board id>": score}}] (none when
 * unset): friends, and players of the same country who show in the world populations. A player
 * shows on the boards of its scores. Scores and unlocked achievements are kept in
 * googleplaygames.json in the data folder (GAME_DATA_DIR, default ./gamedata). The platform's own
 * screens are only logged. It answers the game as the phone does, with a message to the
 * GameObject "ValbezoGooglePlayServiceAndroidManager": OnSignIn(status), OnSubmitRanking(status)
 * and OnReadRanking("status/requestId"), status "success" or "errorNotSignedIn".
 * The cloud-save methods of the same Java class are in GooglePlayGameServicePlugin.Cloud.cs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace StubsAndroid
{
	[JavaClass("com.valbezo.googleplaygameservice.GooglePlayGameServicePlugin")]
	public partial class GooglePlayGameServicePlugin
	{
		private const string _managerName = "ValbezoGooglePlayServiceAndroidManager";
		private const string _fileName = "googleplaygames.json";

		private class OtherPlayer
		{
			public string name { get; set; }
			public bool friend { get; set; }
			public Dictionary<string, long> scores { get; set; } = new Dictionary<string, long>();
		}

		private class Row
		{
			public string name;
			public long score;
			public string linkType;
		}

		private class Page
		{
			public List<Row> rows = new List<Row>();
			public List<int> ranks = new List<int>();
			public int total;
		}

		private class SavedState
		{
			public Dictionary<string, long> scores { get; set; } = new Dictionary<string, long>();
			public List<string> achievements { get; set; } = new List<string>();
		}

		private static GooglePlayGameServicePlugin _instance = null;

		private bool _signedIn = false;
		private string _filePath;
		private SavedState _state;
		private List<OtherPlayer> _otherPlayers;
		private Dictionary<int, Page> _pages = new Dictionary<int, Page>();

		/// <summary>
		/// One plug-in per data folder: a run (or test) on another folder starts signed out, on that
		/// folder's file.
		/// </summary>
		public static GooglePlayGameServicePlugin instance()
		{
			if (_instance == null || _instance._filePath != FilePath)
			{
				_instance = new GooglePlayGameServicePlugin();
			}
			return _instance;
		}

		private GooglePlayGameServicePlugin()
		{
			_filePath = FilePath;
			_state = Load(_filePath);
			string playersPath = Environment.GetEnvironmentVariable("GAME_LEADERBOARD_PLAYERS");
			_otherPlayers = string.IsNullOrEmpty(playersPath) ? new List<OtherPlayer>() : JsonSerializer.Deserialize<List<OtherPlayer>>(File.ReadAllText(playersPath));
		}

		#region Sign in
		public bool isSignedIn()
		{
			return _signedIn;
		}

		public void signIn()
		{
			_signedIn = true;
			Log("signed in as " + getPlayerName());
			Unity.SendMessage(_managerName, "OnSignIn", "success");
		}

		public void signOut()
		{
			_signedIn = false;
			Log("signed out");
		}

		public string getPlayerName()
		{
			string name = Environment.GetEnvironmentVariable("GAME_PLAYER_NAME");
			return string.IsNullOrEmpty(name) ? "Player" : name;
		}
		#endregion

		#region Achievements
		public void unlockAchievement(string achievementId)
		{
			if (!_signedIn)
			{
				Log("unlockAchievement " + achievementId + " ignored: not signed in");
				return;
			}
			if (_state.achievements.Contains(achievementId))
			{
				Log("achievement " + achievementId + " already unlocked");
				return;
			}
			_state.achievements.Add(achievementId);
			Save();
			Log("achievement unlocked: " + achievementId);
		}
		#endregion

		#region Leaderboards
		public void submitRanking(string leaderboardId, long score)
		{
			if (!_signedIn)
			{
				Unity.SendMessage(_managerName, "OnSubmitRanking", "errorNotSignedIn");
				return;
			}
			long best;
			if (!_state.scores.TryGetValue(leaderboardId, out best) || score > best)
			{
				_state.scores[leaderboardId] = score;
				Save();
			}
			Log("score " + score + " submitted to " + leaderboardId + " (best " + _state.scores[leaderboardId] + ")");
			Unity.SendMessage(_managerName, "OnSubmitRanking", "success");
		}

		/// <summary>
		/// span: All, Day, Week or Month (the scores have no date, so every span gives the same
		/// rows); collection: FriendsAroundMe, FriendsTop, WorldAroundMe or WorldTop.
		/// </summary>
		public void readRanking(int requestId, string leaderboardId, string span, string collection, int maxResults, bool forceReload)
		{
			Page page = new Page();
			_pages[requestId] = page;
			if (!_signedIn)
			{
				Unity.SendMessage(_managerName, "OnReadRanking", "errorNotSignedIn/" + requestId);
				return;
			}

			bool friendsOnly = collection.StartsWith("Friends", StringComparison.Ordinal);
			bool aroundMe = collection.EndsWith("AroundMe", StringComparison.Ordinal);
			List<Row> rows = BoardRows(leaderboardId, friendsOnly);
			page.total = rows.Count;
			int start = 0;
			int meIndex = rows.FindIndex(r => r.linkType == "me");
			if (aroundMe && meIndex >= 0)
			{
				start = Math.Max(0, Math.Min(meIndex - maxResults / 2, rows.Count - maxResults));
			}
			for (int i = start; i < rows.Count && i < start + maxResults; i++)
			{
				page.rows.Add(rows[i]);
				page.ranks.Add(i + 1);
			}
			Log("readRanking " + requestId + " " + leaderboardId + " " + collection + "/" + span + ": " + page.rows.Count + " rows");
			Unity.SendMessage(_managerName, "OnReadRanking", "success/" + requestId);
		}

		/// <summary>
		/// "rows in the page|rows on the board".
		/// </summary>
		public string getRankingReaderPageData(int requestId, string separator)
		{
			Page page;
			if (!_pages.TryGetValue(requestId, out page))
			{
				return "0" + separator + "0";
			}
			return page.rows.Count + separator + page.total;
		}

		/// <summary>
		/// "rank|displayRank|username|rating|linkType|imageUri", linkType me, friend or other.
		/// </summary>
		public string getRankingReaderRow(int requestId, int index, string separator)
		{
			Page page = _pages[requestId];
			Row row = page.rows[index];
			int rank = page.ranks[index];
			return string.Join(separator, rank.ToString(), rank.ToString(), row.name, row.score.ToString(), row.linkType, string.Empty);
		}

		public void disposeRankingReaderPage(int requestId)
		{
			_pages.Remove(requestId);
		}

		private List<Row> BoardRows(string leaderboardId, bool friendsOnly)
		{
			List<Row> rows = new List<Row>();
			long myScore;
			if (_state.scores.TryGetValue(leaderboardId, out myScore))
			{
				rows.Add(new Row { name = getPlayerName(), score = myScore, linkType = "me" });
			}
			foreach (OtherPlayer player in _otherPlayers)
			{
				long score;
				if (player.scores.TryGetValue(leaderboardId, out score) && (!friendsOnly || player.friend))
				{
					rows.Add(new Row { name = player.name, score = score, linkType = player.friend ? "friend" : "other" });
				}
			}
			// Stable sort: the player stays before other players of the same score.
			return rows.OrderByDescending(r => r.score).ToList();
		}
		#endregion

		#region Platform screens
		public void showAchievementsUI()
		{
			Log("showAchievementsUI: " + _state.achievements.Count + " achievements unlocked: " + string.Join(", ", _state.achievements));
		}

		public void showAllLeaderboardsUI()
		{
			Log("showAllLeaderboardsUI: " + string.Join(", ", _state.scores.Select(kv => kv.Key + "=" + kv.Value)));
		}

		public void showLeaderboardsUI(string leaderboardId)
		{
			long score;
			Log("showLeaderboardsUI " + leaderboardId + ": " + (_state.scores.TryGetValue(leaderboardId, out score) ? score.ToString() : "no score"));
		}
		#endregion

		#region Data file
		private static string FilePath
		{
			get { return Path.Combine(UnityEngine.Application.DataDirectory, _fileName); }
		}

		private static SavedState Load(string path)
		{
			if (!File.Exists(path))
			{
				return new SavedState();
			}
			return JsonSerializer.Deserialize<SavedState>(File.ReadAllText(path)) ?? new SavedState();
		}

		private void Save()
		{
			Directory.CreateDirectory(Path.GetDirectoryName(_filePath));
			File.WriteAllText(_filePath, JsonSerializer.Serialize(_state, new JsonSerializerOptions { WriteIndented = true }));
		}
		#endregion

		private static void Log(string message)
		{
			UnityEngine.Debug.Log("[Plugin GooglePlayGameService] " + message);
		}
	}
}
