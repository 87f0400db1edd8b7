/*
 * Asks the player's age once (13 or older, under 13, US children's privacy rules). The caller
 * gives two callbacks, [0] age criteria met and [1] not met; exactly one of them runs, then the
 * popup closes. The back action is ignored: start-up waits for an answer.
 */
using UnityEngine;

public class COPPAPopup : AbstractValbezoPopup
{
	private System.Action _callbackCriteriaMet;
	private System.Action _callbackCriteriaNotMet;
	private bool _answered = false;

	#region Serialized
	[SerializeField]
	private UILabelValbezo titleLabel;

	[SerializeField]
	private UILabelValbezo descLabel;
	#endregion

	public override void ShowPopup(object[] args)
	{
		if (args == null || args.Length < 2)
		{
			ValbezoDebug.LogError("[COPPAPopup] I need a callback for each answer");
			return;
		}

		_callbackCriteriaMet = args[0] as System.Action;
		_callbackCriteriaNotMet = args[1] as System.Action;

		if (titleLabel != null)
		{
			titleLabel.KeyLoc = "COPPAPopup_Title";
		}
		if (descLabel != null)
		{
			descLabel.KeyLoc = "COPPAPopup_Desc";
		}
	}

	public override void OnBackActionCalled()
	{
	}

	/// <summary>
	/// "13 or older".
	/// </summary>
	void OnClickYes()
	{
		Answer(_callbackCriteriaMet);
	}

	/// <summary>
	/// "Under 13".
	/// </summary>
	void OnClickNo()
	{
		Answer(_callbackCriteriaNotMet);
	}

	private void Answer(System.Action callback)
	{
		if (_answered)
		{
			return;
		}
		_answered = true;

		if (callback != null)
		{
			callback();
		}

		this.OnFinish();
	}
}
