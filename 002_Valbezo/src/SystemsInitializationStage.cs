/*
 * Runs start-up as a state machine driven by Update: when no step is pending, each frame advances
 * _currentInitializationStep and runs one step. A step sets _withinInitialization to true and
 * clears it when done, often from a completion callback, so later frames wait for it. Steps 0 to
 * 20 start services in a fixed order, show the loading stage, gather the next stage's init list
 * and start the debug console. From step 21 on, the default branch calls Init on the gathered
 * stages for about 50 ms per frame, picking up where it stopped. When all are done, one frame logs
 * loading times and the next hands over to _nextStage.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Diagnostics;
using Valbezo;

/// <summary>
/// Supplies the IUserGameCenterConfig names through Achievements and Leaderboards, and passes
/// itself to UserGameCenter at step 12.
/// </summary>
public class SystemsInitializationStage : ConcurentStages, IUserGameCenterConfig
{
    /// <summary>
    /// Required: it is used without a null check at step 19 and in GoToNextStage, while
    /// _loadingStage may be left unset.
    /// </summary>
    [SerializeField] AbstractStage _nextStage = null;
    [SerializeField] AbstractStage _loadingStage = null;
    /// <summary>
    /// These defaults apply only when the inspector gives no other value, and callers read them
    /// through Achievements.
    /// </summary>
    [SerializeField] string[] _achievementsNames = {
        "Achievement_01_CompleteLevelX",
        "Achievement_02_GetXGoldStar",
        "Achievement_03_CollectMediumHeightItem",
        "Achievement_04_UnlockEpisodeX",
        "Achievement_05_CollectSeaHorsesWithMagnet",
        "Achievement_06_PlayTheGameSeveralDaysInARow",
        "Achievement_07_BreakElementsWithBoost",
        "Achievement_08_BounceOnJellyfishes",
        "Achievement_09_LastingShield",
        "Achievement_10_CollectHighHeightItem",
        "Achievement_11_CollectSeaHorsesInOneGame",
        "Achievement_12_ReachXMetersInLevelY",
        };
    [SerializeField] string[] _leaderboardNames = 
    {
        "totalBestScore",
        "level000BestScore",
        "level001BestScore",
        "level002BestScore",
        "level003BestScore",
        "level004BestScore",
        "level005BestScore",
        "level006BestScore",
        "level007BestScore",
        "level008BestScore",
        "level009BestScore",
        "level010BestScore",
        "level011BestScore",
        "level012BestScore",
        "level013BestScore",
        "level014BestScore",
        "level015BestScore",
        "level016BestScore",
        "level017BestScore",
        "level018BestScore",
        "level019BestScore",
        "level020BestScore",
        "level021BestScore",
        "level022BestScore",
        "level023BestScore",
        "level024BestScore",
        "level025BestScore",
        "level026BestScore",
        "level027BestScore",
        "level028BestScore",
        "level029BestScore",
    };

    /// <summary>
    /// If unset, step 5 logs an error and records the age criteria as not met instead of asking the
    /// player.
    /// </summary>
    [SerializeField] COPPAPopup _coppaPopup = null;
    [SerializeField] DebugConsole _debugConsole = null;

    /// <summary>
    /// Starts at -1 so the first increment gives step 0, and every value above 20 runs the default
    /// branch.
    /// </summary>
    int _currentInitializationStep = -1;
    bool _systemsAreInitialized = false;
    /// <summary>
    /// Stays true while a step's work is pending, and Update does not advance until it goes false.
    /// So every step must clear it on every path, or the whole sequence stops at that step.
    /// </summary>
    bool _withinInitialization = false;

    List<AbstractStage> _gatheredInitList = new List<AbstractStage>();
    /// <summary>
    /// Index of the next gathered stage to Init, and it survives across frames so the time-sliced
    /// loop can resume.
    /// </summary>
    int _cursorInInitList = 0; 
    /// <summary>
    /// Counts the false returns from Init for the current entry and goes back to 0 when that entry
    /// succeeds. Here it is used only in the loading-time label.
    /// </summary>
    int _numberOfInitForOneStage = 0;
    /// <summary>
    /// Makes LogLoadingTimes run on exactly one frame, before the frame that leaves the stage.
    /// </summary>
    bool _loadingTimesLogged = false;

    public string[] Achievements { get { return _achievementsNames; } }
    public string[] Leaderboards { get { return _leaderboardNames; } }

    void Update()
    {
        if (StageIsActive == false)
            return;
        
        // After completion, one frame logs the times and the following frame changes stage, so the
        // two never happen in the same Update.
        if (_systemsAreInitialized == true)
        {
            if (_loadingTimesLogged == false)
            {
                LogLoadingTimes();
                _loadingTimesLogged = true;
            }
            else
            {
                GoToNextStage();
            }
            return;
        }

        if (_withinInitialization == false)
        {
            // The step number goes up before the switch. So a step that finishes at once still
            // leaves the next step for the next frame, and at most one numbered step runs per
            // frame.
            _currentInitializationStep++;
            switch(_currentInitializationStep)
            {
                case 0:
                    UnityEngine.Debug.Log("[SystemsInitializationStage] InitializePlatformBridge");
                    AddNameInLoadingTimes("InitializePlatformBridge");
                    InitializePlatformBridge();
                    break;
            
                case 1:
                    ValbezoDebug.Log("[SystemsInitializationStage] InitializeNotifications");
                    AddNameInLoadingTimes("InitializeNotifications");
                    InitializeNotifications();
                    break;

                case 2:
                    ValbezoDebug.Log("[SystemsInitializationStage] InitializeUserSettings");
                    AddNameInLoadingTimes("InitializeUserSettings");
                    InitializeUserSettings();
                    break;

                case 3:
                    ValbezoDebug.Log("[SystemsInitializationStage] InitializeLiveVariables");
                    AddNameInLoadingTimes("InitializeLiveVariables");
                    InitializeLiveVariables();
                    break;

                case 4:
                    ValbezoDebug.Log("[SystemsInitializationStage] InitializeAudio");
                    AddNameInLoadingTimes("InitializeAudio");
                    InitializeAudio();
                    break;

                case 5:
                    ValbezoDebug.Log("[SystemsInitializationStage] InitializeCOPPA");
                    AddNameInLoadingTimes("InitializeCOPPA");
                    InitializeCOPPA();
                    break;

                case 6:
                    ValbezoDebug.Log("[SystemsInitializationStage] InitializeAds");
                    AddNameInLoadingTimes("InitializeAds");
                    InitializeAds();
                    break;

                case 7:
                    ValbezoDebug.Log("[SystemsInitializationStage] InitializePushNotifications");
                    AddNameInLoadingTimes("InitializePushNotifications");
                    InitializePushNotifications();
                    break;

                case 8:
                    ValbezoDebug.Log("[SystemsInitializationStage] InitializeLocalNotifications");
                    AddNameInLoadingTimes("InitializeLocalNotifications");
                    InitializeLocalNotifications();
                    break;

                case 9:
                    ValbezoDebug.Log("[SystemsInitializationStage] InitializeAnalytics");
                    AddNameInLoadingTimes("InitializeAnalytics");
                    InitializeAnalytics();
                    break;

                case 10:
                    ValbezoDebug.Log("[SystemsInitializationStage] InitializeGetMoreGames");
                    AddNameInLoadingTimes("InitializeGetMoreGames");
                    InitializeGetMoreGames();
                    break;

                case 11:
                    ValbezoDebug.Log("[SystemsInitializationStage] InitializeRateThisApp");
                    AddNameInLoadingTimes("InitializeRateThisApp");
                    InitializeRateThisApp();
                    break;

                case 12:
                    ValbezoDebug.Log("[SystemsInitializationStage] InitializeGameCenter");
                    AddNameInLoadingTimes("InitializeGameCenter");
                    InitializeGameCenter();
                    break;

                case 13:
                    ValbezoDebug.Log("[SystemsInitializationStage] InitializeDistantSave");
                    AddNameInLoadingTimes("InitializeDistantSave");
                    InitializeDistantSave();
                    break;

                case 14:
                    ValbezoDebug.Log("[SystemsInitializationStage] InitializeFacebook");
                    AddNameInLoadingTimes("InitializeFacebook");
                    InitializeFacebook();
                    break;

                case 15:
                    ValbezoDebug.Log("[SystemsInitializationStage] InitializeShop");
                    AddNameInLoadingTimes("InitializeShop");
                    InitializeShop();
                    break;

                case 16:
                    ValbezoDebug.Log("[SystemsInitializationStage] InitializeFabZat");
                    AddNameInLoadingTimes("InitializeFabZat");
                    InitializeFabZat();
                    break;

                case 17:
                    ValbezoDebug.Log("[SystemsInitializationStage] InitializeGooglePlus");
                    AddNameInLoadingTimes("InitializeGooglePlus");
                    InitializeGooglePlus();
                    break;

                case 18:
                    ValbezoDebug.Log("[SystemsInitializationStage] Displaying loading stage!");
                    AddNameInLoadingTimes("Displaying loading stage");
                    // The loading stage is entered before the next stages are gathered and
                    // initialized, so it is already shown during the time-sliced work.
                    if (_loadingStage != null)
                    {
                        _loadingStage.EnterStage();
                    }
                    break;

                case 19:
                    ValbezoDebug.Log("[SystemsInitializationStage] Initialize next stages!");
                    AddNameInLoadingTimes("GatherInitializationList");
                    // The list is cleared and the cursor reset before _nextStage fills the list by
                    // ref, so entries from an earlier pass are not run again.
                    _gatheredInitList.Clear();
                    _cursorInInitList = 0;
                    _nextStage.GatherInitializationList(this, ref _gatheredInitList);
                    break;

                case 20:
                    ValbezoDebug.Log("[SystemsInitializationStage] Initialize Debug console!");
                    AddNameInLoadingTimes("InitializeDebugConsole");
                    InitializeDebugConsole();
                    break;

                // The elapsed time is checked only between Init calls, so one slow Init can run
                // past the budget. For example, if each Init takes 20 ms, the checks at 0, 20 and
                // 40 ms pass and the check at 60 ms stops the loop, so three calls run that frame.
                default:
                    {
                        int loopCount = 0;
                        Stopwatch timer = Stopwatch.StartNew();
                        while (timer.ElapsedMilliseconds < 50)
                        {
                            loopCount++;

                            // With an empty list this check is true on the first pass, and
                            // initialization finishes on the first frame of the default branch.
                            if (_cursorInInitList >= _gatheredInitList.Count)
                            {
                                MakeTheHeapLarger();
                                _systemsAreInitialized = true;
                                break;
                            }

                            AddNameInLoadingTimes("InitStageAtIndex" + _cursorInInitList + " ( " + _gatheredInitList[_cursorInInitList].name + "), InitNumber = " + _numberOfInitForOneStage);

                            // A false result means that stage is not finished yet. The cursor
                            // stays put, so the same entry is called again, in the same frame if
                            // time remains.
                            if (_gatheredInitList[_cursorInInitList].Init() == true)
                            {
                                _cursorInInitList++;
                                _numberOfInitForOneStage = 0;
                            }
                            else
                            {
                                _numberOfInitForOneStage++;
                            }
                        }
                        // loopCount is the number of Init calls made during this frame's budget.
                        UnityEngine.Debug.Log("[SystemsInitializationStage] Count = " + loopCount);
                    }
                    break;
            }
        }
    }

    LoadingTimes _loadingTimes = new LoadingTimes();

    void AddNameInLoadingTimes(string name)
    {
        _loadingTimes.AddName(name);
    }

    void SetTimeInLoadingTimes(float time)
    {
        _loadingTimes.SetTime(time);
    }

    void LogLoadingTimes()
    {
        _loadingTimes.Log("SystemsInitializationStage");
    }

    #region Systems init

    /// <summary>
    /// Step 0 waits until PlatformBridge calls back.
    /// </summary>
    void InitializePlatformBridge()
    {
        _withinInitialization = true;
        PlatformBridge.Instance.Initialize(() => {
            _withinInitialization = false;
        });
    }

    void InitializeNotifications()
    {
        _withinInitialization = true;

        NotificationsManager.Initialize();

        _withinInitialization = false;
    }
        
    void InitializeUserSettings()
    {
        // This build-config switch lets a build skip the system, and the step then finishes in the
        // same frame.
        if (BuildConfigVariables.Instance.GetVariableAsBool("valbezo.usersettings.disabled") == true)
        {
            _withinInitialization = false;
        }
        else
        {
            _withinInitialization = true;
            UserSettingsSystem.Instance.Initialize(() => {
                _withinInitialization = false;
            });
        }
    }

    void InitializeLiveVariables()
    {
        // Works the same way as the user-settings switch: if the flag is true, nothing is started
        // and the step ends at once.
        if (BuildConfigVariables.Instance.GetVariableAsBool("valbezo.livevariables.disabled") == true)
        {
            _withinInitialization = false;
        }
        else
        {
            _withinInitialization = true;
            LiveVariablesSystem.Instance.Initialize(() => {
                _withinInitialization = false;
            });
        }
    }

    void InitializeAudio()
    {
        _withinInitialization = true;
        SystemAudio.Initialize(() => {
            _withinInitialization = false;
        });
    }

    /// <summary>
    /// Waits first for LegalTermsSystem to initialize. If no age criteria are stored yet, it shows
    /// the popup and stays pending until the player picks an option.
    /// </summary>
    void InitializeCOPPA()
    {
        _withinInitialization = true;
        LegalTermsSystem.Instance.Initialize(() => {
            if (LegalTermsSystem.Instance.IsAgeCriteriaSet == false)
            {
                if (_coppaPopup != null)
                {
                    // The order matters: the first action records the criteria as met and the
                    // second as not met, and either one ends the step.
                    object[] popupArguments = new object[] {
                        new System.Action(() => {
                            LegalTermsSystem.Instance.AgeCriteriaMet = true;
                            _withinInitialization = false;
                        }),
                        new System.Action(() => {
                            LegalTermsSystem.Instance.AgeCriteriaMet = false;
                            _withinInitialization = false;
                        }),
                    };
                    NotificationsManager.AskForPopup(_coppaPopup, (PopupArguments)popupArguments, false);
                }
                else
                {
                    ValbezoDebug.LogError("[SystemsInitializationStage] No COPPA popup!!");
                    LegalTermsSystem.Instance.AgeCriteriaMet = false;
                    _withinInitialization = false;
                }
            }
            else
            {
                _withinInitialization = false;
            }
        });
    }

    void InitializeAds()
    {
        _withinInitialization = true;
        // InitAllAds is given no callback, so nothing here waits for it to complete.
        Ads.Instance.InitAllAds();

        _withinInitialization = false;
    }

    void InitializePushNotifications()
    {
        _withinInitialization = true;
        SystemPushNotification.Instance.Initialize(() => {
            _withinInitialization = false;
        });
    }

    void InitializeLocalNotifications()
    {
        _withinInitialization = true;
        LocalNotification.Instance.Initialize(() => {
            _withinInitialization = false;
        });
    }

    /// <summary>
    /// This step, like the ones for GetMoreGames, RateThisApp and Shop, only checks that a
    /// singleton exists and logs an error if it is null. It never blocks and always finishes in the
    /// same frame.
    /// </summary>
    void InitializeAnalytics()
    {
        _withinInitialization = true;
        if (Analytics.instance == null)
        {
            ValbezoDebug.LogError("[SystemsInitializationStage] Valbezo.Analytics.Instance is null on this platform... This should not happen.");
        }

        _withinInitialization = false;
    }

    void InitializeGetMoreGames()
    {
        _withinInitialization = true;
        if (ValbezoGetMoreGames.Instance == null)
        {
            ValbezoDebug.LogError("[SystemsInitializationStage] ValbezoGetMoreGames.Instance is null on this platform... This should not happen.");
        }
        if (Valbezo.GetMoreGames.instance == null)
        {
            ValbezoDebug.LogError("[SystemsInitializationStage] Valbezo.GetMoreGames.Instance is null on this platform... This should not happen.");
        }

        _withinInitialization = false;
    }

    void InitializeRateThisApp()
    {
        _withinInitialization = true;
        if (RateThisApp.Instance == null)
        {
            ValbezoDebug.LogError("[SystemsInitializationStage] Valbezo.RateThisApp.Instance is null on this platform... This should not happen.");
        }

        _withinInitialization = false;
    }

    void InitializeGameCenter()
    {
        _withinInitialization = true;
        // The result value is ignored, so the sequence goes on whether the login succeeds or
        // fails.
        UserGameCenter.Instance.Initialize(this, (Valbezo.EUserGameCenterResult result) => {
            _withinInitialization = false;
        });
    }

    void InitializeDistantSave()
    {
        _withinInitialization = true;
        DistantUserSettingsSystem.Instance.Initialize(
            () => {
                _withinInitialization = false;
            }
        );
    }

    void InitializeFacebook()
    {
        // Only the exact string "true" skips initialization, so any other value, including other
        // letter cases, starts Facebook with the app id read from build config.
        if (BuildConfigVariables.Instance.GetVariable("valbezo.facebook.disableinit") == "true")
        {
            _withinInitialization = false;
        }
        else
        {
            _withinInitialization = true;
            string appID = BuildConfigVariables.Instance.GetVariable("valbezo.facebook.appid");
            FacebookSystem.Instance.Initialize(appID, () => {
                _withinInitialization = false;
            });
        }

    }

    void InitializeShop()
    {
        _withinInitialization = true;
        if (Shop.Instance == null)
        {
            ValbezoDebug.LogError("[SystemsInitializationStage] Valbezo.Shop.Instance is null on this platform... This should not happen.");
        }

        _withinInitialization = false;
    }

    void InitializeFabZat()
    {
        _withinInitialization = true;
        FabZat.Instance.Initialize(() => {
            _withinInitialization = false;
        });
    }

    void InitializeGooglePlus()
    {
        _withinInitialization = true;
        GooglePlusSystem.Instance.Initialize(() => {
            _withinInitialization = false;
        });
    }

    void InitializeDebugConsole()
    {
        _withinInitialization = true;
        DebugConsoleSystem.Instance.Initialize(() => {
            // The console prefab is created only when the system reports it as enabled and a
            // prefab is assigned, but the step finishes in either case.
            if (DebugConsoleSystem.Instance.IsEnable == true &&
                _debugConsole != null)
            {
                DebugConsoleSystem.Instance.InstantiateDebugConsole(_debugConsole);
            }
            _withinInitialization = false;
        });
    }

    /// <summary>
    /// The loading stage leaves first, then this stage, and only then is _nextStage entered.
    /// </summary>
    void GoToNextStage()
    {
        if (_loadingStage != null)
            _loadingStage.LeaveStage();

        LeaveStage();

        _nextStage.EnterStage();
    }

    void MakeTheHeapLarger()
    {
        // With the default of 0, only an empty table is allocated.
        int increaseSize = BuildConfigVariables.Instance.GetVariableAsInteger("valbezo.systems.increasedheapsize", 0);

        // Each outer slot holds 1024 arrays of 1024 bytes, so a value of 4 allocates 4 × 1024 ×
        // 1024 bytes, 4 MiB of byte arrays, plus the array overhead. Everything becomes
        // unreachable once the method returns, so what lasts is only the size the managed heap
        // grew to.
        object[] table = new object[increaseSize];

        for (int i = 0; i < increaseSize; ++i)
        {
            table[i] = new object[1024];
            object[] subtable = (object[])table[i];

            for (int j = 0; j < 1024; ++j)
            {
                subtable[j] = new byte[1024];
            }
        }
    }
    #endregion
}
