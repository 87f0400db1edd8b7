/*
 * Game-over button handlers: quit and shop both send the grandparent NamedSubStageStage to its
 * "Menu" stage.
 */
using UnityEngine;

public class HUDGameOverStage : MenuStage 
{
	private void OnQuit()
	{
		NamedSubStageStage _subStageStage = ParentStage.ParentStage as NamedSubStageStage;

		_subStageStage.GoToStage("Menu");
	}


	private void OnGoToShop()
	{
		NamedSubStageStage _subStageStage = ParentStage.ParentStage as NamedSubStageStage;
		
		_subStageStage.GoToStage("Menu");
	}
}
