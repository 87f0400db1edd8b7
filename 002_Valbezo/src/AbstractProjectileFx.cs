/*
 * Extends the finishing effect with a hit notification. StartFx stores the hit handler, then
 * passes the end handler to the base overload, which starts the effect. A subclass calls
 * OnHitFxEvent on impact. This runs the one-shot hit handler, then the fXHitEvent subscribers,
 * independently of the end path.
 */
using System;
using UnityEngine;

public abstract class AbstractProjectileFx : AbstractFx
{
  public event Action<GameObject> fXHitEvent;
  private Action<GameObject> _hitFxConvenienceAtStartDelegate;
  
  public void StartFx(Action<GameObject> handlerAtEnd, Action<GameObject> handlerAtHit)
  {
    _hitFxConvenienceAtStartDelegate = handlerAtHit;
    StartFx(handlerAtEnd);
  }

  protected override void OnSceneWillExit()
  {
    _hitFxConvenienceAtStartDelegate = null;
    base.OnSceneWillExit();
  }

  protected void OnHitFxEvent()
  {
    RaiseConvenienceAtStartDelegate();
    RaiseHitFxEvent();
  }

  /// <summary>
  /// This private method is separate from the base class's method of the same name and only touches
  /// the hit handler.
  /// </summary>
  private void RaiseConvenienceAtStartDelegate()
  {
    if (_hitFxConvenienceAtStartDelegate != null) {
      // It is cleared before invocation for the same reason as the end handler: one call per
      // start, and a reassignment from inside the handler survives.
      var delegateCopy = _hitFxConvenienceAtStartDelegate;
      _hitFxConvenienceAtStartDelegate = null;
      delegateCopy(gameObject);
    }
  }
  
  private void RaiseHitFxEvent()
  {
    if (fXHitEvent != null) {
      fXHitEvent(gameObject);
    }
  }
}
