using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Valbezo;
using Random = UnityEngine.Random;

/// <summary>
/// Display a random set of image/text while loading the game.
/// </summary>
public class HUDLoadingOceanRun : MenuStage
{
	/// <summary>
	/// Reference to the UI Sprite Image Object
	/// </summary>
	[SerializeField]
	private UISprite _tipsImage = null;

	/// <summary>
	/// Reference to the UI Text Object
	/// </summary>
	[SerializeField]
	private UILabelValbezo _tipsDescription = null;
	
	/// <summary>
	/// Reference to the UI Feedback
	/// </summary>
	[SerializeField]
	private Transform _loadingFeedback = null;
	
	/// <summary>
	/// Reference to the UI Feedback Pos when the Tips area is visible/enabled
	/// </summary>
	[SerializeField]
	private Transform _loadingFeedbackPosWithTips = null;
	
	/// <summary>
	/// Whenever we display tips or not
	/// </summary>
	[SerializeField]
	private bool _enabledTips = true;

	/// <summary>
	/// Key to redirect (debug only, set a key value if your debugging the tips loading screen)
	/// </summary>
	[SerializeField]
	private string _debugForceSelectedTipsName;
	
	/// <summary>
	/// Tips Duration in seconds.
	/// </summary>
	[SerializeField]
	private float _tipsDuration = 3.0f;
	
	/// <summary>
	/// List of possible Loading Tips data
	/// </summary>
	[SerializeField]
	private List<TipsData> _tipsData = null;

	/// <summary>
	/// Keep track of how much time has elapsed since last tips
	/// </summary>
	private float _tipsTimer = 0.0f;
	
	/// <summary>
	/// Keep track of which Tips is displayed
	/// </summary>
	private List<int> _shuffleIndexList = null;
	
	/// <summary>
	/// Loop Over availaible tips to find the next ones
	/// </summary>
	/// <remarks>
	/// Test in order (all should pass):
	///  1. if nothing contained in Shuffle List
	///  Return a new Tips available but not yet displayed
	///  2. if something contained in Shuffle List
	///  Return the top element of the shuffle list.
	/// </remarks>	
	/// <returns>the tips to display, return null if nothing.</returns>
	private TipsData SelectTips()
	{
		// 1. Debug: Force redirect
		if (!String.IsNullOrEmpty(_debugForceSelectedTipsName))
		{
			// Matches on DescKeyLoc; when no tip matches, selection falls through to the normal
			// order.
			TipsData forceSelectedTips = _tipsData.Find( (TipsData x) => (x.DescKeyLoc == _debugForceSelectedTipsName) );
			// A forced tip is neither marked displayed nor taken from the shuffle list, so it
			// repeats on every period.
			if (null != forceSelectedTips)
			{
				return forceSelectedTips;
			}
		}
		
		// 2. Display the first culture in priority
		List<TipsData> availableTips = _tipsData.FindAll( (TipsData x) => x.CanBeDisplayed() );
		// Tips not yet marked as displayed win over the shuffle, in _tipsData order, and are
		// marked at once so each is shown first only one time.
		List<TipsData> availableTipsBeginGame = availableTips.FindAll( (TipsData x) => !x.IsAlreadyDisplayed() );
		
		TipsData newTips = null;
		if (availableTipsBeginGame.Count > 0)
		{
			newTips = availableTipsBeginGame[0];
			newTips.SetDisplayed();
			return newTips;
		}
		
		// 3. User doesn't have any begin culture available. select a loading culture at random uniformely
		// load shuffle list in settings
		if (availableTips.Count == 0)
		{
			ValbezoDebug.LogWarning("[Loading] No Tips available !");
			return null;
		}
		
		// reload shuffle list only if nothing contained
		if (!LoadShuffleList())
		{
			// AddShuffleToList empties availableTips as it goes, so the list must not be used
			// again after this call.
			AddShuffleToList(availableTips);
		}
		
		// pick one at random, and remove it from the shuffle list
		newTips = _tipsData[ _shuffleIndexList[0] ];
		_shuffleIndexList.RemoveAt(0);
		SaveShuffleList();
		
		return newTips;
	}
	
	/// <summary>
	/// Load ShuffleList from UserSettings
	/// </summary>
	/// <returns>true if something found</returns>
	private bool LoadShuffleList()
	{
		// When settings had been flushed, LoadShuffleList will be false
		string shuffleList;
		if (!UserSettingsSystem.CurrentSave.GetStoredValue(EEnvDict.Global, "TipsShuffleList", out shuffleList))
		{
			return false;
		}
		
		// empty ?
		if (String.IsNullOrEmpty(shuffleList))
		{
			return false;
		}
		
		string[] shuffleIndex = shuffleList.Split(';');
		_shuffleIndexList = new List<int>(shuffleIndex.Length);
		foreach (string sIndex in shuffleIndex)
		{
			// int.Parse throws on any non-numeric entry, so the stored string must be integers
			// joined by ';' exactly as SaveShuffleList writes them.
			int index = int.Parse(sIndex);
			_shuffleIndexList.Add(index);
		}
		return true;
	}
	
