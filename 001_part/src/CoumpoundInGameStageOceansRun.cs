/*
 * Runs the in-game session as a composite stage that owns the gameplay stage and its HUD, pause,
 * exit-pause, continue, game-over and menu-background stages, and changes state by leaving one
 * child stage and entering another. Entering builds a per-level leaderboard model and starts
 * gameplay with the HUD. Leaving tears down whichever branch is showing and disposes that model. A
 * lost run goes from GameOver to the continue screen, then either back into play through Continue
 * or on through CheckGameOver to the boss-fish ending or the game-over screen, from which Restart
 * replays the level. Resuming takes two steps: OnResume shows the exit-pause stage and
 * ReallyResume later unpauses gameplay.
 */
using UnityEngine;
using System.Collections.Generic;
using Valbezo.Extensions;

public class CoumpoundInGameStageOceansRun : PausableStage
{
    #region SerializedFields

    [SerializeField] private InGameStageOceanRun _gameplayStage;
    [SerializeField] private AbstractStage _inGameMenuStage;
    [SerializeField] private AbstractStage _pauseMenuStage;
    [SerializeField] private AbstractStage _exitPauseMenuStage;
    [SerializeField] private AbstractStage _continueStage;
    [SerializeField] private AbstractStage _gameOverStage;
    [SerializeField] private AbstractStage _inGameMenusBackground;

    #endregion

    /// <summary>
    /// Created in OnEnterStage and disposed in OnLeaveStage, so it is null until the first entry.
    /// </summary>
    private LeaderboardModelController _leaderboardModel;
    public LeaderboardModelController LeaderboardModel { get { return _leaderboardModel; } }

    /// <summary>
    /// Only suspension is handled; coming back does not resume, so the session stays paused until
    /// the player resumes it.
    /// </summary>
    void OnApplicationPause(bool pause)
    {
        if (pause)
        {
            if (Active && !Paused)
                Pause();
        }
    }

    /// <summary>
    /// This can fire together with OnApplicationPause; the Active &amp;&amp; !Paused guard stops a
    /// second Pause call.
    /// </summary>
    void OnApplicationFocus(bool focus)
    {
        if (!focus)
        {
            if (Active && !Paused)
                Pause();
        }
    }

    #region TransitionActions

    /// <summary>
    /// Works from play or from the pause menu, and always lands on the continue screen rather than
    /// the game-over screen.
    /// </summary>
    public void GameOver()
    {
        if (!_continueStage.Active && !_gameOverStage.Active)
        {
            // If paused, the HUD is already gone and only the pause menu has to be left; otherwise
            // gameplay is frozen and the HUD hidden first.
            if (_gameplayStage.Paused)
                _pauseMenuStage.LeaveStage();
            else
            {
                _gameplayStage.Pause();
                _inGameMenuStage.LeaveStage();
            }
            _continueStage.EnterStage();
            MusicManager.Instance.OnPause();
        }
        else
        {
            ValbezoDebug.LogError("[CoumpoundInGameStageOceansRun] Already in GameOver!");
        }
        // Runs in the error branch too, so the background is brought back into line with the HUD
        // even when the call was rejected.
        CheckBackgroundInGameMenusState();
    }

    /// <summary>
    /// The boss-fish ending replaces the game-over screen, so the background is faded out whatever
    /// branch ran.
    /// </summary>
    void BossFishAfterContinue()
    {
        if (_continueStage.Active)
        {
            _continueStage.LeaveStage();
            _gameplayStage.BossFishGameOver();
        }
        else
        {
            ValbezoDebug.LogError("[CoumpoundInGameStageOceansRun] Try to play the boss fish game over not from the continue stage.");
        }

        FadeOutBackground();
    }

    /// <summary>
    /// Called once the continue screen is declined; the boss-fish flag on gameplay picks which
    /// ending is played.
    /// </summary>
    public void CheckGameOver()
    {
        if (_gameplayStage.BossFishIsActive)
        {
            BossFishAfterContinue();
        }
        else
        {
            ReallyGameOver();
        }
    }

