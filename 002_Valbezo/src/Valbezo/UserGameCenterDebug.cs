/*
 * Stands in for a platform game center without any network: sign-in is a flag, achievements are
 * boolean entries in the current user save, and leaderboards are in-memory fake rankings named by
 * build config variables. Initialize has to run before rankings are used, because it fills the
 * name-to-index map that SubmitRanking and ReadRankingPage look up; until then every leaderboard
 * id is unknown. Results come back through callbacks, synchronously unless a build config variable
 * makes ReadRankingPage answer after a random delay. The UI methods do nothing.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace Valbezo
{
	public class UserGameCenterDebug : IUserGameCenter,
									   IUserSignIn,
									   IUserGameCenterExternalUI,
									   IUserAchievementsExternalUI,
									   IUserLeaderboardsExternalUI,
									   IUserAchievementWriter,
									   IUserAchievementsReader,
									   IUserRankingWriter,
									   IUserRankingReader
	{
		/// <summary>
		/// When true, ReadRankingPage delivers its page after a delay drawn between the min and max
		/// bounds below; only InitAsyncConfiguration sets it.
		/// </summary>
		private bool _asynchronousLeaderboardRead = false;
		private bool _isSignedIn = false;
		/// <summary>
		/// _rankings[i] is the fake leaderboard whose name maps to i in _leaderboardIndexByName;
		/// InitFakeLeaderboards fills both together, so the indices stay aligned.
		/// </summary>
		private List<UserGameCenterFakeRankings> _rankings = new List<UserGameCenterFakeRankings>();
		private Dictionary<string, int> _leaderboardIndexByName = new Dictionary<string, int>();
		/// <summary>
		/// Default delay bounds, overwritten by InitAsyncConfiguration when its variable is
		/// present.
		/// </summary>
		private float _asynchronousLeaderboardMinTime = 5f;
		private float _asynchronousLeaderboardMaxTime = 10f;
		/// <summary>
		/// Only these filters are served; ReadRankingPage answers ErrorFeatureNotSupported for any
		/// other population or span.
		/// </summary>
		private ERankingReaderPopulationFilter[] _availablePopulationFilters = { ERankingReaderPopulationFilter.FriendsAroundMe,
																				 ERankingReaderPopulationFilter.WorldAroundMe};
		private ERankingReaderSpanFilter[] _availableSpanFilters = { ERankingReaderSpanFilter.All };

		/// <summary>
		/// Starts signed in only for AppleGameCenter; any other value starts signed out until
		/// SignIn is called.
		/// </summary>
		public UserGameCenterDebug(EGameCenter currentGameCenter)
		{
			switch (currentGameCenter)
			{
				case EGameCenter.AppleGameCenter:
					_isSignedIn = true;
					break;

				default:
					_isSignedIn = false;
					break;
			}
		}

		/// <summary>
		/// Always reports Success, synchronously, after loading the fake leaderboards and the delay
		/// setting. A second run re-adds the same leaderboard names, and Dictionary.Add throws on a
		/// duplicate key.
		/// </summary>
		public void Initialize( System.Action<EUserGameCenterResult> completionCallback )
		{
			EUserGameCenterResult result = EUserGameCenterResult.Success;
			InitFakeLeaderboards();
			InitAsyncConfiguration();
			if ( completionCallback != null )
			{
				completionCallback(result);
			}
		}

		/// <summary>
		/// Probes numbered keys from 000 upward (ToString("000") turns 7 into "007") and stops at
		/// the first missing number, so keys 000, 001 and 003 load only two leaderboards. Each
		/// key's value is the leaderboard name, mapped to its position in _rankings.
		/// </summary>
		private void InitFakeLeaderboards()
		{
			int leaderboardNumber = 0;
			while( PlatformBridge.Instance.ContainsBuildConfigVariable( "valbezo.game.debug.leaderboard" + leaderboardNumber.ToString("000") ) )
			{
				_rankings.Add( new UserGameCenterFakeRankings( 100 ) );
				_leaderboardIndexByName.Add( PlatformBridge.Instance.GetBuildConfigVariable( "valbezo.game.debug.leaderboard" + leaderboardNumber.ToString("000") ),
											 leaderboardNumber );
				leaderboardNumber++;
			}
		}

		private void InitAsyncConfiguration()
		{
			if( PlatformBridge.Instance.ContainsBuildConfigVariable( "valbezo.game.debug.fakeasynchronousleaderboardread" ) )
			{
				string buildConfigValue =  PlatformBridge.Instance.GetBuildConfigVariable( "valbezo.game.debug.fakeasynchronousleaderboardread" );
				// Accepts either "min-max" or a single number: "2-6" gives a delay between 2 and
				// 6, and "3" gives exactly 3. The split is at the first dash, so a negative value
				// such as "-2" leaves an empty first part and counts as malformed.
				if( buildConfigValue.Contains( "-" ) )
				{
					int i = buildConfigValue.IndexOf( '-' );
					// TryParse writes straight into the fields, so a failed parse leaves a bound
					// at 0; the flag is set false in that case, so the bound goes unused.
					if( float.TryParse( buildConfigValue.Substring( 0, i ), out _asynchronousLeaderboardMinTime ) &&
						float.TryParse( buildConfigValue.Substring( i + 1 ), out _asynchronousLeaderboardMaxTime ) )
					{
						_asynchronousLeaderboardRead = true;
					}
					else
					{
						_asynchronousLeaderboardRead = false;
						ValbezoDebug.LogError( "[DebugFakeShopDriver] valbezo.game.debug.fakeasynchronousleaderboardread build config variable is malformed : " + buildConfigValue );
					}
				}
				else if( float.TryParse( buildConfigValue, out _asynchronousLeaderboardMinTime ) )
				{
					_asynchronousLeaderboardRead = true;
					_asynchronousLeaderboardMaxTime =  _asynchronousLeaderboardMinTime;
				}
				else
				{
					_asynchronousLeaderboardRead = false;
					ValbezoDebug.LogError( "[DebugFakeShopDriver] valbezo.game.debug.fakeasynchronousleaderboardread build config variable is malformed : " + buildConfigValue );
				}
			}
			else
			{
				_asynchronousLeaderboardRead = false;
			}
		}

		#region IUserSignIn
		public bool IsSignedIn()
		{
			return _isSignedIn;
		}
		#endregion

		#region IGameCenter
		/// <summary>
		/// Stores true in the current save's Player dictionary under the achievement id and reports
		/// Success at once; IsAchievementUnlocked reads the same entry.
		/// </summary>
		public EUserGameCenterResult UnlockAchievement( string achievementId )
		{
			UserSettingsSystem.CurrentSave.SetStoredValue(EEnvDict.Player, achievementId, true);
			return EUserGameCenterResult.Success;
		}

		public bool IsAchievementUnlocked( string achievementId )
		{
			bool unlocked;

			// An id that was never stored reads as locked.
			if (!UserSettingsSystem.CurrentSave.GetStoredValue(EEnvDict.Player, achievementId, out unlocked))
			{
				return false;
			}

			return unlocked;
		}

		/// <summary>
		/// Achievements live in the save, so there is nothing to fetch and the callback gets
		/// Success immediately.
		/// </summary>
		public void ReadAchievements( System.Action<EUserGameCenterResult> completionCallback )
		{
			EUserGameCenterResult result = EUserGameCenterResult.Success;

			if( completionCallback != null )
			{
				completionCallback( result );
			}
		}

		// rankings
		public void SubmitRanking( string leaderboardId, long score, ERankingAggregation rankingAggregation, System.Action<EUserGameCenterResult> completionCallback )
		{
			// Ids not named by a build config variable are rejected with ErrorAborted, and nothing
			// is stored.
			if( !_leaderboardIndexByName.ContainsKey( leaderboardId ) )
			{
				ValbezoDebug.LogError( "[UserGameCenterDebug] leaderboardId \"" + leaderboardId + "\" has not been configured in the build config variables. Please define debug leaderboards as settings entries like this : \"valbezo.game.debug.leaderboardX\" -> leaderboardName" );
				if( completionCallback != null )
				{
					completionCallback( EUserGameCenterResult.ErrorAborted );
				}
				return;
			}

			_rankings[ _leaderboardIndexByName[ leaderboardId ] ].SubmitUserScore( score );
			if( completionCallback != null )
			{
				completionCallback( EUserGameCenterResult.Success );
			}
		}

		public bool RankingReaderCanHandleMultipleRequests { get { return false; } }

		public void ReadRankingPage( string leaderboardId, RankingReaderFilter rankingFilter, int maxResults, System.Action<EUserGameCenterResult, RankingReaderPage> completionCallback )
		{
			// Filters are checked first, so an unsupported filter yields ErrorFeatureNotSupported
			// even for an unknown leaderboard id. Every branch invokes the callback without a null
			// check, so callers have to pass one.
			if( _availablePopulationFilters.Contains( rankingFilter.Population ) && _availableSpanFilters.Contains( rankingFilter.Span ) )
			{
				if( _leaderboardIndexByName.ContainsKey( leaderboardId ) )
				{
					if( _asynchronousLeaderboardRead )
					{
						// Random.Range with floats picks a value between the two bounds, both
						// included, and equal bounds give a fixed delay. The page is built only
						// when the delayed delegate runs, so scores submitted during the wait
						// appear in it.
						ValbezoPostMessage.PostMessage( Random.Range( _asynchronousLeaderboardMinTime, _asynchronousLeaderboardMaxTime ),
													  delegate()
						{
							completionCallback( EUserGameCenterResult.Success, new DebugRankingReaderPage( _rankings[ _leaderboardIndexByName[ leaderboardId ] ], rankingFilter, maxResults ) );
						} );
					}
					else
					{
						completionCallback( EUserGameCenterResult.Success, new DebugRankingReaderPage( _rankings[ _leaderboardIndexByName[ leaderboardId ] ], rankingFilter, maxResults ) );
					}
				}
				else
				{
					ValbezoDebug.LogError( "[UserGameCenterDebug] no leaderboard with id " + leaderboardId );
					completionCallback( EUserGameCenterResult.ErrorUnknown, null );
				}
			}
			else
			{
				completionCallback( EUserGameCenterResult.ErrorFeatureNotSupported, null );
			}
		}

		/// <summary>
		/// Returns a fresh copy on each call, so callers cannot change the filters this driver
		/// serves.
		/// </summary>
		public List<ERankingReaderPopulationFilter> AvailablePopulationFilter
		{
			get
			{
				return new List<ERankingReaderPopulationFilter>( _availablePopulationFilters );
			}
		}

		public List<ERankingReaderSpanFilter> AvailableSpanFilter
		{
			get
			{
				return new List<ERankingReaderSpanFilter>( _availableSpanFilters );
			}
		}

		// ui
		public void ShowGameCenterUI()
		{}

		public void ShowAchievementsUI()
		{	}

		public void ShowAllLeaderboardsUI( string defaultLeaderboardId )
		{	}

		public void ShowLeaderboardsUI( string leaderboard )
		{	}

		// sign in
		public void SignIn( System.Action<EUserGameCenterResult> completionCallback )
		{
			// Sign-in always succeeds at once; SignOut only clears the flag.
			_isSignedIn = true;
			if( completionCallback != null )
			{
				completionCallback( EUserGameCenterResult.Success );
			}
		}

		public void SignOut()
		{
			_isSignedIn = false;
		}
		
		public string GetPlayerName()
		{
			return string.Empty;
		}
		#endregion
	}
}
