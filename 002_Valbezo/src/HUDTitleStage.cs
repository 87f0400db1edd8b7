/*
 * Sets which title-screen buttons are visible from build config variables and from the current
 * game-center platform and sign-in state. It routes their clicks to game-center UIs, sign-in, the
 * ad or more-games display and the exit popup. Entering the stage sets visibility, shows the
 * Google Plus element, loads distant user settings from cache and subscribes to external save
 * changes; leaving undoes the Plus element and the subscription. Update runs each frame while the
 * stage is active: it refreshes the sign-in buttons, shows the Google sign-in popup at most once
 * per save, and opens the exit popup on the back input.
 */
using UnityEngine;
using System.Collections.Generic;
using Valbezo;

public class HUDTitleStage : MenuStage 
{
	/// <summary>
	/// One button group per set of game-center platforms; each group decides its own visibility
	/// from the current platform.
	/// </summary>
	[SerializeField] private List<UserGameCenterButtons> _perGameCenterButtons = new List<UserGameCenterButtons>();

	[SerializeField] private GameObject _getMoreGameButton = null;
	[SerializeField] private GameObject _facebookButton = null;
	[SerializeField] private AbstractValbezoPopup _GoogleRegisterPopup;

	[SerializeField] private GameObject _gameCenterCommonBackground = null;
	[SerializeField] private GameObject _gameCenterController = null;
	
	[SerializeField] private GameObject _exitButton = null;
	[SerializeField] private QuitPopup _exitPopup = null;
	[SerializeField] private ValbezoAdPopup _valbezoAdpopup = null;
	
	public bool HasAlreadyLaunchGooglePopup
	{
		get {
			bool hasLaunched = false;
			// A successful lookup forces true whatever value was stored, so only a missing entry
			// reads as not launched.
			if(UserSettingsSystem.CurrentSave.GetStoredValue(EEnvDict.Player, "hasAlreadyLaunchGooglePopup", out hasLaunched))
			{
				hasLaunched = true;
			}
			return hasLaunched;
		}
		private set {
			UserSettingsSystem.CurrentSave.SetStoredValue(EEnvDict.Player,"hasAlreadyLaunchGooglePopup", value);
		}
	}
	
	protected override void OnEnterStage ()
	{
		base.OnEnterStage ();

		HandleGameCenterButtons();

		if (_getMoreGameButton != null) {
			NGUITools.SetActive (_getMoreGameButton, GetMoreGames.instance.IsEnabled());
		}
		
		if (_facebookButton != null) {
			bool isEnable = FacebookSystem.Instance.IsEnabled;
			
			bool isEnableMenuCall = false;
			// A missing variable counts as false, and the button then depends on the Facebook
			// system alone.
			if (BuildConfigVariables.Instance.ContainsVariable ("valbezo.menu.enableFacebookMenu")) {
				isEnableMenuCall = BuildConfigVariables.Instance.GetVariableAsBool ("valbezo.menu.enableFacebookMenu");
			}
			
			NGUITools.SetActive (_facebookButton, isEnable || isEnableMenuCall);
		}

		if(GooglePlusSystem.Instance.IsEnable)
		{
			GooglePlusSystem.Instance.DisplayPlus();
		}
		
		if(_exitButton != null)
		{
			HandleButtonExitGame();
		}

		// The load result is ignored; the subscription below reloads whenever an external change
		// to the save is reported.
		DistantUserSettingsSystem.Instance.LoadFromCacheAndAutoResolveConflicts((EUserSettingsResult res) => {});
		DistantUserSettingsSystem.Instance.OnExternalChangeDetected += OnDistantUserSettingsExternalChange;
	}

	protected override void OnLeaveStage ()
	{
		base.OnLeaveStage ();

		if(GooglePlusSystem.Instance.IsEnable)
		{
			GooglePlusSystem.Instance.HidePlus();
		}

		DistantUserSettingsSystem.Instance.OnExternalChangeDetected -= OnDistantUserSettingsExternalChange;
	}

	public void OnDistantUserSettingsExternalChange()
	{
		ValbezoDebug.Log("[HUDTitleStage] An external change has been detected on the save. We will try to load it immediately.");
		DistantUserSettingsSystem.Instance.LoadFromCacheAndAutoResolveConflicts((EUserSettingsResult res) => {});
	}