    /// <summary>
    /// Two valid entry points: from the continue screen, or straight from play or pause, in which
    /// case the continue screen is skipped.
    /// </summary>
    public void ReallyGameOver()
    {
        if (_continueStage.Active)
        {
            _continueStage.LeaveStage();
            _gameOverStage.EnterStage();
            // The screen is entered before gameplay's GameOver saves the best score, so it can
            // tell a new best from the old one.
            _gameplayStage.GameOver();
        }
        else if (!_gameOverStage.Active)
        {
            if (_gameplayStage.Paused) { _pauseMenuStage.LeaveStage(); }
            else
            {
                _gameplayStage.Pause();
                _inGameMenuStage.LeaveStage();
            }
            _gameOverStage.EnterStage();
            _gameplayStage.GameOver();
        }
        else
        {
            ValbezoDebug.LogError("[CoumpoundInGameStageOceansRun] go to GameOver but either not in Continue or already in GameOver!");
        }

        // Runs in all three branches, including the error one.
        OceanRunSoundManager.Instance.OnExitScene();
        CheckBackgroundInGameMenusState();
    }

    /// <summary>
    /// Only valid while the continue screen is up; gameplay is revived and then unpaused, and the
    /// HUD comes back.
    /// </summary>
    public void Continue()
    {
        if (_continueStage.Active)
        {
            _continueStage.LeaveStage();
            _inGameMenuStage.EnterStage();
            _gameplayStage.Continue();
            _gameplayStage.Resume();
            MusicManager.Instance.OnResume();
        }
        else
        {
            ValbezoDebug.LogError("[CoumpoundInGameStageOceansRun] Continue not in GameOver!");
        }
        CheckBackgroundInGameMenusState();
    }

    public void Restart()
    {
        if(!_gameOverStage.Active)
        {
            ValbezoDebug.LogError("[CoumpoundInGameStageOceansRun] Trying to restart while not in game over.");
            return;
        }

        _gameOverStage.LeaveStage();

        // The static camera flag is cleared before gameplay is left and entered again.
        InGameStageOceanRun.deactivateCamera = false;


        // Leaving gameplay and entering it again inside ResetMenusStages is what restarts the
        // level.
        _gameplayStage.LeaveStage();
        ResetMenusStages();

        _inGameMenuStage.EnterStage();

        MusicManager.Instance.OnResume();

        CheckBackgroundInGameMenusState();
    }

    /// <summary>
    /// Shared by OnEnterStage and Restart. Each hook runs only when the serialized stage has that
    /// subtype; the game-over hook runs before gameplay is entered and StartGame runs after.
    /// </summary>
    void ResetMenusStages()
    {
        if (_gameOverStage.GetType().IsDerivedFromType(typeof(HUDPauseStage)))
            ((HUDPauseStage)_gameOverStage).OnEnterGameplayStage();

        _gameplayStage.EnterStage();

        if (_inGameMenuStage.GetType().IsDerivedFromType(typeof(HUDInGameStage)))
            ((HUDInGameStage)_inGameMenuStage).StartGame();
    }
    #endregion

    #region TransitionCalls

    /// <summary>
    /// Hands the shared list to each of the seven child stages in a fixed order, which sets the
    /// order they are gathered in.
    /// </summary>
    protected override void OnGatherInitializationList(ref List<AbstractStage> gatheredStages)
    {
        _gameplayStage.GatherInitializationList(this, ref gatheredStages);
        _inGameMenuStage.GatherInitializationList(this, ref gatheredStages);
        _pauseMenuStage.GatherInitializationList(this, ref gatheredStages);
        _exitPauseMenuStage.GatherInitializationList(this, ref gatheredStages);
        _continueStage.GatherInitializationList(this, ref gatheredStages);
        _gameOverStage.GatherInitializationList(this, ref gatheredStages);
        _inGameMenusBackground.GatherInitializationList(this, ref gatheredStages);
    }

    protected override void OnEnterStage()
    {
        base.OnEnterStage();

        var level = _gameplayStage.CurrentLevelIndex;
        // A negative index is clamped to 0 and the "000" format pads to three digits: level -1
        // gives "level000BestScore" and level 7 gives "level007BestScore".
        level = level < 0 ? 0 : level;
        _leaderboardModel = new LeaderboardModelController("level" + level.ToString("000") + "BestScore",
                                                            20,
                                                            new Valbezo.RankingReaderFilter(Valbezo.ERankingReaderPopulationFilter.FriendsAroundMe, 
                                                                                          Valbezo.ERankingReaderSpanFilter.All),
                                                            new Valbezo.RankingReaderFilter(Valbezo.ERankingReaderPopulationFilter.WorldAroundMe,
                                                                                          Valbezo.ERankingReaderSpanFilter.All));

        ResetMenusStages();

        _inGameMenuStage.EnterStage();

        HighLevelGameFlow.AchievementPlayTheGameSeveralDaysInARow();
        HighLevelGameFlow.AchievementUnlockEpisode(level);

        CheckBackgroundInGameMenusState();
        MusicManager.Instance.OnInGameEnter();
        OceanRunSoundManager.Instance.StartLevel();
        System.GC.Collect();
    }

