/*
 * Shows a one-button popup whose title key, description key and callback come from the caller;
 * the button, or the back action, runs the callback and then closes the popup.
 */
using UnityEngine;

public class ConfirmPopup : AbstractValbezoPopup
{
	System.Action _callback;

	#region Serialized
	[SerializeField]
	UILabelValbezo titleLabel;

	[SerializeField]
	UILabelValbezo descLabel;
	#endregion

	/// <summary>
	/// Expected args: [0] title key, [1] description key, [2] callback.
	/// </summary>
	public override void ShowPopup(object[] args)
	{
		if (args == null || args.Length < 3)
		{
			ValbezoDebug.Log("[ConfirmPopup] I need a title, a desc key loc and a callback");
			return;
		}

		if (titleLabel == null)
		{
			ValbezoDebug.LogWarning("[ConfirmPopup] titleLabel is not defined!");
		}
		else
		{
			titleLabel.KeyLoc = args[0] as string;
		}

		if (descLabel == null)
		{
			ValbezoDebug.LogWarning("[ConfirmPopup] descLabel is not defined!");
		}
		else
		{
			descLabel.KeyLoc = args[1] as string;
		}
		_callback = args[2] as System.Action;
	}

	public override void OnBackActionCalled()
	{
		this.OnClickOk();
	}

	void OnClickOk()
	{
		if (_callback != null)
		{
			_callback();
		}

		this.OnFinish();
	}
}
