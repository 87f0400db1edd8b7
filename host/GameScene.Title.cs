/*
 * The UI part of the scene and the title screen: the UI root (UIRoot, KeyboardNavigation, the UI
 * camera, the popup anchor, the popup backdrop), the menu transitions, the controller check, and
 * the title stage with its buttons, popups and decorations.
 *
 * Menu stages go under UiRoot, so that keyboard navigation (which searches under the UI root)
 * reaches their buttons; other areas' stages go back to the title by TitleStageName.
 */
using System.Collections.Generic;
using UnityEngine;
using Valbezo;

public static partial class GameScene
{
	/// <summary>The UI root: menu stages and popups go under it.</summary>
	public static Transform UiRoot;
	public const string TitleStageName = "TitleMenu";
	public static HUDTitleStage Title;

	#region Managers
	static partial void BuildManagers()
	{
		MenuTransitionManager transitions = Active<MenuTransitionManager>("MenuTransitionManager");
		// A timed transition lasts 1 / speed seconds.
		Scene.Set(transitions, "_transitionSpeed", 4f);

		Active<CheckController>("CheckController");

		UIRoot root = Active<UIRoot>("UI Root");
		root.scalingStyle = UIRoot.Scaling.FixedSize;
		root.manualHeight = 1080;
		root.gameObject.AddComponent<KeyboardNavigation>();
		UiRoot = root.transform;

		Camera uiCamera = Active<Camera>("UICamera", UiRoot);
		uiCamera.gameObject.AddComponent<UICameraValbezo>();

		// The backdrop fades in while a popup shows; popups go under the anchor, above it.
		GameObject background = Scene.Object("PopupBackground", UiRoot);
		UIPanel backgroundPanel = background.AddComponent<UIPanel>();
		backgroundPanel.alpha = 0f;
		HUDPopupBackground popupBackground = background.AddComponent<HUDPopupBackground>();
		Scene.Set(popupBackground, "_blackSprite", Widget<UISprite>("PopupBlackSprite", background.transform, 0f, 0f));
		background.SetActive(true);

		AnchorPopup anchor = Active<AnchorPopup>("AnchorPopup", UiRoot);
		anchor.gameObject.AddComponent<UIAnchor>();

		// Only resizes its strips in the editor: at play it removes itself.
		GameObject strips = Scene.Object("BlackStrips", UiRoot);
		BlackStripController stripController = strips.AddComponent<BlackStripController>();
		Scene.Set(stripController, "_stripLeft", Widget<UISprite>("BlackStripLeft", strips.transform, -960f, 0f));
		Scene.Set(stripController, "_stripRight", Widget<UISprite>("BlackStripRight", strips.transform, 960f, 0f));
		strips.SetActive(true);
	}
	#endregion