    /// <summary>
    /// The branch follows whatever stage covers gameplay: the game-over screen, the pause menu, or
    /// the HUD.
    /// </summary>
    protected override void OnLeaveStage()
    {
        base.OnLeaveStage();

        if (_gameOverStage.Active)
        {
            _gameOverStage.LeaveStage();
            _gameplayStage.LeaveStage();
        }
        else if (_gameplayStage.Paused)
        {
            _pauseMenuStage.LeaveStage();
            _gameplayStage.LeaveStage();
        }
        else
        {
            _inGameMenuStage.LeaveStage();
            _gameplayStage.LeaveStage();
        }
        _inGameMenusBackground.LeaveStage();

        MusicManager.Instance.OnMenuEnter();
        _leaderboardModel.Dispose();
    }

    /// <summary>
    /// Pausing is refused when the HUD is not showing, the game is already paused, or the character
    /// is dying; in that case Resume is called instead.
    /// </summary>
    protected override void OnPause()
    {
        if (_inGameMenuStage.Active && !_pauseMenuStage.Active && !_gameplayStage.Paused && !_gameplayStage.MainCharacter.Dying)
        {
            _gameplayStage.Pause();
            _inGameMenuStage.LeaveStage();
            _pauseMenuStage.EnterStage();

            MusicManager.Instance.OnPause();
            OceanRunSoundManager.Instance.OnPause();
        }
        else
        {
            ValbezoDebug.LogWarning("[CoumpoundInGameStageOceansRun] Attempt to pause the game while not in game!");
            Resume();
        }
        CheckBackgroundInGameMenusState();
    }

    /// <summary>
    /// Gameplay stays paused here; only the exit-pause stage is shown, and ReallyResume must be
    /// called afterwards to unpause and bring back the HUD.
    /// </summary>
    protected override void OnResume()
    {
        if (!_inGameMenuStage.Active && _pauseMenuStage.Active && _gameplayStage.Paused)
        {
            _pauseMenuStage.LeaveStage();
            _exitPauseMenuStage.EnterStage();

            MusicManager.Instance.OnResume();
            OceanRunSoundManager.Instance.OnResume();
            System.GC.Collect();
        }
        else
        {
            ValbezoDebug.LogWarning("[CoumpoundInGameStageOceansRun] Attempt to resume the game while not in pause!");
        }
        CheckBackgroundInGameMenusState();
    }

    public void ReallyResume()
    {
        _gameplayStage.Resume();

        // FADE_IN is set only while the exit-pause stage is left and reset to NONE, so the HUD
        // enters with no transition.
        MenuTransitionManager.Instance.SetTransition(MenuTransitionManager.EMenuTransition.FADE_IN);
        _exitPauseMenuStage.LeaveStage();
        MenuTransitionManager.Instance.SetTransition(MenuTransitionManager.EMenuTransition.NONE);

        _inGameMenuStage.EnterStage();
        CheckBackgroundInGameMenusState();
    }

    /// <summary>
    /// Keeps the background visible exactly when the HUD is hidden; if the two already disagree in
    /// the expected way, nothing happens.
    /// </summary>
    void CheckBackgroundInGameMenusState()
    {
        if (_inGameMenusBackground.Active && _inGameMenuStage.Active)
            FadeOutBackground();
        else if (!_inGameMenusBackground.Active && !_inGameMenuStage.Active)
            FadeInBackground();
    }

    void FadeInBackground()
    {
        // The transition mode is set around the enter call and reset to NONE, so later stage
        // changes are not faded.
        MenuTransitionManager.Instance.SetTransition(MenuTransitionManager.EMenuTransition.FADE_IN);
        _inGameMenusBackground.EnterStage();
        System.GC.Collect();
        MenuTransitionManager.Instance.SetTransition(MenuTransitionManager.EMenuTransition.NONE);
    }

    void FadeOutBackground()
    {
        // Uses the same FADE_IN mode as FadeInBackground, then resets it to NONE.
        MenuTransitionManager.Instance.SetTransition(MenuTransitionManager.EMenuTransition.FADE_IN);
        _inGameMenusBackground.LeaveStage();
        MenuTransitionManager.Instance.SetTransition(MenuTransitionManager.EMenuTransition.NONE);
    }
    #endregion
}
