/*
 * The game's scene, made in code as the engine would load it: the stage tree that StageBootStrap
 * starts (SystemsInitializationStage, then the main flow "Menu" / "InGame"), the managers and the
 * in-game world. Each area fills its objects in its own part (GameScene.*.cs).
 *
 * Parent chains follow the code: HUDPauseStage climbs five parents (pause, compound, delayer,
 * menus, menu concurrent stage) to reach the main flow, so the title, "PlayMenu" and the delayer
 * are siblings in MENUS and the main flow's "InGame" entry (InGameStageLoader) gathers nothing.
 */
using System.Collections.Generic;
using UnityEngine;

public static partial class GameScene
{
	public static StageBootStrap Boot;
	public static SystemsInitializationStage Systems;
	public static NamedSubStageStage Main;
	internal static OceanRunMenuConcurentStages MenuConcurrent;
	public static NamedSubStageStage Menus;
	public static HUDLoadingOceanRun Loading;
	public static InGameStageLoadingDelayerOceanRun Delayer;
	public static InGameStageLoader InGameLoader;
	public static CoumpoundInGameStageOceansRun Compound;

	/// <summary>Objects activated at the end of Build, in creation order (the scene's active objects).</summary>
	static readonly List<GameObject> _active = new List<GameObject>();

	/// <summary>A new inactive object that Build activates once every field is set.</summary>
	public static T Active<T>(string name, Transform parent = null) where T : Component
	{
		T component = Scene.Make<T>(name, parent);
		if(parent == null)
			_active.Add(component.gameObject);
		else
			component.gameObject.SetActive(true);
		return component;
	}

	public static void Build()
	{
		_active.Clear();
		BuildManagers();
		BuildSocial();
		BuildWorld();
		BuildStages();
		BuildAds();
		BuildGameCenter();
		foreach(GameObject go in _active)
			go.SetActive(true);
		// StageBootStrap comes last, once every field is set.
		Boot.gameObject.SetActive(true);
	}

	static void BuildStages()
	{
		Systems = Active<SystemsInitializationStage>("SystemsInitialization");
		Loading = Scene.Make<HUDLoadingOceanRun>("LoadingMenu");
		Main = Active<NamedSubStageStage>("MainGameflow");
		MenuConcurrent = Active<OceanRunMenuConcurentStages>("Menus");
		Menus = Active<NamedSubStageStage>("MenuStages");
		Delayer = Active<InGameStageLoadingDelayerOceanRun>("InGameStageDelayed");
		InGameLoader = Active<InGameStageLoader>("InGame");
		Compound = Active<CoumpoundInGameStageOceansRun>("InGameCompound");

		Scene.Set(Systems, "_nextStage", Main);
		Scene.Set(Systems, "_loadingStage", Loading);
		Scene.NamedStages(Main, "Menu", MenuConcurrent, "InGame", InGameLoader);
		Scene.Set(MenuConcurrent, "_concurrentStages", new AbstractStage[] { Menus });
		Scene.Set(Delayer, "_inGameStage", Compound);
		Scene.Set(Delayer, "_mainGameflow", Main);
		Scene.Set(Delayer, "_loadingStage", Loading);
		Scene.Set(InGameLoader, "_inGameStage", Compound);

		List<object> menus = new List<object>();
		BuildTitle(menus);
		BuildPlay(menus);
		BuildShop(menus);
		BuildOptions(menus);
		BuildCredits(menus);
		BuildFacebook(menus);
		menus.Add("InGameStageDelayed");
		menus.Add(Delayer);
		Scene.NamedStages(Menus, menus.ToArray());

		BuildLoading(Loading);
		BuildSystems(Systems);
		BuildInGame(Compound);
		BuildInGameMenus(Compound);

		Boot = Scene.Make<StageBootStrap>("StageBootStrap");
		Scene.Set(Boot, "_rootStage", Systems);
	}

	static partial void BuildManagers();
	/// <summary>Scene singletons of the social features (Facebook requests, their popups).</summary>
	static partial void BuildSocial();
	static partial void BuildWorld();
	/// <summary>The ads' scene objects (the splash interstitial on the title), once the stages exist.</summary>
	static partial void BuildAds();
	// Each adds its menu stages to MENUS as name, stage pairs; the title comes first and is entered first.
	static partial void BuildTitle(List<object> menus);
	static partial void BuildPlay(List<object> menus);
	static partial void BuildShop(List<object> menus);
	static partial void BuildOptions(List<object> menus);
	static partial void BuildCredits(List<object> menus);
	static partial void BuildFacebook(List<object> menus);
	static partial void BuildLoading(HUDLoadingOceanRun loading);
	static partial void BuildSystems(SystemsInitializationStage systems);
	/// <summary>The compound's gameplay stage and world links.</summary>
	static partial void BuildInGame(CoumpoundInGameStageOceansRun compound);
	/// <summary>The compound's HUD, pause, continue, game-over and background stages.</summary>
	static partial void BuildInGameMenus(CoumpoundInGameStageOceansRun compound);
}
