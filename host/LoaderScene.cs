/*
 * The loader scene, the first scene of the phone build (GAME_START_SCENE=Loader): the Loader with
 * its labels, its confirm-download and retry-or-abort popups and their buttons. The scene list is
 * the build's: 0 "Loader", 1 the game scene (GameScene) under the name the build configuration
 * gives in valbezo.game.firstScene, so the loader's Application.LoadLevel of it asks the host.
 */
using UnityEngine;

public static class LoaderScene
{
	public const string Name = "Loader";

	/// <summary>Registers the build's scenes, then builds the loader scene as the first one.</summary>
	public static void Start()
	{
		StartAt(Name, Build);
	}

	/// <summary>Registers the build's scenes, 0 the named first scene and 1 the game scene, then builds the first.</summary>
	public static void StartAt(string name, System.Action build)
	{
		// The first scene reads the same values when it wakes; the bridge initialises only once.
		Valbezo.PlatformBridge.Instance.Initialize(null);
		EngineHost.RegisterScene(name, build);
		EngineHost.RegisterScene(BuildConfigVariables.Instance.GetVariable("valbezo.game.firstScene"), GameScene.Build);
		build();
	}

	public static void Build()
	{
		Loader loader = Scene.Make<Loader>("Loader");
		Transform root = loader.transform;
		GameObject loaderObject = loader.gameObject;

		Scene.Set(loader, "_loadingAnimatedSprite", GameScene.Widget<UISprite>("LoadingSprite", root, 0f, 0f).gameObject);
		Scene.Set(loader, "_loadingLabelDesc", GameScene.Label("LoadingDescLabel", root, 0f, 100f, null));
		Scene.Set(loader, "_loadingLabelPercent", GameScene.Label("LoadingPercentLabel", root, 0f, -100f, null));
		GameObject cancel = GameScene.MessageButton("CancelButton", root, 0f, -250f, "Cancel", loaderObject, "OnAbortClick");
		Scene.Set(loader, "_cancelButton", cancel.GetComponent<UIButton>());

		UIPanel confirm = Popup("ConfirmDownloadPopup", root);
		GameScene.Label("ConfirmDownloadLabel", confirm.transform, 0f, 100f, "Loader_FirstTime_Description");
		GameScene.MessageButton("YesButton", confirm.transform, -200f, -100f, "Yes", loaderObject, "OnPopupYes");
		GameScene.MessageButton("NoButton", confirm.transform, 200f, -100f, "No", loaderObject, "OnPopupNo");
		Scene.Set(loader, "_confirmDownloadPopup", confirm);

		UIPanel retry = Popup("RetryOrAbortPopup", root);
		Scene.Set(loader, "_retryOrAbortPopupLabel", GameScene.Label("RetryOrAbortLabel", retry.transform, 0f, 100f, null));
		GameScene.MessageButton("RetryButton", retry.transform, -200f, -100f, "Retry", loaderObject, "OnRetryClick");
		GameScene.MessageButton("AbortButton", retry.transform, 200f, -100f, "Abort", loaderObject, "OnAbortClick");
		Scene.Set(loader, "_retryOrAbortPopup", retry);

		loaderObject.SetActive(true);
	}

	/// <summary>A popup panel, hidden until the loader shows it.</summary>
	static UIPanel Popup(string name, Transform parent)
	{
		return Scene.Make<UIPanel>(name, parent);
	}
}
