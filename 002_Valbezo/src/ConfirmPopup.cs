/*
 * A one-button YesNoPopup whose title key, description key and callback come from the caller;
 * the button, or the back action, runs the callback and then closes the popup.
 */
using UnityEngine;

public class ConfirmPopup : YesNoPopup
{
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

		base.ShowPopup(new object[] { args[0], args[1], args[2], args[2] });
	}

	void OnClickOk()
	{
		OnBackActionCalled();
	}
}
