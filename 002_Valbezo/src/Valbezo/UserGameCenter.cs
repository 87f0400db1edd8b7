/*
 * The game center front the game talks to: sign-in, achievements, leaderboards and the platform's
 * own screens. It drives the Google Play Games back end where its plug-in is enabled, else the
 * debug back end, and answers feature questions from the interfaces the back end implements.
 * Achievement and leaderboard ids must be among those the configuration handed to Initialize.
 */
using System;
using System.Collections.Generic;

namespace Valbezo
{
	public class UserGameCenter
	{
		#region Singleton
		private static UserGameCenter _instance = null;
		/// <summary>
		/// The instance is built on first access, and its constructor picks the back end then.
		/// _driver is never reassigned, so that choice holds for the rest of the session.
		/// </summary>
		public static UserGameCenter Instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = new UserGameCenter();
				}
				return _instance;
			}
		}
		#endregion

		#region Data
		public static event Action onShowExternalAchievementUI;
		public static event Action onShowExternalLeaderboardsUI;

		private IUserGameCenter _driver;
		private EGameCenter _current;
		/// <summary>
		/// Stays null until Initialize runs. While it is null, the id checks in UnlockAchievements
		/// and SubmitRanking are skipped and ShowAllLeaderboardsUI passes a null leaderboard id.
		/// </summary>
		private IUserGameCenterConfig _config = null;
		/// <summary>
		/// Achievements unlocked this session, for back ends that cannot read them back.
		/// </summary>
		private HashSet<string> _unlockedAchievements = new HashSet<string>();
		/// <summary>
		/// Reads waiting for the running one, for back ends that take one read at a time.
		/// </summary>
		private Queue<Action> _pendingReads = new Queue<Action>();
		/// <summary>
		/// True only while a read is out on a back end whose RankingReaderCanHandleMultipleRequests
		/// is false. While it is true, new reads wait in _pendingReads.
		/// </summary>
		private bool _readRunning = false;

		public EGameCenter Current
		{
			get { return _current; }
		}
		#endregion

		private UserGameCenter()
		{
			if (PlatformBridge.Instance.IsPluginEnabled("com.valbezo.googleplaygameservice"))
			{
				_driver = new UserGameCenterGooglePlayServiceAndroid();
				_current = EGameCenter.GoogleGameServices;
			}
			else
			{
				_driver = new UserGameCenterDebug(EGameCenter.DebugGameCenter);
				_current = EGameCenter.DebugGameCenter;
			}
			ValbezoDebug.Log("[UserGameCenter] Using " + _current);
		}

		#region Initialization
		public void Initialize(IUserGameCenterConfig config, Action<EUserGameCenterResult> completionCallback)
		{
			_config = config;
			// The configuration is stored before the back end starts. When the result is above
			// None and the back end can read achievements, they are read before the caller hears
			// back, so IsAchievementUnlocked already reflects the back end. The caller always gets
			// the initialization result; the read's own result is dropped.
			_driver.Initialize((EUserGameCenterResult result) =>
			{
				IUserAchievementsReader reader = _driver as IUserAchievementsReader;
				if (result > EUserGameCenterResult.None && reader != null)
				{
					reader.ReadAchievements((EUserGameCenterResult readResult) => Complete(completionCallback, result));
				}
				else
				{
					Complete(completionCallback, result);
				}
			});
		}

		public bool HasFeature(EUserGameCenterFeatures feature)
		{
			switch (feature)
			{
				case EUserGameCenterFeatures.GameCenter:
					// The constructor always assigns _driver, so this case is true after
					// construction.
					return _driver != null;
				case EUserGameCenterFeatures.AchievementsWriter:
					return _driver is IUserAchievementWriter;
				case EUserGameCenterFeatures.LeaderboardsWriter:
					return _driver is IUserRankingWriter;
				case EUserGameCenterFeatures.AchievementsReader:
					return _driver is IUserAchievementsReader;
				case EUserGameCenterFeatures.LeaderboardsReader:
					return _driver is IUserRankingReader;
				case EUserGameCenterFeatures.AchievementsSystemUI:
					return _driver is IUserAchievementsExternalUI;
				case EUserGameCenterFeatures.LeaderboardsSystemUI:
				case EUserGameCenterFeatures.OnlyOneLeaderboardSystemUI:
					return _driver is IUserLeaderboardsExternalUI;
				case EUserGameCenterFeatures.GameCenterSystemUI:
					return _driver is IUserGameCenterExternalUI;
				default:
					// No back end pages beyond the first read (LeaderboardsReaderGetMore).
					return false;
			}
		}
		#endregion

		#region Sign in
		public bool IsSignedIn()
		{
			return _driver.IsSignedIn();
		}

		public bool CanSignInOrOut()
		{
			return _driver is IUserSignIn;
		}

		public void SignIn(Action<EUserGameCenterResult> completionCallback)
		{
			IUserSignIn signIn = _driver as IUserSignIn;
			if (signIn == null)
			{
				Complete(completionCallback, EUserGameCenterResult.ErrorFeatureNotSupported);
				return;
			}
			ValbezoDebug.Log("[UserGameCenter] SignIn");
			signIn.SignIn((EUserGameCenterResult result) =>
			{
				ValbezoDebug.Log("[UserGameCenter] SignIn result: " + result);
				Complete(completionCallback, result);
			});
		}
		#endregion

		#region Achievements
		public bool IsAchievementUnlocked(string achievementId)
		{
			IUserAchievementsReader reader = _driver as IUserAchievementsReader;
			// With a reader, the back end answers. Without one, only unlocks recorded in
			// _unlockedAchievements during this session count, and that set is in memory only.
			return reader != null ? reader.IsAchievementUnlocked(achievementId) : _unlockedAchievements.Contains(achievementId);
		}

		/// <summary>
		/// Unlocks once, for the signed-in player: an achievement already unlocked is not sent again.
		/// </summary>
		public void UnlockAchievements(string achievementId)
		{
			IUserAchievementWriter writer = _driver as IUserAchievementWriter;
			// An achievement already unlocked returns here, before the sign-in check, so it is
			// neither logged nor sent again.
			if (writer == null || IsAchievementUnlocked(achievementId))
			{
				return;
			}
			if (!IsSignedIn())
			{
				ValbezoDebug.Log("[UserGameCenter] Achievement " + achievementId + " not unlocked: not signed in");
				return;
			}
			if (_config != null && Array.IndexOf(_config.Achievements, achievementId) < 0)
			{
				ValbezoDebug.LogError("[UserGameCenter] Achievement \"" + achievementId + "\" is not in the game center configuration");
				return;
			}
			EUserGameCenterResult result = writer.UnlockAchievement(achievementId);
			ValbezoDebug.Log("[UserGameCenter] UnlockAchievement " + achievementId + ": " + result);
			// Only a result above None records the id, so an unlock that fails can be tried again
			// on a later call.
			if (result > EUserGameCenterResult.None)
			{
				_unlockedAchievements.Add(achievementId);
			}
		}
		#endregion

		#region Leaderboards
		/// <summary>
		/// Scores combine with the stored one by keeping the best.
		/// </summary>
		public void SubmitRanking(string leaderboardId, long score, Action<EUserGameCenterResult> completionCallback)
		{
			IUserRankingWriter writer = _driver as IUserRankingWriter;
			if (writer == null)
			{
				Complete(completionCallback, EUserGameCenterResult.ErrorFeatureNotSupported);
				return;
			}
			// An id missing from the configuration never reaches the back end, and the caller gets
			// ErrorInvalidArgs.
			if (_config != null && Array.IndexOf(_config.Leaderboards, leaderboardId) < 0)
			{
				ValbezoDebug.LogError("[UserGameCenter] Leaderboard \"" + leaderboardId + "\" is not in the game center configuration");
				Complete(completionCallback, EUserGameCenterResult.ErrorInvalidArgs);
				return;
			}
			ValbezoDebug.Log("[UserGameCenter] SubmitRanking " + leaderboardId + " = " + score);
			writer.SubmitRanking(leaderboardId, score, ERankingAggregation.Max, (EUserGameCenterResult result) =>
			{
				ValbezoDebug.Log("[UserGameCenter] SubmitRanking " + leaderboardId + ": " + result);
				Complete(completionCallback, result);
			});
		}

		public bool HasRankingReaderFilter(RankingReaderFilter filter)
		{
			IUserRankingReader reader = _driver as IUserRankingReader;
			// Both the population and the span must be among the values the back end offers. A
			// null filter, or a back end with no reader, gives false.
			return reader != null && filter != null
				&& reader.AvailablePopulationFilter.Contains(filter.Population)
				&& reader.AvailableSpanFilter.Contains(filter.Span);
		}

		/// <summary>
		/// A back end that takes one read at a time gets the next one when the running one answers.
		/// </summary>
		public void ReadRankingPage(string leaderboardId, RankingReaderFilter filter, int maxResults, Action<EUserGameCenterResult, RankingReaderPage> completionCallback)
		{
			IUserRankingReader reader = _driver as IUserRankingReader;
			if (reader == null)
			{
				if (completionCallback != null)
				{
					completionCallback(EUserGameCenterResult.ErrorFeatureNotSupported, null);
				}
				return;
			}

			Action read = () =>
			{
				// The flag is set before the back end is called, so a ReadRankingPage made while
				// this read is out goes to the queue.
				_readRunning = !reader.RankingReaderCanHandleMultipleRequests;
				reader.ReadRankingPage(leaderboardId, filter, maxResults, (EUserGameCenterResult result, RankingReaderPage page) =>
				{
					ValbezoDebug.Log("[UserGameCenter] ReadRankingPage " + leaderboardId + " " + filter.Population + "/" + filter.Span + ": " + result);
					// The caller's callback runs while _readRunning is still true. A read it
					// starts is therefore queued behind the ones already waiting instead of
					// running alongside the next one.
					if (completionCallback != null)
					{
						completionCallback(result, page);
					}
					if (!reader.RankingReaderCanHandleMultipleRequests)
					{
						_readRunning = false;
						// Only one waiting read is started here. That read queues its own
						// successor when it answers, so the queue drains one read at a time.
						if (_pendingReads.Count > 0)
						{
							_pendingReads.Dequeue()();
						}
					}
				});
			};

			// For example, on a one-at-a-time back end, read A runs while B and C queue. A's
			// answer starts B, and B's answer starts C. On a back end that takes many reads, the
			// flag stays false and nothing ever queues.
			if (_readRunning)
			{
				_pendingReads.Enqueue(read);
			}
			else
			{
				read();
			}
		}
		#endregion

		#region External UI
		public void ShowGameCenterUI()
		{
			IUserGameCenterExternalUI ui = _driver as IUserGameCenterExternalUI;
			if (ui != null)
			{
				ValbezoDebug.Log("[UserGameCenter] ShowGameCenterUI");
				ui.ShowGameCenterUI();
			}
		}

		public void ShowAchievementsUI()
		{
			IUserAchievementsExternalUI ui = _driver as IUserAchievementsExternalUI;
			if (ui != null)
			{
				ValbezoDebug.Log("[UserGameCenter] ShowAchievementsUI");
				// The static event fires before the back end opens its screen, and listeners need
				// no reference to the instance.
				if (onShowExternalAchievementUI != null)
				{
					onShowExternalAchievementUI();
				}
				ui.ShowAchievementsUI();
			}
		}

		/// <summary>
		/// Opens on the first leaderboard of the configuration.
		/// </summary>
		public void ShowAllLeaderboardsUI()
		{
			IUserLeaderboardsExternalUI ui = _driver as IUserLeaderboardsExternalUI;
			if (ui != null)
			{
				ValbezoDebug.Log("[UserGameCenter] ShowAllLeaderboardsUI");
				if (onShowExternalLeaderboardsUI != null)
				{
					onShowExternalLeaderboardsUI();
				}
				// The id is null when there is no configuration or its leaderboard list is empty.
				string defaultLeaderboardId = (_config != null && _config.Leaderboards.Length > 0) ? _config.Leaderboards[0] : null;
				ui.ShowAllLeaderboardsUI(defaultLeaderboardId);
			}
		}
		#endregion

		/// <summary>
		/// A null callback is allowed; the result is then dropped.
		/// </summary>
		private static void Complete(Action<EUserGameCenterResult> completionCallback, EUserGameCenterResult result)
		{
			if (completionCallback != null)
			{
				completionCallback(result);
			}
		}
	}
}