	private void Update()
	{
		if(!StageIsActive)
		{
			return;
		}

		// If logout was done elsewhere (in the more game), refresh the buttons.
		foreach (var buttons in _perGameCenterButtons) {
			buttons.RefreshSignInButton();
		}

		//Display singleton GooglePopup if connect with failed while lauching game
		if(NotificationsManager.CurrentPopup == null 
		   && !HasAlreadyLaunchGooglePopup 
		   && UserGameCenter.Instance.Current == EGameCenter.GoogleGameServices)
		{
			LaunchPopupGoogle();	
			// The flag is set even when LaunchPopupGoogle only logs a warning, so the popup is not
			// tried again.
			HasAlreadyLaunchGooglePopup = true;
		}
		
		
		// The back input opens the exit popup only when no other popup is displayed.
		if(KeyboardNavigation.Instance != null && 
		   KeyboardNavigation.Instance.GetMenuInput(KeyboardNavigation.MenuInput.BACK) &&
		   !NotificationsManager.DisplayingPopup )
		{
			OnExitGame();
		}
	}
	
	private void HandleGameCenterButtons()
	{
		bool oneGameCenterUser = false;

		foreach (var buttons in _perGameCenterButtons) {
			// Manage comes first so every group updates its buttons. With the flag first, || would
			// skip the remaining groups once one had returned true.
			oneGameCenterUser = buttons.Manage () || oneGameCenterUser;
		}

		// The controller is toggled along with the background, and only when the background
		// reference is set.
		if (_gameCenterCommonBackground != null)
		{
			NGUITools.SetActive (_gameCenterCommonBackground, oneGameCenterUser);
			NGUITools.SetActive (_gameCenterController, oneGameCenterUser);
        }
	}
	
	private void HandleButtonExitGame()
	{
		// The exit button is destroyed unless the variable exists and is true. Once it is
		// destroyed, Unity's overloaded null comparison makes _exitButton equal null, so later
		// entries skip this.
		if(BuildConfigVariables.Instance.ContainsVariable("valbezo.menu.displayQuitButton"))
		{
			if(!BuildConfigVariables.Instance.GetVariableAsBool("valbezo.menu.displayQuitButton"))
			{
				Object.Destroy(_exitButton);
			}
		}
		else
		{
			Object.Destroy(_exitButton);
		}
	}
	
	private void LaunchPopupGoogle()
	{
		if( _GoogleRegisterPopup != null )
		{
			// The popup receives two text keys, the sign-in handler and a trailing null, in that
			// order.
			object[] parameters = new object[] { "GoogleGameServicesPopup_Title",
												 "GoogleGameServicesPopup_Desc",
												 new System.Action(OnUserGameCenterSignInClick),
												 null };
			NotificationsManager.AskForPopup(_GoogleRegisterPopup, parameters, false);
		}
		else
		{
			ValbezoDebug.LogWarning("[HUDTitleStage] Needed to display google register popup but it was null!");
		}
	}

	private void OnLeaderboardClick()
	{
		// Each game-center click checks for its feature first and only logs an error when the
		// feature is absent.
		if( UserGameCenter.Instance.HasFeature(EUserGameCenterFeatures.LeaderboardsSystemUI) )
		{
			UserGameCenter.Instance.ShowAllLeaderboardsUI();
		}
		else
		{
			ValbezoDebug.LogError("[HUDTitleStage] Current GameCenter has no Leaderboards external UI! Button should have been deactivated!");
		}
	}
	
	private void OnAchievementClick()
	{
		if( UserGameCenter.Instance.HasFeature(EUserGameCenterFeatures.AchievementsSystemUI) )
		{
			UserGameCenter.Instance.ShowAchievementsUI();
		}
		else
		{
			ValbezoDebug.LogError("[HUDTitleStage] Current GameCenter has no Achievements external UI! Button should have been deactivated!");
		}
	}
	
	private void OnGameCenterClick()
	{
		if( UserGameCenter.Instance.HasFeature(EUserGameCenterFeatures.GameCenterSystemUI) )
		{
			UserGameCenter.Instance.ShowGameCenterUI();
		}
		else
		{
			ValbezoDebug.LogError("[HUDTitleStage] Current GameCenter has no GameCenter external UI! Button should have been deactivated!");
		}
	}
	
