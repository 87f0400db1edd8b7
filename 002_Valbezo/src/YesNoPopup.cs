/*
 * Shows a yes/no popup whose title key, description key and two callbacks come from the caller;
 * either button, or the back action, runs its callback and then closes the popup.
 */
using UnityEngine;

public class YesNoPopup : AbstractValbezoPopup
{
	System.Action _callbackYes;
	System.Action _callbackNo;

	#region Serialized
	[SerializeField]
	UILabelValbezo titleLabel;

	[SerializeField]
	UILabelValbezo descLabel;
	#endregion

	public override void ShowPopup(object[] args)
	{
		if (args == null)
		{
			return;
		}

		// Expected args: [0] title key, [1] description key, [2] yes callback, [3] no callback;
		// fewer than four only logs and leaves the popup unfilled.
		if (args.Length < 4)
        {
            ValbezoDebug.Log("[YesNoPopup] I need a title,a desc key loc and a callback for Yes and No");
        }
        else
        {
            // Fill in labels
            if (titleLabel == null)
            {
                ValbezoDebug.LogWarning("[YesNoPopup] titleLabel is not defined!");
            }
            else
            {
                titleLabel.KeyLoc = args[0] as string;
            }

            if (descLabel == null)
            {
                ValbezoDebug.LogWarning("[YesNoPopup] descLabel is not defined!");
            }
            else
            {
                descLabel.KeyLoc = args[1] as string;
            }
            _callbackYes = (System.Action)args[2];
            _callbackNo = (System.Action)args[3];
        }
	}
	
	public override void OnBackActionCalled()
	{
		this.OnClickNo();
	}
	
	void OnClickYes()
	{
		// Callbacks are optional, and the popup closes even when none was given.
		if (_callbackYes != null)
        {
            _callbackYes();
        }
        
		this.OnFinish();
	}
	
	void OnClickNo()
	{
		if (_callbackNo != null)
        {
            _callbackNo();
        }
		
		this.OnFinish();
	}
}
