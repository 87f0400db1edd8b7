/*
 * Drives Google Play Games services on Android by calling a Java plugin object through Unity's JNI
 * bridge. The constructor registers itself as the static instance, fetches the Java singleton, and
 * creates a scene-persistent GameObject carrying the manager component, whose static fields hold
 * the sign-in and ranking-submit callbacks. Ranking reads are tracked by request id:
 * ReadRankingPage stores a page object, OnReadRanking parses the "status/requestId" reply, fires
 * that page's callback and drops it, and the page pulls its rows from Java as '|'-separated
 * strings. Off Android the Java object stays null, so the methods return errors, false or empty
 * values, or do nothing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Valbezo
{
	/// <summary>
	/// Game center based on Google Play Service.
	/// - support for signing in
	/// - support for achievements
	/// - support for leaderboards (rankings)
	/// 
	/// Leaderboard management : http://developer.android.com/google/play-services/leaderboards.html
	/// Achievement management : http://developer.android.com/google/play-services/achievements.html
	/// </summary>
	public class UserGameCenterGooglePlayServiceAndroid : IUserGameCenter,
														  IUserSignIn,
														  IUserGameCenterExternalUI,
														  IUserAchievementsExternalUI,
														  IUserLeaderboardsExternalUI,
														  IUserAchievementWriter,
														  IUserRankingWriter,
														  IUserRankingReader
	{
		#region Data
		/// <summary>
		/// Set by the constructor; the most recently built driver is the one kept here.
		/// </summary>
		private static UserGameCenterGooglePlayServiceAndroid _instance = null;
		/// <summary>
		/// Null unless running on Android; the public methods check it before any JNI call.
		/// </summary>
		private AndroidJavaObject _javaInstance;
		private GameObject _gameObject;
		/// <summary>
		/// Next request id handed out by ReadRankingPage; it starts at 0 and only grows.
		/// </summary>
		private int _rankingReaderLastRequestId = 0;

		// data readers
		private Dictionary<string, EUserGameCenterResult> _googlePlayStatusToValbezoResult = new Dictionary<string, EUserGameCenterResult>();
		/// <summary>
		/// Pages awaiting their OnReadRanking reply, keyed by request id; an entry is removed once
		/// its callback has fired.
		/// </summary>
		private Dictionary<int, GooglePlayRankingReaderPage> _rankingReaderPages = new Dictionary<int, GooglePlayRankingReaderPage>();

		public static UserGameCenterGooglePlayServiceAndroid Instance
		{
			get
			{
				return _instance;
			}
		}

		public AndroidJavaObject JavaInstance
		{
			get
			{
				return _javaInstance;
			}
		}
		#endregion

		#region Unity
		public UserGameCenterGooglePlayServiceAndroid()
		{
			// A second construction only logs; the static instance and the manager's driver then
			// point at the new object.
			if( _instance != null )
			{
				Debug.LogError( "[UserGameCenter] An instance of UserGameCenterGooglePlayServiceAndroid already exists! You are trying to create a new one. There will be bugs!" );
			}
			_instance = this;
			
			// feed query status codes from google play to valbezo
			_googlePlayStatusToValbezoResult[ "errorStaleData" ] = EUserGameCenterResult.WarningUsingCachedData;
			// Keys are the status strings that OnReadRanking finds before the first '/';
			// OnReadRanking treats any other string as ErrorUnknown.
			_googlePlayStatusToValbezoResult[ "errorNoNetworkConnection" ] = EUserGameCenterResult.ErrorNoNetworkConnection;
			_googlePlayStatusToValbezoResult[ "errorLicenceCheckFailed" ] = EUserGameCenterResult.ErrorUnknown;
			_googlePlayStatusToValbezoResult[ "errorInternalError" ] = EUserGameCenterResult.ErrorUnknown;
			_googlePlayStatusToValbezoResult[ "errorInvalidLeaderboardId" ] = EUserGameCenterResult.ErrorInvalidArgs;
			_googlePlayStatusToValbezoResult[ "errorNotSignedIn" ] = EUserGameCenterResult.ErrorNotSignedIn;
			_googlePlayStatusToValbezoResult[ "success" ] = EUserGameCenterResult.Success;

			// JNI works only on mobile platforms
			if( Application.platform == RuntimePlatform.Android )
			{
				// The using block disposes only the class handle; the plugin object returned by
				// "instance" is kept in _javaInstance.
				using (AndroidJavaClass jc = new AndroidJavaClass( "com.valbezo.googleplaygameservice.GooglePlayGameServicePlugin" ))
				{
					_javaInstance = jc.CallStatic<AndroidJavaObject>( "instance" );
				}
				// The GameObject survives scene loads through DontDestroyOnLoad, and the manager's
				// static _driver points back at this driver.
				_gameObject = new GameObject("ValbezoGooglePlayServiceAndroidManager");
				_gameObject.AddComponent<ValbezoGooglePlayServiceAndroidManager>();
				MonoBehaviour.DontDestroyOnLoad(_gameObject);
				ValbezoGooglePlayServiceAndroidManager._driver = this;
			}
			else
			{
				ValbezoDebug.LogError( "[UserGameCenterGooglePlayServiceAndroid] Trying to use UserGameCenterGooglePlayServiceAndroid on a non-android platform" );
			}
		}
		#endregion

		#region IGameCenter
		public void Initialize( Action<EUserGameCenterResult> completionCallback )
		{
			// Only checks the platform, because the plugin object was already fetched in the
			// constructor; the callback runs synchronously.
			if( Application.platform != RuntimePlatform.Android )
			{
				ValbezoDebug.LogError( "[UserGameCenterGooglePlayServiceAndroid] Trying to use UserGameCenterGooglePlayServiceAndroid on a non-android platform" );
				if( completionCallback != null )
				{
					completionCallback( EUserGameCenterResult.ErrorAborted );
				}
			}
			else
			{
				if( completionCallback != null )
				{
					completionCallback( EUserGameCenterResult.Success );
				}
			}
		}
		#endregion
		
		#region IUserSignIn
		public bool IsSignedIn()
		{
			if(_javaInstance != null)
			{
				// Asked of Java on every call rather than cached.
				return _javaInstance.Call<bool>("isSignedIn");
			}
			else
			{
				return false;
			}
		}

		public void SignIn( Action<EUserGameCenterResult> completionCallback )
		{
			// The callback is stored before the JNI call because the result comes back later
			// through the manager; when there is no plugin it is called at once with ErrorAborted.
			ValbezoGooglePlayServiceAndroidManager._callbackOnSignIn = completionCallback;
			ValbezoDebug.Log("[UserGameCenterGooglePlayServiceAndroid] Calling Java SignIn method ...");
			if(_javaInstance != null)
			{
				ValbezoDebug.Log("[UserGameCenterGooglePlay] JNI call signIn");
				_javaInstance.Call("signIn");
			}
			else
			{
				if( completionCallback != null )
				{
					completionCallback( EUserGameCenterResult.ErrorAborted );
				}
			}
		}

		public void SignOut()
		{
			if(_javaInstance != null)
			{
				ValbezoDebug.Log("[UserGameCenterGooglePlay] JNI call signOut");
				_javaInstance.Call("signOut");
			}
		}

		public string GetPlayerName()
		{
			if(_javaInstance != null)
			{
				ValbezoDebug.Log("[UserGameCenterGooglePlay] JNI call getPlayerName");
				return _javaInstance.Call<string>("getPlayerName");
			}
			return string.Empty;
		}
		#endregion
		
		#region IUserAchievementWriter
		public EUserGameCenterResult UnlockAchievement( string achievementId )
		{
			if(_javaInstance != null)
			{
				ValbezoDebug.Log("[UserGameCenterGooglePlay] JNI call unlockAchievement");
				_javaInstance.Call("unlockAchievement", achievementId);
				// Success means only that the JNI call was made; the plugin's own outcome is not
				// reported back here.
				return EUserGameCenterResult.Success;
			}
			
			return EUserGameCenterResult.ErrorAborted;
		}
		#endregion

		#region IUserRankingWriter
		public void SubmitRanking( string leaderboardId, long score, ERankingAggregation rankingAggregation, Action<EUserGameCenterResult> completionCallback )
		{
			// Check if a submit is already running
			if( ValbezoGooglePlayServiceAndroidManager._callbackOnSubmitRanking != null )
			{
				ValbezoDebug.LogError( "[UserGameCenter] Multiple parallel ranking submission not supported." );
				if( completionCallback != null )
				{
					completionCallback( EUserGameCenterResult.ErrorBusy );
				}
			}
			else
			{
				// Send JNI command
				if(_javaInstance != null)
				{
					ValbezoDebug.Log("[UserGameCenterGooglePlay] JNI call submitRanking");
					ValbezoGooglePlayServiceAndroidManager._callbackOnSubmitRanking = completionCallback;
					_javaInstance.Call("submitRanking", leaderboardId, score);
				}
				else
				{
					if( completionCallback != null )
					{
						completionCallback( EUserGameCenterResult.ErrorAborted );
					}
				}
			}
		}
		#endregion

		#region IUserRankingReader
		public List<ERankingReaderPopulationFilter> AvailablePopulationFilter
		{
			get
			{
				return new List<ERankingReaderPopulationFilter>{ ERankingReaderPopulationFilter.FriendsAroundMe,
																 ERankingReaderPopulationFilter.WorldAroundMe,
																 ERankingReaderPopulationFilter.WorldTop};
			}
		}

		public List<ERankingReaderSpanFilter> AvailableSpanFilter
		{
			get
			{
				return new List<ERankingReaderSpanFilter>{ ERankingReaderSpanFilter.All,
														   ERankingReaderSpanFilter.Day,
														   ERankingReaderSpanFilter.Month };
			}
		}

		public bool RankingReaderCanHandleMultipleRequests { get { return true; } }

		public void ReadRankingPage( string leaderboardId, RankingReaderFilter rankingFilter, int maxResults, Action<EUserGameCenterResult, RankingReaderPage> completionCallback )
		{
			if(_javaInstance != null)
			{
				// Post-increment, so the first read uses id 0, the next 1, and so on. The page is
				// registered before the JNI call, so a reply for this id finds it.
				int requestId = _rankingReaderLastRequestId++;
				GooglePlayRankingReaderPage rankingPage = new GooglePlayRankingReaderPage( this, requestId, completionCallback );
				_rankingReaderPages.Add(requestId, rankingPage);

				//Build parameters
				String gpgsTimeSpan = rankingFilter.Span.ToString(); //Equals GPGS TimeSpan enumeration
				// Enum names travel as strings; for example, WorldTop becomes "WorldTop" and Day
				// becomes "Day".
				String gpgsCollection = rankingFilter.Population.ToString(); //Equals GPGS Collection enumeration
				bool forceReload = false;
				
				// Send JNI command
				ValbezoDebug.Log("[UserGameCenterGooglePlay] JNI call readRanking. requestId=" + requestId + ", leaderboardId=" + leaderboardId);
				_javaInstance.Call("readRanking", requestId, leaderboardId, gpgsTimeSpan, gpgsCollection, maxResults, forceReload);
			}
			else
			{
				// No page is registered on this path, so OnReadRanking has nothing to fire for the
				// request.
				if( completionCallback != null )
				{
					ValbezoDebug.LogError( "[UserGameCenter] ReadRankingPage. _javaInstance is null!" );
					completionCallback( EUserGameCenterResult.ErrorUnknown, null );
				}
				else
				{
					ValbezoDebug.LogError( "[UserGameCenter] ReadRankingPage. _javaInstance is null!" );
				}
			}
		}

		/// <summary>
		/// Callback for Java code when ReadRanking result is available.
		/// </summary>
		public void OnReadRanking(string response)
		{
			EUserGameCenterResult result = EUserGameCenterResult.None;
			try
			{
				ValbezoDebug.Log("[ValbezoGooglePlayServiceAndroidManager] OnReadRanking result: " + response);
				// The expected form is "status/requestId"; for example, "success/3" gives status
				// Success for request 3. A reply with no '/' throws on responseSplit[1] and is
				// caught below, so no callback fires, and a non-numeric id parses as 0.
				string[] responseSplit = response.Split( '/' );
				int requestId = 0;
				string statusCodeAsString = responseSplit[0];
				int.TryParse( responseSplit[1], out requestId );
				
				// protect against unknown status code
				if( _googlePlayStatusToValbezoResult.ContainsKey( statusCodeAsString ) )
				{
					result = _googlePlayStatusToValbezoResult[ statusCodeAsString ];
				}
				else
				{
					ValbezoDebug.LogWarning( "[UserGameCenter] OnReadRanking. Received unknown status code. Assuming error." );
					result = EUserGameCenterResult.ErrorUnknown;
				}
				
				// Replies for ids that are not pending, either already answered or never issued,
				// are ignored. Any status, errors included, still reaches the page's callback, and
				// the page then loads its data from Java.
				if( _rankingReaderPages.ContainsKey( requestId ) )
				{
					GooglePlayRankingReaderPage page = _rankingReaderPages[ requestId ];
					page.FireCompletionCallback( result );
					
					// Because the entry is removed after firing, a repeated reply for the same id
					// is ignored.
					_rankingReaderPages.Remove( requestId );
				}
			}
			catch (System.Exception e)
			{
				ValbezoDebug.LogError( "[UserGameCenter] OnReadRanking. An exception has occurred while treating response from Google Play. Error: " + e );
			}
		}

		/// <summary>
		/// Ranking page that gets its data from Java only when its result arrives; the rows are
		/// read once, and the Java side's copy is released right after.
		/// </summary>
		public class GooglePlayRankingReaderPage : RankingReaderPage
		{
			public GooglePlayRankingReaderPage( UserGameCenterGooglePlayServiceAndroid driver, int requestId, Action<EUserGameCenterResult, RankingReaderPage> callbackOnReadRanking )
			{
				_driver = driver;
				_requestId = requestId;
				_callbackOnReadRanking = callbackOnReadRanking;
			}

			/// <summary>
			/// Loads the rows before calling back, so the callback sees a filled page. The callback
			/// is then cleared, so a second call only logs warnings.
			/// </summary>
			public void FireCompletionCallback( EUserGameCenterResult result )
			{
				InitPageData();
				if( _callbackOnReadRanking != null )
				{
					ValbezoDebug.Log( "[UserGameCenter] Firing OnReadRanking callback" );
					_callbackOnReadRanking( result, this );
					_callbackOnReadRanking = null;
				}
				else
				{
					ValbezoDebug.LogWarning( "[UserGameCenter] No OnReadRanking callback defined!" );
				}
			}

			/// <summary>
			/// Separator sent to Java and used to split its replies.
			/// </summary>
			private static char _separator = '|';
			private void InitPageData()
			{
				if(_driver == null)
				{
					Debug.LogError("[UserGameCenter] Something is very wrong. Driver instance not set.");
					return;
				}

				// A non-null _rows marks the page as loaded, so loading runs at most once.
				if( _rows != null )
				{
					ValbezoDebug.LogError( "[UserGameCenter] InitPageData already called." );
					return;
				}

				try
				{
					// The reply is "rowCount|totalSize"; for example, "2|150" means two rows to
					// fetch from a leaderboard of 150 entries, and an unparsable field becomes 0.
					// The nested class can read the outer driver's private _javaInstance.
					string response = _driver._javaInstance.Call<string>("getRankingReaderPageData", _requestId, _separator.ToString());
					string[] responseSplit = response.Split( _separator );
					int rowCount;
					int.TryParse(responseSplit[0], out rowCount);
					int.TryParse(responseSplit[1], out _totalSize);

					ValbezoDebug.Log("[UserGameCenter] Loaded leaderboard page successfully. Page size is " + rowCount);

					_rows = new List<RankingRow>();
					for(int i = 0; i < rowCount; i++)
					{
						RankingRow rowData;
						// A row that fails to load is skipped, so PageSize can end up smaller than
						// the count Java reported.
						if (GetRowFromJava(i, out rowData))
						{
							_rows.Add( rowData );
						}
						else
						{
							ValbezoDebug.LogError("[UserGameCenter] Invalid index (" + i + ") for page. Size = " + rowCount);
						}
					}
					
					// Releases the page on the Java side once all rows are copied; an exception
					// earlier in the try block skips this call.
					_driver._javaInstance.Call("disposeRankingReaderPage", _requestId);
				}
				catch (System.Exception e)
				{
					// After a failure, _rows stays null and PageSize is 0, unless the failure came
					// from the dispose call.
					ValbezoDebug.LogError("[UserGameCenter] An error occurred while initialiazing GooglePlayRankingReaderPage. Exception: " + e.ToString());
				}
			}

			public int PageSize
			{
				get
				{
					return _rows != null ? _rows.Count : 0;
				}
			}

			public int LeaderboardTotalSize
			{
				get
				{
					return _totalSize;
				}
			}

			public bool GetRow( int index, out RankingRow rowData )
			{
				// Indices at or past PageSize return false with a null row; on a page that never
				// loaded, every index does.
				if( index >= PageSize )
				{
					Debug.LogWarning("[UserGameCenter] Page.GetRow. Invalid index: " + index + ". Page size is " + PageSize);
					rowData = null;
					return false;
				}
				else
				{
					rowData = _rows[ index ];
					return true;
				}
			}

			private bool GetRowFromJava( int index, out RankingRow rowData )
			{
				if(_driver == null)
				{
					Debug.LogError("[UserGameCenter] Something is very wrong. Driver instance not set.");
					rowData = null;
					return false;
				}

				try
				{
					rowData = new RankingRow();
					// The row reply has six '|'-separated fields: rank, display rank, name,
					// rating, link type and image URI, e.g. "4|4th|player|1200|friend|uri". A
					// reply with fewer fields throws, is caught below, and the method returns
					// false.
					string response = _driver._javaInstance.Call<string>("getRankingReaderRow", _requestId, index, _separator.ToString());
					string[] responseSplit = response.Split( _separator );
					ValbezoDebug.Log("[UserGameCenter] RowDataAsTring : " + response);
					long rank;
					string rankDisplay;
					string username;
					string rating;
					string userLinkType;
					string imageUri;
					long.TryParse( responseSplit[ 0 ], out rank );
					rankDisplay = responseSplit[ 1 ];
					username = responseSplit[ 2 ];
					rating = responseSplit[ 3 ];
					userLinkType = responseSplit[ 4 ];
					imageUri = responseSplit[ 5 ];
					// The rank is parsed as a long, becomes 0 if unparsable, and is stored as a
					// uint.
					rowData.rank = (uint)rank;
					rowData.displayRank = rankDisplay;
					rowData.rating = rating;
					rowData.username = username;
					// "me" marks the signed-in player's own row and "friend" a friend; anything
					// else counts as another player.
					if( userLinkType == "me" )
					{
						rowData.userLinkType = EUserLinkType.Me;
					}
					else if( userLinkType == "friend" )
					{
						rowData.userLinkType = EUserLinkType.Friend;
					}
					else
					{
						rowData.userLinkType = EUserLinkType.Other;
					}
					rowData.imageUri = imageUri;

					return true;
				}
				catch (System.Exception e)
				{
					ValbezoDebug.LogError("[UserGameCenter] An error has occurred while retrieving leaderboard row data! Exception: " + e.ToString());
					rowData = null;
					return false;
				}
			}

			public void ReadMore( int maxResults, ERankingReaderDirection direction, Action<EUserGameCenterResult, RankingReaderPage> completionCallback )
			{
				ValbezoDebug.LogWarning("[UserGameCenter] ReadMore: not implemented yet!");
				if( completionCallback != null )
				{
					completionCallback( EUserGameCenterResult.ErrorFeatureNotSupported, null );
				}
			}

			private UserGameCenterGooglePlayServiceAndroid _driver;
			private int _requestId;
			private Action<EUserGameCenterResult, RankingReaderPage> _callbackOnReadRanking;
			/// <summary>
			/// Taken from the second field of the page-data reply.
			/// </summary>
			private int _totalSize = 0;
			/// <summary>
			/// Stays null until InitPageData gets past parsing the page-data reply.
			/// </summary>
			private List<RankingRow> _rows = null;
		}
		#endregion
		
		#region IUserGameCenterExternalUI
		// ui
		public void ShowGameCenterUI()
		{

			ValbezoDebug.LogWarning("[UserGameCenterGooglePlayServiceAndroid] ShowGameCenterUI not supported");
		}
		#endregion

		#region IUserAchievementsExternalUI
		public void ShowAchievementsUI()
		{
			if(_javaInstance != null)
			{
				ValbezoDebug.Log("[UserGameCenterGooglePlay] JNI call showAchievementsUI");
				_javaInstance.Call("showAchievementsUI");
			}
		}
		#endregion

		#region IUserLeaderboardsExternalUI
		public void ShowAllLeaderboardsUI( string defaultLeaderboardId )
		{
			if(_javaInstance != null)
			{
				ValbezoDebug.Log("[UserGameCenterGooglePlay] JNI call showAllLeaderboardsUI");
				_javaInstance.Call("showAllLeaderboardsUI");
			}
		}

		public void ShowLeaderboardsUI( string leaderboardId )
		{
			if(_javaInstance != null)
			{
				ValbezoDebug.Log("[UserGameCenterGooglePlay] JNI call showLeaderboardsUI");
				_javaInstance.Call("showLeaderboardsUI", leaderboardId);
			}
		}
		#endregion
	}
}
