/*
 * Hooks the controller-plugged check to three static events: app resume, the pause menu's
 * controller change and the play stage's controller change. It unhooks all three on destroy.
 */
using UnityEngine;

public class CheckController : MonoBehaviour
{
	public static System.Action BackFromPauseApplication = null;
	
	private void OnApplicationPause(bool pauseStatus)
	{
		if (BackFromPauseApplication != null)
		{
			// The check runs only when the application resumes, not when it goes to pause.
			if(!pauseStatus)
				BackFromPauseApplication();
			//else don't check when pausing the game!!!
		}
	}
	
	private void Awake()
	{
		BackFromPauseApplication += Valbezo.ControllerPlugged.CheckControllerPlugged;
		HUDPauseStage.PauseInGameChangeController += Valbezo.ControllerPlugged.CheckControllerPlugged;
		HUDPlayStage.PlayStageChangeController += Valbezo.ControllerPlugged.CheckControllerPlugged;
	}
	
	private void OnDestroy()
	{
		// Each Awake adds the handler once more, so these removals keep the static delegates
		// balanced.
		BackFromPauseApplication -= Valbezo.ControllerPlugged.CheckControllerPlugged;
		HUDPauseStage.PauseInGameChangeController -= Valbezo.ControllerPlugged.CheckControllerPlugged;
		HUDPlayStage.PlayStageChangeController -= Valbezo.ControllerPlugged.CheckControllerPlugged;
	}
}
