/*
 * Defines a base class for effects that finish on their own. A subclass starts the effect in
 * StartFx and calls OnEndFxEvent when it ends. A handler passed to StartFx fires once, before the
 * fXEndEvent subscribers. OnSceneWillExit drops that handler without calling it.
 */
using System;
using UnityEngine;

public abstract class AbstractFx : MonoBehaviour
{
  public event Action<GameObject> fXEndEvent;
  private Action<GameObject> _endFxConvenienceAtStartDelegate;

  public abstract void StartFx();

  public void StartFx(Action<GameObject> handler)
  {
    _endFxConvenienceAtStartDelegate = handler;
    StartFx();
  }
  
  protected virtual void OnSceneWillExit()
  {
    _endFxConvenienceAtStartDelegate = null;  
  }

  protected virtual void OnEndFxEvent()
  {
    RaiseConvenienceAtStartDelegate();
    RaiseEndFxEvent();
  }

  private void RaiseConvenienceAtStartDelegate()
  {
    if (_endFxConvenienceAtStartDelegate != null) {
      // The field is cleared before the handler runs, so the handler fires at most once. If it
      // restarts the effect with a new handler, that new handler is kept rather than wiped.
      var delegateCopy = _endFxConvenienceAtStartDelegate;
      _endFxConvenienceAtStartDelegate = null;
      delegateCopy(gameObject);
    }
  }

  private void RaiseEndFxEvent()
  {
    if (fXEndEvent != null) {
      fXEndEvent(gameObject);
    }
  }
}
