/*
 * The parts of the scene that the systems initialization (SystemsInitializationStage) needs: the
 * age-gate popup prefab (COPPAPopup, asked at step 5 on a US country), the debug console prefab
 * (DebugConsole with the framework's and the game's console modules, made at step 20), the
 * analytics hooks (AnalyticesHelper) and the internal analytics list (HUDAnalyticsEventStage, a
 * MENUS entry the console's ToggleAnalyticsEvents enters and leaves).
 */
using System.Collections;
using UnityEngine;

public static partial class GameScene
{
	public static COPPAPopup CoppaPopupPrefab;
	public static DebugConsole DebugConsolePrefab;
	public static HUDAnalyticsEventStage AnalyticsEvents;

	static partial void BuildSystems(SystemsInitializationStage systems)
	{
		CoppaPopupPrefab = BuildCoppaPopup();
		Scene.Set(systems, "_coppaPopup", CoppaPopupPrefab);

		DebugConsolePrefab = Scene.Make<DebugConsole>("DebugConsole");
		GameObject console = DebugConsolePrefab.gameObject;
		console.AddComponent<DebugConsoleUtils>();
		console.AddComponent<DebugConsoleUserSettings>();
		console.AddComponent<DebugConsoleShop>();
		console.AddComponent<DebugConsoleMockupCheats>();
		console.AddComponent<DebugConsoleOceanRunCheats>();
		Scene.Set(systems, "_debugConsole", DebugConsolePrefab);

		Active<AnalyticesHelper>("AnalyticesHelper");

		AnalyticsEvents = BuildAnalyticsEvents();
		IList menuEntries = (IList)Scene.Get(Menus, "_subStages");
		menuEntries.Add(Scene.Nested(typeof(NamedSubStageStage), "NamedStage", "_name", "AnalyticsEvents", "_stage", AnalyticsEvents, "_autoInit", true));
	}

	#region Age gate
	/// <summary>The popup template: title, question and the two answers "COPPAYes" (13 or older) and "COPPANo".</summary>
	static COPPAPopup BuildCoppaPopup()
	{
		COPPAPopup popup = Scene.Make<COPPAPopup>("COPPAPopup");
		Scene.Set(popup, "titleLabel", SystemsLabel<UILabelValbezo>("COPPAPopup_Title", popup.transform, ""));
		Scene.Set(popup, "descLabel", SystemsLabel<UILabelValbezo>("COPPAPopup_Desc", popup.transform, ""));
		SystemsButton("COPPAYes", popup.gameObject, "OnClickYes", "13 or older");
		SystemsButton("COPPANo", popup.gameObject, "OnClickNo", "Under 13");
		return popup;
	}

	static T SystemsLabel<T>(string name, Transform parent, string text) where T : UILabel
	{
		T label = Scene.Object(name, parent).AddComponent<T>();
		label.text = text;
		label.gameObject.SetActive(true);
		return label;
	}

	/// <summary>A button under target sending functionName to it on click.</summary>
	static void SystemsButton(string name, GameObject target, string functionName, string text)
	{
		GameObject button = Scene.Object(name, target.transform);
		button.AddComponent<BoxCollider>();
		button.AddComponent<UIButton>();
		UIButtonMessage message = button.AddComponent<UIButtonMessage>();
		message.target = target;
		message.functionName = functionName;
		SystemsLabel<UILabel>(name + "Label", button.transform, text);
		button.SetActive(true);
	}
	#endregion

	#region Analytics list
	/// <summary>The stage, its scroll view and grid, and the row template (a label) kept outside it.</summary>
	static HUDAnalyticsEventStage BuildAnalyticsEvents()
	{
		HUDAnalyticsEventStage stage = Scene.Make<HUDAnalyticsEventStage>("AnalyticsEvents");
		GameObject scroll = Scene.Object("AnalyticsScrollView", stage.transform);
		scroll.AddComponent<UIPanel>();
		UIScrollView scrollView = scroll.AddComponent<UIScrollView>();
		scrollView.movement = UIScrollView.Movement.Vertical;
		UIGrid grid = Scene.Object("AnalyticsGrid", scroll.transform).AddComponent<UIGrid>();
		grid.arrangement = UIGrid.Arrangement.Vertical;
		grid.cellWidth = 600f;
		grid.cellHeight = 30f;
		grid.gameObject.SetActive(true);
		scroll.SetActive(true);

		GameObject row = Scene.Object("AnalyticsEventRow");
		row.AddComponent<BoxCollider>().size = new Vector3(grid.cellWidth, grid.cellHeight, 1f);
		UIDragScrollView dragScrollView = row.AddComponent<UIDragScrollView>();
		SystemsLabel<UILabel>("AnalyticsEventText", row.transform, "");

		Scene.Set(stage, "_contentPrefab", dragScrollView);
		Scene.Set(stage, "_draggablePanel", scrollView);
		Scene.Set(stage, "_uiGrid", grid);
		return stage;
	}
	#endregion
}
