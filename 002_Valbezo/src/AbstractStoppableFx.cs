/*
 * Adds a stop request to the finishing effect. StopFx(handler) stores a one-shot handler and calls
 * the subclass's StopFx. When the effect ends, OnEndFxEvent runs the stop handler first, then the
 * start handler, then the fXEndEvent subscribers.
 */
using System;
using UnityEngine;

public abstract class AbstractStoppableFx : AbstractFx
{
  private Action<GameObject> _endFxConvenienceAtStopDelegate;

  public abstract void StopFx();
  
  public void StopFx(Action<GameObject> handler)
  {
    _endFxConvenienceAtStopDelegate = handler;
    StopFx();
  }
  
  protected override void OnSceneWillExit()
  {
    _endFxConvenienceAtStopDelegate = null;
    base.OnSceneWillExit();
  }

  protected override void OnEndFxEvent()
  {
    RaiseConvenienceAtStopDelegate();
    base.OnEndFxEvent();
  }

  private void RaiseConvenienceAtStopDelegate()
  {
    if (_endFxConvenienceAtStopDelegate != null) {
      var delegateCopy = _endFxConvenienceAtStopDelegate;
      // It is cleared before invocation, so the stop handler fires only once per StopFx call.
      _endFxConvenienceAtStopDelegate = null;
      delegateCopy(gameObject);
    }
  }
  
}
