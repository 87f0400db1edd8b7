/*
 * Asks the player to confirm sending help to Facebook friends. It takes FbValidateSendHelpArgs
 * holding the friend ids and a callback. It shows their pictures, one container per friend, and a
 * "+ n" label for friends beyond five. OK calls the callback with true, while back and No call it
 * with false, and each then closes the popup.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

internal class FbValidateSendHelpArgs : PopupArguments
{
	public Action<bool> CallBack;
	public List<string> IdsFb;
}

public class FbValidateSendHelpPopup : PopupWithFbPicts 
{
	private  FbValidateSendHelpArgs _curArgs;
	
	[SerializeField]
	private UILabel _moreFriendsLabel;
	
	[SerializeField]
	private GameObject[] _FriendsContainer;
	
	public override void ShowPopup(PopupArguments args)
	{
		if (!(args is FbValidateSendHelpArgs))
		{
			Debug.LogError("invalid arg !");
			OnFinish();
			return;
		}
		
		this._curArgs = args as FbValidateSendHelpArgs;
		
		UpdateFriendsTextureAndName(_curArgs.IdsFb);
		// Five pictures are covered by the containers; for example, 8 ids give the label "+ 3".
		if (_curArgs.IdsFb.Count <= 5)
			_moreFriendsLabel.text = string.Empty;
		else
			_moreFriendsLabel.text = "+ " + (_curArgs.IdsFb.Count - 5);
		
		int i=0;
		foreach (var objContainer in _FriendsContainer)
		{
			objContainer.SetActive(i < _curArgs.IdsFb.Count);
			i++;
		}
	}	
	
	public override void OnBackActionCalled()
	{
		if (_curArgs.CallBack != null)
		{
			_curArgs.CallBack(false);
		}
		
		OnFinish();
	}	
	
	public void OnConfirmOk()
	{
		if (_curArgs.CallBack != null)
		{
			_curArgs.CallBack(true);
		}
		
		OnFinish();
	}
	
	public void OnConfirmNot()
	{
		if (_curArgs.CallBack != null)
		{
			_curArgs.CallBack(false);
		}
		
		OnFinish();
	}
	
}
