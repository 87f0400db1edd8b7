/*
 * Starts or stops a listed group of NGUI tweens together. Launching enables, rewinds and plays
 * each one forward; stopping rewinds each one and then disables it.
 */
using UnityEngine;
using System.Collections.Generic;


public class ManageTweenerEffect : MonoBehaviour {

    [SerializeField]
	List< UITweener > _tweenersEffect;


	public void LaunchTweeners()
	{
		foreach(UITweener uiTweener in _tweenersEffect)
		{
		    uiTweener.enabled = true;
			uiTweener.ResetToBeginning();
			uiTweener.PlayForward();
		}
	}

	public void StopAllTweeners()
	{
		foreach(UITweener uiTweener in _tweenersEffect)
		{
			uiTweener.ResetToBeginning();
			uiTweener.enabled = false;
		}
	}



}
