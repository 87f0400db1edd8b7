/*
 * Top-level game stage that drives four child stages: gameplay (pausable), in-game menu, pause
 * menu and game over. On entering, gameplay and the in-game menu start. Pausing swaps the in-game
 * menu for the pause menu. GameOver closes whichever menu is shown, pauses gameplay if needed and
 * opens game over, and Continue undoes that. Leaving works out which menu is active from the
 * game-over and Paused states.
 */
using UnityEngine;
using System.Collections.Generic;

public class BasicGameStage : PausableStage
{
	[SerializeField]	private PausableStage	_gameplayStage;
	[SerializeField]	private AbstractStage	_inGameMenuStage;
	[SerializeField]	private AbstractStage	_pauseMenuStage;
	[SerializeField]	private AbstractStage	_gameOverStage;
	
	public void GameOver()
	{
		if (!_gameOverStage.StageIsActive)
		{
			// If gameplay is already paused, the pause menu is the one showing, so only that menu
			// is left and gameplay stays paused.
			if (_gameplayStage.Paused)
			{
				_pauseMenuStage.LeaveStage();
			}
			else
			{
				_gameplayStage.Pause();
				_inGameMenuStage.LeaveStage();
			}
			
			_gameOverStage.EnterStage();
		}
		else
		{
			ValbezoDebug.LogError("[BasicGameStage] Already in GameOver!");
		}
	}
	
	public void Continue()
	{
		if (_gameOverStage.StageIsActive)
		{
			_gameOverStage.LeaveStage();
			_inGameMenuStage.EnterStage();
			_gameplayStage.Resume();
		}
		else
		{
			ValbezoDebug.LogError("[BasicGameStage] Continue not in GameOver!");
		}
	}

	public void Restart()
	{
		// Restart calls the hooks directly rather than LeaveStage and EnterStage, so this stage's
		// active flag and events are untouched while the children are left and entered again.
		OnLeaveStage();
		OnEnterStage();
	}

	protected override void OnGatherInitializationList(ref List<AbstractStage> gatheredStageToInit)
	{
		_gameplayStage.GatherInitializationList(this, ref gatheredStageToInit);
		_inGameMenuStage.GatherInitializationList(this, ref gatheredStageToInit);
		_pauseMenuStage.GatherInitializationList(this, ref gatheredStageToInit);
		_gameOverStage.GatherInitializationList(this, ref gatheredStageToInit);
	}
	
	protected override void OnEnterStage()
	{
		base.OnEnterStage();
		_gameplayStage.EnterStage();
		_inGameMenuStage.EnterStage();
	}
	
	protected override void OnLeaveStage ()
	{
		base.OnLeaveStage ();
		// Game over is checked first because GameOver also leaves gameplay paused, so Paused would
		// be true as well.
		if(_gameOverStage.StageIsActive)
		{
			_gameOverStage.LeaveStage();
			_gameplayStage.LeaveStage();
		}
		else if(_gameplayStage.Paused)
		{
			_pauseMenuStage.LeaveStage();
			_gameplayStage.LeaveStage();
		}
		else
		{
			_inGameMenuStage.LeaveStage();
			_gameplayStage.LeaveStage();
		}
	}
	
	/// <summary>
	/// Gameplay pauses first, then the in-game menu is swapped for the pause menu. OnResume
	/// reverses these steps.
	/// </summary>
	protected override void OnPause()
	{
		_gameplayStage.Pause();
		_inGameMenuStage.LeaveStage();
		_pauseMenuStage.EnterStage();
	}
	protected override void OnResume()
	{
		_gameplayStage.Resume();
		_pauseMenuStage.LeaveStage();
		_inGameMenuStage.EnterStage();
	}

}
