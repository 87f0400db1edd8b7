/*
 * Runs a menu stage around an animated transition from MenuTransitionManager. Entering activates
 * the object, turns off every child collider, calls OnEnterStage on the child MenuStageComponents
 * and starts the transition. The transition's callback, ReallyEnter, turns input back on and runs
 * the after-transition hooks. Leaving works the same way, and ReallyLeave deactivates the object
 * when the transition ends.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class MenuStage : AbstractStage
{
    /// <summary>
    /// Static, so subscribers hear from every MenuStage instance. It is raised right after the
    /// entry transition starts, not when it ends.
    /// </summary>
    public static event Action<MenuStage> OnMenuEnterStage;

    #region AbstractStage implementation

    /// <summary>
    /// Holds the colliders that EnableButtons(false) turned off, until EnableButtons(true) turns
    /// them back on. An empty list means no temporary block is in force.
    /// </summary>
    private List<Collider> _deactivatedColliders = new List<Collider>();

    protected override void OnEnterStage()
    {
        NGUITools.SetActive(gameObject, true);

        // Keeps input blocked for the whole transition; ReallyEnter turns it back on.
        EnableAllButtons(false);


        foreach (MenuStageComponent component in GetComponentsInChildren<MenuStageComponent>())
        {
            component.OnEnterStage();
        }

        Transit(true, ReallyEnter);

        // notify
        if (OnMenuEnterStage != null)
            OnMenuEnterStage(this);
    }


    protected override void OnLeaveStage()
    {
        EnableAllButtons(false);

        foreach (MenuStageComponent component in GetComponentsInChildren<MenuStageComponent>())
        {
            component.OnLeaveStage();
        }

        Transit(false, ReallyLeave);
    }

    #pragma warning disable 0114
    // disable warning CS0114: '... does not hide inherited member '...' because it is not marked 'override'
    protected virtual void OnEnterStageAfterTransition()
    #pragma warning restore 0114
    {
    }

    #pragma warning disable 0114
    // disable warning CS0114: '... does not hide inherited member '...' because it is not marked 'override'
    protected virtual void OnLeaveStageAfterTransition()
    #pragma warning restore 0114
    {
    }

    #endregion

    private void ReallyEnter()
    {
        EnableAllButtons(true);
        OnEnterStageAfterTransition();

        foreach (MenuStageComponent component in GetComponentsInChildren<MenuStageComponent>())
        {
            component.OnEnterStageAfterTransition ();
        }

        RaiseReallyEnterEvent();
    }

    private void ReallyLeave()
    {
        NGUITools.SetActive(gameObject, false);
        OnLeaveStageAfterTransition();

        // The object was just deactivated, so the includeInactive overload is needed. Without it,
        // no child component would get its after-leave call.
        foreach (MenuStageComponent component in GetComponentsInChildren<MenuStageComponent>(true))
        {
            component.OnLeaveStageAfterTransition();
        }

        RaiseReallyLeaveEvent();
    }


    private void Transit(bool enter, Action callback)
    {
        MenuTransitionManager.Instance.Transit(enter, gameObject, callback);
    }

    /// <summary>
    /// Switches every child collider, including ones held in _deactivatedColliders, but never
    /// updates that list.
    /// </summary>
    private void EnableAllButtons(bool enable)
    {
        foreach(Collider col in gameObject.GetComponentsInChildren<Collider>())
        {
            SetColliderActive(col, enable);
        }
    }

    // Temporarly Enables or Disables the buttons in this stage without triggering mouseup when disabled etc..
    public void EnableButtons(bool enable)
    {
        if(enable)
        {
            foreach(Collider col in _deactivatedColliders)
            {
                SetColliderActive(col, true);
            }

            _deactivatedColliders.Clear();
        }
        else
        {
            // A second disable while a block is in force only logs an error. A single
            // EnableButtons(true) then restores the colliders that the first call recorded.
            if(_deactivatedColliders.Count > 0)
            {
                ValbezoDebug.LogError("[MenuStage] Attempt at Disable Buttons but already done...");
            }
            else
            {
                foreach(Collider col in gameObject.GetComponentsInChildren<Collider>())
                {
                    // Only colliders that are on at this moment are recorded, so ones that were
                    // already off stay off after EnableButtons(true).
                    if(col.enabled)
                    {
                        SetColliderActive(col, false);
                        _deactivatedColliders.Add(col);
                    }
                }
            }
        }
    }

    /// <summary>
    /// When the collider's object has a UIButton, the button's isEnabled is set instead of the
    /// collider's enabled flag.
    /// </summary>
    private void SetColliderActive(Collider col, bool enable)
    {
        UIButton btn = col.GetComponent<UIButton>();
                    
        if(btn != null)
        {
            btn.isEnabled = enable;
        }
        else
        {
            col.enabled = enable;
        }
    }


    protected override void OnEndEnterStage()
    {
    }

    protected override void OnEndLeaveStage()
    {
    }
}
