/*
 * Shows a fixed exit-confirmation popup: yes closes the application, while no or the back action
 * only closes the popup.
 */
using UnityEngine;

public class QuitPopup : AbstractValbezoPopup
{
	[SerializeField]
	private UILabelValbezo titleLabel;

	[SerializeField]
	private UILabelValbezo descLabel;

	/// <summary>
	/// Ignores args; a missing label only logs a warning, so the other label can still be filled.
	/// </summary>
	public override void ShowPopup(object[] args)
	{
		if (titleLabel == null)
        {
            ValbezoDebug.LogWarning("[YesNoPopup] titleLabel is not defined!");
        }
        else
        {
            titleLabel.KeyLoc = "ExitGameConfirmPopup_Title";
        }

        if (descLabel == null)
        {
            ValbezoDebug.LogWarning("[YesNoPopup] descLabel is not defined!");
        }
        else
        {
            descLabel.KeyLoc = "ExitGameConfirmPopup_Desc";
        }
	}
	
	public override void OnBackActionCalled()
	{
		this.OnClickNo();
	}
	
	void OnClickYes()
	{
		Application.Quit();
	}
	
	void OnClickNo()
	{
		this.OnFinish();
	}
}
