#if UNITY_IPHONE || UNITY_ANDROID
using System.Collections.Generic;
using System;
using UnityEngine;
using Valbezo;

/// <summary>
/// The model controller manage a list of leaderboader and return the correct "highscore" array depending on the playerReaderFilter
/// Also manage the apple flow (retry, begin, etc)
/// </summary>
public class LeaderboardModelController
{
	public enum EStatus
	{
		ERROR_UNKNOWN,
		ERROR_NO_RESULT,
		ERROR_NO_GAME_CENTER,
		ERROR_NO_CONNECTION,
		ERROR_NOT_SIGNED_IN,
		SUBMITING_HIGH_SCORE,
		RETRIEVING_DATA,
		READY
	}
	
	//
	// =========================================================================================================================
	// 
	
	public LeaderboardModelController(string leaderboardName, int pageSize, params RankingReaderFilter[] askedFilters)
	{
		_leaderboardName = leaderboardName;
		_pageSize = pageSize;
		foreach(var filter in askedFilters)
			_askedFilters.Add(filter);
		
		HighLevelGameFlow.OnBestScoreSubmitted += HighScoreSubmitted;
		
		AttemptDownload(false); // don't trigger event.
		
	}
	
	//
	// =========================================================================================================================
	// 
	
	public event System.Action modelHasChangedEvent;
	
	//
	// =========================================================================================================================
	// 
	
	bool RankingPageIndexIsCorrect
	{
		get { return _currentRankingPageIndex >= 0 && _currentRankingPageIndex < _availableRankingPageStatus.Count; }
	}
	
	public RankingReaderFilter CurrentFilter
	{
		get { return RankingPageIndexIsCorrect ? _availableFilters[_currentRankingPageIndex] : null; }
	}
	
	public RankingReaderFilter NextFilter
	{
		get { return RankingPageIndexIsCorrect ? _availableFilters[(_currentRankingPageIndex + 1) % _availableRankingPageStatus.Count] : null; }
	}
	
	public RankingReaderPage CurrentFilterRankingPage
	{
		get { return RankingPageIndexIsCorrect ? _availableRankingPage[_currentRankingPageIndex] : null; }
	}
	
	public EStatus Status
	{
		get { return RankingPageIndexIsCorrect ? _availableRankingPageStatus[_currentRankingPageIndex] : _globalStatus; }
	}
	
	//
	// =========================================================================================================================
	// 
	
	private void HighScoreSubmitted()
	{
		AttemptDownload(true); // trigger event
	}
	public void Dispose()
	{
		HighLevelGameFlow.OnBestScoreSubmitted -= HighScoreSubmitted;
	}
	public void SignIn()
	{
		if (UserGameCenter.Instance.IsSignedIn())
		{
			ValbezoDebug.LogError("[LeaderboardModelController] Already signed-in!");
			return;
		}
		
		if (!UserGameCenter.Instance.CanSignInOrOut())
		{
			ValbezoDebug.LogError("[LeaderboardModelController] Cannot sign-in!");
			return;
		}
		
		UserGameCenter.Instance.SignIn((EUserGameCenterResult result) => { if(result == EUserGameCenterResult.Success) AttemptDownload(true); } );
	}
	
	public void Retry()
	{
		AttemptDownload(true);
	}
	
	public void SwitchRankingFilter()
	{
		if (_currentRankingPageIndex >= 0)
		{
			_currentRankingPageIndex = (_currentRankingPageIndex+1) % _availableRankingPageStatus.Count;
			if (modelHasChangedEvent != null)
				modelHasChangedEvent();
		}
	}
	
	//
	// =========================================================================================================================
	// 
	
