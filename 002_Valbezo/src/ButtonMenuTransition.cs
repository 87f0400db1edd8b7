/*
 * On click, it finds the owning stage, climbs the configured number of parent stages, and asks
 * that stage to switch to the named stage after setting the transition type.
 */
using UnityEngine;

public class ButtonMenuTransition : MonoBehaviour
{
	[SerializeField]							protected AbstractStage					_currentStage			= null;
	[SerializeField]							private int								_parentAncestryOrder	= 1;
	[SerializeField]							private string							_nextStageName			= string.Empty;
	[SerializeField]							protected MenuTransitionManager.EMenuTransition	_transition			= MenuTransitionManager.EMenuTransition.IMMEDIATE;

	protected virtual void OnClick()
	{
		// Clicks are ignored when the collider is missing or disabled.
		if (collider == null || !collider.enabled)
		{
			return;
		}
		
		if (_currentStage == null)
		{
			// With no stage assigned, it falls back to the nearest MenuStage above it in the
			// hierarchy.
			_currentStage = GetComponentInParent<MenuStage>();
			if (_currentStage == null)
			{
				ValbezoDebug.LogError ("[ButtonMenuTransition] wrongly configured.");
				return;
			}
		}
		
		AbstractStage parentStage = _currentStage;
		int parentAncestryOrder = _parentAncestryOrder;
		// The default of 1 targets the direct parent, and 0 uses the current stage itself.
		// Climbing past the root gives null, which is reported at the SubStageInterface check.
		while (parentAncestryOrder > 0 && parentStage != null)
		{
			--parentAncestryOrder;
			parentStage = parentStage.ParentStage;
		}
		
		SubStageInterface menu = parentStage as SubStageInterface;
		if (menu == null)
		{
			ValbezoDebug.LogError ("[ButtonMenuTransition] Is meant to be used within a namedSubstage.");
			return;
		}

		// The transition is set just before GoToStage so that it applies to this switch.
		MenuTransitionManager.Instance.SetTransition(_transition);
		menu.GoToStage (_nextStageName);

	}
}
