/*
 * Handles the play button, ignoring clicks while its collider is missing or disabled. After the
 * tutorial it runs the base transition; otherwise it sets level index -1 and opens
 * "InGameStageDelayed".
 */
using UnityEngine;

using Valbezo;

public class ButtonGoToPlayStage : ButtonMenuTransition
{

	protected override void OnClick()
	{
		if ( collider == null || ! collider.enabled )
		{
			return;
		}
		if ( HighLevelGameFlow.HasFinishedTutorial )
		{
			base.OnClick();
		}
		else
		{
			InGameStageOceanRun.Instance.SetLevelIndex( -1 );
			MenuTransitionManager.Instance.SetTransition(_transition);
			(_currentStage.ParentStage as NamedSubStageStage).GoToStage("InGameStageDelayed");
		}
	}
}
