/*
 * Spreads the start-up of the in-game stages over several frames. On the first active frame Update
 * shows the optional loading stage, on the next it gathers the init list from the in-game stage,
 * and after that it calls Init on list entries within a 50 ms budget per frame. It moves to the
 * next entry only when Init returns true. Once the list is used up, one frame logs the recorded
 * loading times and the frames after it leave the loading stage and ask the main gameflow for
 * "InGame".
 */
using UnityEngine;
using System.Collections.Generic;

public class InGameStageLoadingDelayerOceanRun : AbstractStage
{
    #region SerializedFields

    [SerializeField] private AbstractStage _inGameStage;
    [SerializeField] private NamedSubStageStage _mainGameflow;
    [SerializeField] private AbstractStage _loadingStage;

    #endregion

    /// <summary>
    /// Starts at -1 so the first increment in Update selects step 0.
    /// </summary>
    private int _currentInitializationStep = -1;
    private bool _inGameIsInitialized = false;
    private bool _withinInitialization = false;
    private List<AbstractStage> _gatheredInitList = new List<AbstractStage>();
    private int _cursorInInitList = 0;
    /// <summary>
    /// Counts the false returns from Init for the current entry; it only appears in the
    /// loading-time label and is reset when the entry finishes.
    /// </summary>
    private int _numberOfInitForOneStage = 0;
    private bool _loadingTimesLogged = false;

    void Update()
    {
        if (!Active)
            return;

        if (_inGameIsInitialized)
        {
            if (_loadingTimesLogged)
            {
                GoToNextStage();
            }
            else
            {
                LogLoadingTimes();
                _loadingTimesLogged = true;
            }
            return;
        }

        if (!_withinInitialization)
        {
            ++_currentInitializationStep;
            switch (_currentInitializationStep)
            {
                case 0:
                    ValbezoDebug.Log("[InGameLoadingDelayedStage] Displaying loading stage!");
                    AddNameInLoadingTimes("Displaying loading stage");

                    if (_loadingStage != null)
                        _loadingStage.EnterStage();

                    break;
                case 1:
                    ValbezoDebug.Log("[InGameLoadingDelayedStage] Initialize next stages!");
                    AddNameInLoadingTimes("GatherInitializationList");

                    _gatheredInitList.Clear();
                    _cursorInInitList = 0;
                    _inGameStage.GatherInitializationList(this, ref _gatheredInitList);
                    break;
                default:
                    System.Diagnostics.Stopwatch stopwatch = System.Diagnostics.Stopwatch.StartNew();
                    int count = 0;
                    // Example: an entry whose Init returns false three times and then true gets
                    // four calls, spread over frames if the 50 ms runs out; only the fourth moves
                    // the cursor.
                    while (stopwatch.ElapsedMilliseconds < 50)
                    {
                        ++count;
                        // The end check comes before any Init call, so an empty list marks loading
                        // done on the first frame of this step.
                        if (_cursorInInitList >= _gatheredInitList.Count)
                        {
                            _inGameIsInitialized = true;
                            break;
                        }

                        AddNameInLoadingTimes("InitStageAtIndex" + _cursorInInitList + " (" +_gatheredInitList[_cursorInInitList].name +"), InitNumber = " + _numberOfInitForOneStage);
                        if (_gatheredInitList[_cursorInInitList].Init())
                        {
                            ++_cursorInInitList;
                            _numberOfInitForOneStage = 0;
                        }
                        else
                        {
                            ++_numberOfInitForOneStage;
                        }
                    }
                    ValbezoDebug.Log("[InGameLoadingDelayedStage] Count = " + count);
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
        _loadingTimes.Log("InGameLoadingDelayedStage");
    }

    void GoToNextStage()
    {
        // The loading stage is optional and is left only if it was shown.
        if (_loadingStage != null && _loadingStage.Active)
            _loadingStage.LeaveStage();

        // The stage name must match one known to the main gameflow. Leaving the menus leaves this
        // stage with them.
        _mainGameflow.GoToStage("InGame");
    }
}