	private void AttemptDownload(bool triggerEvent)
	{
		_currentRankingPageIndex = -1;
		EStatus newGlobalStatus;

		if (UserGameCenter.Instance.IsSignedIn())
		{
			if (UserGameCenter.Instance.HasFeature(EUserGameCenterFeatures.LeaderboardsReader))
			{
				_askedFilters.RemoveAll(filter => !UserGameCenter.Instance.HasRankingReaderFilter(filter));
				
				if (HighLevelGameFlow.CurrentBestScoreSubmitionState == HighLevelGameFlow.BestScoreSubmitionState.Idle)
				{
					if (_askedFilters.Count > 0)
					{
						_availableRankingPageStatus.Clear();
						_availableFilters.Clear();
						_availableRankingPage.Clear();

						int index = 0;
						_globalStatus = newGlobalStatus = EStatus.RETRIEVING_DATA;
						if (triggerEvent && (modelHasChangedEvent != null)) modelHasChangedEvent();
					
						_currentRankingPageIndex = 0;
						foreach(var currentFilter in _askedFilters)
						{
							_availableRankingPageStatus.Add(EStatus.RETRIEVING_DATA);
							_availableFilters.Add(currentFilter);
							_availableRankingPage.Add(null);
						}
						// Every filter has its slot before the first read, which may answer at once.
						foreach(var currentFilter in _askedFilters)
						{
							int indexCopy = index;
							UserGameCenter.Instance.ReadRankingPage(_leaderboardName, currentFilter, _pageSize, (EUserGameCenterResult eResult, RankingReaderPage page) => { OnReceiveResult(indexCopy, eResult, page); });
							++index;
						}
						return;
					}
					else
					{
						newGlobalStatus = EStatus.ERROR_NO_GAME_CENTER;
					}
				}
				else
				{
					newGlobalStatus = EStatus.SUBMITING_HIGH_SCORE;							
				}
			}
			else
			{
				newGlobalStatus = EStatus.ERROR_NO_GAME_CENTER;
			}
		}
		else
		{
			newGlobalStatus = EStatus.ERROR_NOT_SIGNED_IN;
		}

		var lastStatus = _globalStatus;
		_globalStatus = newGlobalStatus;
		if (triggerEvent && (lastStatus != newGlobalStatus) && (modelHasChangedEvent != null)) modelHasChangedEvent();
	}
	
	private void OnReceiveResult(int index, EUserGameCenterResult eResult, RankingReaderPage page)
	{
		if (eResult == EUserGameCenterResult.Success)
		{
			_availableRankingPageStatus[index] = EStatus.READY;
			_availableRankingPage[index] = page;

			if (_globalStatus != EStatus.READY)
			{
				_currentRankingPageIndex = index;
				_globalStatus = EStatus.READY;
			}
			
			if ((_currentRankingPageIndex == index) && (modelHasChangedEvent != null)) modelHasChangedEvent();
		}
		else if(eResult == EUserGameCenterResult.ErrorNoNetworkConnection)
		{
			_availableRankingPageStatus[index] = EStatus.ERROR_NO_CONNECTION;
		}
		else if(eResult == EUserGameCenterResult.ErrorNoResult)
		{
			_availableRankingPageStatus[index] = EStatus.ERROR_NO_RESULT;
		}
		else
		{
			_availableRankingPageStatus[index] = EStatus.ERROR_UNKNOWN;
		}

		if ((eResult != EUserGameCenterResult.Success) && (_currentRankingPageIndex == index) && (modelHasChangedEvent != null)) modelHasChangedEvent();
	}
	
	//
	// =========================================================================================================================
	// 
	
	private EStatus _globalStatus;
	private string _leaderboardName;
	private int _pageSize;
	
	private List<RankingReaderFilter> _askedFilters = new List<RankingReaderFilter>();
	private List<EStatus> _availableRankingPageStatus = new List<EStatus>(); // for switching purpose
	private List<RankingReaderFilter> _availableFilters = new List<RankingReaderFilter>(); // for switching purpose
	private List<RankingReaderPage> _availableRankingPage = new List<RankingReaderPage>(); // for switching purpose
	
	private int _currentRankingPageIndex = -1; // -1 == not initialized yet;
}
#endif