	/// <summary>
	/// Save Shuffle List to UserSettings
	/// </summary>
	private void SaveShuffleList()
	{
		if (_shuffleIndexList == null || _shuffleIndexList.Count == 0)
		{
			// An empty string makes LoadShuffleList return false, which starts a fresh shuffle on
			// the next pick.
			UserSettingsSystem.CurrentSave.SetStoredValue(EEnvDict.Global, "TipsShuffleList", string.Empty);
			return;
		}
		
		string[] shuffleIndex = new string[_shuffleIndexList.Count];
		for (int i=0; i < _shuffleIndexList.Count; ++i)
		{
			shuffleIndex[i] =  _shuffleIndexList[i].ToString();
		}
		
		string shuffleList = String.Join(";", shuffleIndex);
		UserSettingsSystem.CurrentSave.SetStoredValue(EEnvDict.Global, "TipsShuffleList", shuffleList);
	}
	
	/// <summary>
	/// Add Shuffled Current Tips to ShuffleList (tips are removed from availableTips)
	/// </summary>
	/// <param name="availableTips"> List of Current Available Tips</param>
	private void AddShuffleToList(List<TipsData> availableTips)
	{
		int maxCount = availableTips.Count;
		if (_shuffleIndexList == null) {
			_shuffleIndexList = new List<int>(maxCount);
		}
		for (int i = 0; i < maxCount; ++i)
		{
			int indexInAvailableTips = Random.Range(0, availableTips.Count);
			TipsData randomTips = availableTips[indexInAvailableTips];
			
			// Converts the position in the shrinking availableTips list back to a stable _tipsData
			// index, so the order can be stored as plain integers.
			int indexInTipsData = _tipsData.IndexOf(randomTips);
			_shuffleIndexList.Add(indexInTipsData);
			
			// Removing the picked tip makes this a draw without replacement: each available tip
			// appears exactly once per pass, e.g. 4 tips give 4 distinct indices.
			availableTips.RemoveAt(indexInAvailableTips);
		}
	}
	
	/// <summary>
	/// Initialize UI element based on particulary tipss
	/// </summary>
	/// <param name="tips">the tipss element data</param>
	private void InitializeFromTips(TipsData tips)
	{
		if (tips == null) {
			return;
		}
		
		if (_tipsImage != null) {
			_tipsImage.spriteName = tips.SpriteName;
			_tipsImage.MakePixelPerfect();
		}
		
		if (_tipsDescription != null) {
			_tipsDescription.KeyLoc = tips.DescKeyLoc;
		}
	}
	
	/// <summary>
	/// When Tips are displayed, the loading feedback change position for lisibility reasons
	/// </summary>
	private void MoveLoadingFeedback()
	{
		if (_loadingFeedback != null && _loadingFeedbackPosWithTips != null) {
			_loadingFeedback.position = _loadingFeedbackPosWithTips.position;
		}
	}
	
	/// <summary>
	/// Change Tips GUI visibility
	/// </summary>
	private void DisableTips()
	{
		if (_tipsImage != null) {
			_tipsImage.enabled = false;
		}
		
		if (_tipsDescription != null) {
			_tipsDescription.enabled = false;
			// The label component is disabled on its own as well, so disabling _tipsDescription
			// alone does not hide the text.
			_tipsDescription.GetComponent<UILabel>().enabled = false;
		}
	}
	
	/// <summary>
	/// Change Tips based on time passed since last display tips.
	/// </summary>
	/// <param name="deltaTime">Engine Timer</param>
	private void UpdateTipsTimer(float deltaTime)
	{
		_tipsTimer += deltaTime;
		if (_tipsTimer > _tipsDuration)
		{
			// Subtracting instead of resetting to zero carries the overshoot forward, so tips keep
			// a steady period: with 3.0s and a 3.1s tick, the next change comes 2.9s later.
			_tipsTimer -= _tipsDuration;
			ValbezoDebug.Log("Next Tips !");
			TipsData newTips = SelectTips();
			// With no tip the previous one stays on screen until the next period.
			if (newTips == null) {
				return;
			}
			InitializeFromTips(newTips);
		}
	}
	
	/// <summary>
	/// Update tips display
	/// </summary>
	private void Update()
	{		
		if (_enabledTips)
		{
			// Check if Image must be changed
			UpdateTipsTimer(Time.deltaTime);
		}	
	}
	
	/// <summary>
	/// Initialize GUI Tips
	/// </summary>
	private void Awake()
	{
		if (_enabledTips)
		{
			// Tips are selected once here so the first one shows before any Update tick; the
			// feedback is moved only when a tip is shown.
			TipsData newTips = SelectTips();
			if (newTips == null) {
				DisableTips();
				return;
			} else {
				InitializeFromTips(newTips);
				MoveLoadingFeedback();
			}
		}
		else
		{
			DisableTips();
		}
	}
	
}
