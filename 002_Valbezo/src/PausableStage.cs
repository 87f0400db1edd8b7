/*
 * Tracks a pause flag for a stage and logs an error for a pause while already paused or a resume
 * while running. The flag changes before OnPause or OnResume and the events run, so both see the
 * new state. Entering or leaving the stage clears the flag without calling either.
 */
using UnityEngine;
using System;

public abstract class PausableStage : AbstractStage
{
    public event System.Action onPauseEvent;
    public event System.Action onResumeEvent;

    bool _paused = false;
    public bool Paused
    {
        get { return _paused; }
        set
        {
            if (value)
            {
                Pause();
            }
            else
            {
                Resume();
            }
        }
    }

    public void Pause()
    {
        if (_paused)
        {
            ValbezoDebug.LogError("[PausableStage] Already paused!");
            return;
        }

        _paused = true;
        OnPause();

        if (onPauseEvent != null)
        {
            onPauseEvent();
        }
    }

    public void Resume()
    {
        if (!_paused)
        {
            ValbezoDebug.LogError("[PausableStage] Already resumed!");
            return;
        }

        _paused = false;
        OnResume();

        if (onResumeEvent != null)
        {
            onResumeEvent();
        }
    }


    protected virtual void OnPause()
    {
    }

    protected virtual void OnResume()
    {
    }


    /// <summary>
    /// A stage left while paused starts unpaused on its next entry, and no onResumeEvent is raised
    /// for it.
    /// </summary>
    protected override void OnEnterStage()
    {
        _paused = false;
    }

    protected override void OnLeaveStage()
    {
        _paused = false;
    }
}