	#region Title
	static partial void BuildTitle(List<object> menus)
	{
		Title = Scene.Make<HUDTitleStage>(TitleStageName, UiRoot);
		GameObject title = Title.gameObject;
		title.AddComponent<UIPanel>();
		title.AddComponent<PanelRatioClamper>();

		// Buttons: a column in the middle, the social and game-service ones on the sides.
		GameObject play = Button("PlayButton", title.transform, 0f, 150f, "Menu_Play");
		play.AddComponent<DefaultNavigationButton>();
		ButtonGoToPlayStage goToPlay = play.AddComponent<ButtonGoToPlayStage>();
		Scene.Set(goToPlay, "_currentStage", Title);
		Scene.Set(goToPlay, "_nextStageName", PlayStageName);
		Scene.Set(goToPlay, "_parentAncestryOrder", 1);
		Scene.Set(goToPlay, "_transition", MenuTransitionManager.EMenuTransition.FADE_IN);

		GameObject shop = MenuButton("ShopButton", title.transform, 0f, 50f, "Menu_Shop", Title, ShopStageName);
		shop.AddComponent<DestroyIfNotFreemium>();
		MenuButton("OptionsButton", title.transform, 0f, -50f, "Menu_Options", Title, OptionsStageName);
		MenuButton("CreditsButton", title.transform, 0f, -150f, "Menu_Credits", Title, CreditsStageName);
		GameObject exit = MessageButton("ExitButton", title.transform, 0f, -250f, "Menu_Quit", title, "OnExitGame");

		GameObject facebook = MenuButton("FacebookButton", title.transform, 500f, 150f, "Menu_Facebook", Title, FacebookStageName);
		GameObject moreGames = MessageButton("GetMoreGamesButton", title.transform, 500f, -150f, "Menu_MoreGames", title, "OnGetMoreGameClick");

		GameObject gameCenterBackground = Widget<UISprite>("GameCenterBackground", title.transform, -500f, 0f).gameObject;
		GameObject gameCenterController = Scene.Object("GameCenterController", title.transform);
		gameCenterController.SetActive(true);
		GameObject signIn = MessageButton("SignInButton", title.transform, -500f, 150f, null, title, "OnUserGameCenterSignInClick");
		GameObject gameCenter = MessageButton("GameCenterButton", title.transform, -500f, 50f, null, title, "OnGameCenterClick");
		GameObject leaderboard = MessageButton("LeaderboardButton", title.transform, -500f, -50f, null, title, "OnLeaderboardClick");
		GameObject achievement = MessageButton("AchievementButton", title.transform, -500f, -150f, null, title, "OnAchievementClick");
		// Shown by the title once signed in, so they start hidden (a button hidden at the stage's
		// entry keeps its collider on).
		foreach(GameObject signedInButton in new[] { gameCenter, leaderboard, achievement })
			signedInButton.SetActive(false);
		object googleButtons = Scene.Nested(typeof(HUDTitleStage), "UserGameCenterButtons",
			"_signInButton", signIn, "_accessGameCenterButton", gameCenter,
			"_leaderboardButton", leaderboard, "_achievementButton", achievement,
			"_platform", new List<EGameCenter> { EGameCenter.GoogleGameServices, EGameCenter.DebugGameCenter });

		Scene.Set(Title, "_perGameCenterButtons", new object[] { googleButtons });
		Scene.Set(Title, "_getMoreGameButton", moreGames);
		Scene.Set(Title, "_facebookButton", facebook);
		Scene.Set(Title, "_gameCenterCommonBackground", gameCenterBackground);
		Scene.Set(Title, "_gameCenterController", gameCenterController);
		Scene.Set(Title, "_exitButton", exit);
		Scene.Set(Title, "_exitPopup", QuitPopupTemplate());
		Scene.Set(Title, "_GoogleRegisterPopup", YesNoPopupTemplate("GooglePopup"));

		BuildTitleDecorations(title.transform);

		menus.Add(TitleStageName);
		menus.Add(Title);
	}

	/// <summary>The lights, the surfer and title animation, the message of the day.</summary>
	static void BuildTitleDecorations(Transform title)
	{
		GameObject lights = Scene.Object("Lights", title);
		for (int i = 0; i < 2; ++i)
		{
			GameObject beam = Scene.Object("LightBeam" + i, lights.transform);
			beam.AddComponent<UISprite>();
			beam.AddComponent<TweenPosition>().style = UITweener.Style.Loop;
			beam.AddComponent<TweenRotation>().style = UITweener.Style.PingPong;
			beam.SetActive(true);
		}
		GameObject glow = Scene.Object("LightGlow", lights.transform);
		glow.AddComponent<UISprite>();
		glow.AddComponent<TweenAlpha>().style = UITweener.Style.PingPong;
		glow.SetActive(true);
		lights.AddComponent<LightsTitleTweener>();
		lights.SetActive(true);

		GameObject surfer = Scene.Object("Surfer", title);
		surfer.AddComponent<UISprite>();
		TweenPosition surferTween = surfer.AddComponent<TweenPosition>();
		surferTween.from = new Vector3(-900f, -350f, 0f);
		surferTween.to = new Vector3(900f, -350f, 0f);
		surferTween.duration = 6f;
		surfer.SetActive(true);
		GameObject logo = Scene.Object("Logo", title);
		logo.transform.localPosition = new Vector3(0f, 380f, 0f);
		logo.AddComponent<UISprite>();
		TweenScale logoTween = logo.AddComponent<TweenScale>();
		logoTween.from = new Vector3(0.5f, 0.5f, 1f);
		logoTween.duration = 0.5f;
		logo.SetActive(true);
		MenuSurferAnimation surferAnimation = Scene.Make<MenuSurferAnimation>("SurferAnimation", title);
		Scene.Set(surferAnimation, "_surferTweener", surferTween);
		Scene.Set(surferAnimation, "_titleTweener", logoTween);
		surferAnimation.gameObject.SetActive(true);

		GameObject motd = Scene.Object("MessageOfTheDay", title);
		MessageOfTheDay message = motd.AddComponent<MessageOfTheDay>();
		Scene.Set(message, "_messageOfTheDay", Widget<UILabel>("MessageOfTheDayLabel", motd.transform, 0f, -480f));
		Transform basePos = Scene.Object("MessageBasePos", motd.transform).transform;
		basePos.localPosition = new Vector3(-900f, -480f, 0f);
		Transform rightPos = Scene.Object("MessageRightPos", motd.transform).transform;
		rightPos.localPosition = new Vector3(900f, -480f, 0f);
		Scene.Set(message, "_dummyBasePos", basePos);
		Scene.Set(message, "_dummyRightPosition", rightPos);
		motd.SetActive(true);
	}
	#endregion