	private void OnUserGameCenterSignInClick()
	{
		Valbezo.UserGameCenter.Instance.SignIn((EUserGameCenterResult result) => 
        {
            // Only a successful sign-in recomputes the button groups; other results leave them as
            // they were.
            if(result == EUserGameCenterResult.Success)
			{
        		// Hide or show game center stuff depending on GameCenter success or failure.
				HandleGameCenterButtons();
			}
        });
	}
	
	private void OnGetMoreGameClick()
	{
		// The ad popup is used only when it is assigned and the URL variable exists; otherwise the
		// standard more-games display is shown.
		if( _valbezoAdpopup != null && BuildConfigVariables.Instance.ContainsVariable("valbezo.mandogmg.url") ) {
			string urlGMG = BuildConfigVariables.Instance.GetVariable("valbezo.mandogmg.url");
			
			object[] parameters = new object[] { urlGMG };
			NotificationsManager.AskForPopup(_valbezoAdpopup, parameters, false);
		}
		else
		{
			Valbezo.GetMoreGames.instance.DisplayGMG();
		}
	}

    #region Exit Game
	private void OnExitGame()
	{
		NotificationsManager.AskForPopup(_exitPopup, null, false);
	}
    #endregion
	
    /// <summary>
    /// Serialized button set for a group of platforms, shown only when the current game center is
    /// in its platform list.
    /// </summary>
    [System.Serializable]
    private class UserGameCenterButtons
    {
        [SerializeField] private GameObject _signInButton = null;
        [SerializeField] private GameObject _accessGameCenterButton = null;
        [SerializeField] private GameObject _leaderboardButton = null;
        [SerializeField] private GameObject _achievementButton = null;
        [SerializeField] private List<EGameCenter> _platform = new List<EGameCenter>();

        [SerializeField] private bool _shouldIncludeBackground = true;
        private bool includingBackground = true;

        public bool Manage()
	    {
            // For a listed platform, the sign-in button shows while signed out. Each feature
            // button shows only while signed in and when the game center offers that feature.
            if(_platform.Contains(UserGameCenter.Instance.Current))
            {
                UserGameCenter userGameCenter = Valbezo.UserGameCenter.Instance;
                bool isConnected = userGameCenter != null && userGameCenter.IsSignedIn();
                
                SetActiveSafe(_signInButton, !isConnected );
                
                bool hasAccess = userGameCenter.HasFeature(EUserGameCenterFeatures.GameCenterSystemUI);
                SetActiveSafe(_accessGameCenterButton, isConnected && hasAccess);
                
                bool hasLeaderboards = userGameCenter.HasFeature(EUserGameCenterFeatures.LeaderboardsSystemUI);
                SetActiveSafe(_leaderboardButton, isConnected && hasLeaderboards);
                
                bool hasAchievements = userGameCenter.HasFeature(EUserGameCenterFeatures.AchievementsSystemUI);
                SetActiveSafe(_achievementButton, isConnected && hasAchievements);

                // Returns true only if this group includes the background, the user is signed in
                // and at least one feature exists. For example, signed in with leaderboards only
                // and _shouldIncludeBackground set gives true.
                includingBackground = _shouldIncludeBackground && isConnected;
                
                return (includingBackground && (hasAccess 
							|| hasLeaderboards
							|| hasAchievements) );
            }
			else
			{
                // Groups for other platforms hide all their buttons and never ask for the shared
                // background.
                HideAllButtons();
                return false;
            }
        }

        // Only the sign in status is checked for refreshing to prevent calls.
        public void RefreshSignInButton() {
            if(_platform.Contains(UserGameCenter.Instance.Current)) {
                var userGameCenter = Valbezo.UserGameCenter.Instance;
                bool isConnected = (userGameCenter != null && userGameCenter.IsSignedIn());
                SetActiveSafe(_signInButton, !isConnected );
            }
        }

        private void HideAllButtons()
        {
            if(_accessGameCenterButton != null)
            {
                SetActiveSafe(_accessGameCenterButton, false);
            }
            
            if(_signInButton != null)
            {
                SetActiveSafe(_signInButton, false);
            }
            
            if(_leaderboardButton != null)
            {
                SetActiveSafe(_leaderboardButton, false);
            }
            
            if(_achievementButton != null)
            {
                SetActiveSafe(_achievementButton, false);
            }
        }
        
        /// <summary>
        /// Null references are skipped, so a group can leave any button unassigned.
        /// </summary>
        private static void SetActiveSafe(GameObject go, bool enable)
        {
            if(go != null)
            {
                NGUITools.SetActive(go, enable);
            }
        }
    }
}