	#region Popups
	/// <summary>The exit confirmation (QuitPopup): Yes quits, No closes.</summary>
	static QuitPopup QuitPopupTemplate()
	{
		QuitPopup popup = PopupTemplate<QuitPopup>("QuitPopup");
		Transform t = popup.transform;
		Scene.Set(popup, "titleLabel", Label("QuitTitleLabel", t, 0f, 100f, null));
		Scene.Set(popup, "descLabel", Label("QuitDescLabel", t, 0f, 0f, null));
		MessageButton("QuitYesButton", t, -150f, -150f, "Popup_Yes", popup.gameObject, "OnClickYes");
		MessageButton("QuitNoButton", t, 150f, -150f, "Popup_No", popup.gameObject, "OnClickNo").AddComponent<DefaultNavigationButton>();
		return popup;
	}

	/// <summary>A YesNoPopup template: the caller gives the keys and the callbacks.</summary>
	public static YesNoPopup YesNoPopupTemplate(string name)
	{
		YesNoPopup popup = PopupTemplate<YesNoPopup>(name);
		Transform t = popup.transform;
		Scene.Set(popup, "titleLabel", Label(name + "TitleLabel", t, 0f, 100f, null));
		Scene.Set(popup, "descLabel", Label(name + "DescLabel", t, 0f, 0f, null));
		MessageButton(name + "YesButton", t, -150f, -150f, "Popup_Yes", popup.gameObject, "OnClickYes").AddComponent<DefaultNavigationButton>();
		MessageButton(name + "NoButton", t, 150f, -150f, "Popup_No", popup.gameObject, "OnClickNo");
		return popup;
	}

	/// <summary>An inactive popup prefab; NotificationsManager instantiates it under the anchor.</summary>
	static T PopupTemplate<T>(string name) where T : AbstractValbezoPopup
	{
		T popup = Scene.Make<T>(name);
		popup.gameObject.AddComponent<UIPanel>().depth = 10;
		return popup;
	}
	#endregion

	#region Widgets
	/// <summary>An active widget under parent at (x, y).</summary>
	public static T Widget<T>(string name, Transform parent, float x, float y) where T : UIWidget
	{
		GameObject go = Scene.Object(name, parent);
		go.transform.localPosition = new Vector3(x, y, 0f);
		T widget = go.AddComponent<T>();
		go.SetActive(true);
		return widget;
	}

	/// <summary>A localised label showing the text of key (set as the scene would, before Awake).</summary>
	public static UILabelValbezo Label(string name, Transform parent, float x, float y, string key)
	{
		GameObject go = Scene.Object(name, parent);
		go.transform.localPosition = new Vector3(x, y, 0f);
		UILabelValbezo label = go.AddComponent<UILabelValbezo>();
		if (key != null)
			Scene.Set(label, "_keyLoc", key);
		go.SetActive(true);
		return label;
	}

	/// <summary>A button: sprite, collider, UIButton and, with a key, a label "NAMELabel".</summary>
	public static GameObject Button(string name, Transform parent, float x, float y, string key)
	{
		GameObject go = Scene.Object(name, parent);
		go.transform.localPosition = new Vector3(x, y, 0f);
		go.AddComponent<UISprite>();
		go.AddComponent<BoxCollider>().size = new Vector3(300f, 80f, 1f);
		go.AddComponent<UIButton>();
		if (key != null)
			Label(name + "Label", go.transform, 0f, 0f, key);
		go.SetActive(true);
		return go;
	}

	/// <summary>A button whose click sends function to target (UIButtonMessage).</summary>
	public static GameObject MessageButton(string name, Transform parent, float x, float y, string key, GameObject target, string function)
	{
		GameObject go = Button(name, parent, x, y, key);
		UIButtonMessage message = go.AddComponent<UIButtonMessage>();
		message.target = target;
		message.functionName = function;
		return go;
	}

	/// <summary>A button that makes the menus (the parent of stage) go to the stage named next.</summary>
	public static GameObject MenuButton(string name, Transform parent, float x, float y, string key, AbstractStage stage, string next)
	{
		GameObject go = Button(name, parent, x, y, key);
		ButtonMenuTransition transition = go.AddComponent<ButtonMenuTransition>();
		Scene.Set(transition, "_currentStage", stage);
		Scene.Set(transition, "_nextStageName", next);
		Scene.Set(transition, "_transition", MenuTransitionManager.EMenuTransition.FADE_IN);
		return go;
	}
	#endregion
}
