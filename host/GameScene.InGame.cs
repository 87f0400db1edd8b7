/*
 * The in-game menus of the compound (CoumpoundInGameStageOceansRun), as the game's scene would hold
 * them under the UI root: the HUD (score, target and its star or trophy, notifications, tutorial
 * arrows, the pause and skip-tutorial buttons), the pause menu and the game-over screen (two
 * HUDPauseStage, each with its leaderboard panel), the 3-2-1 countdown after a pause, the continue
 * offer and the dark background behind the menus. Also the menu music trigger on the title and the
 * per-clip volume ratios of the menus' sounds.
 *
 * Buttons are named after their stage ("Pause...", "GameOver...", "Continue...") so that `click
 * NAME` reaches them; their handlers are wired as NGUI does, with UIButtonMessage.
 */
using System.Collections.Generic;
using UnityEngine;
using Valbezo;

public static partial class GameScene
{
	public static HUDInGameStage InGameHud;
	public static HUDPauseStage PauseMenu;
	public static HUDPauseStage GameOverMenu;
	public static HUDContinueAfterPause Countdown;
	public static HUDContinueStage ContinueMenu;
	public static HUDInGameMenusBackground InGameMenusBackground;

	#region Build
	static partial void BuildInGameMenus(CoumpoundInGameStageOceansRun compound)
	{
		// The background is built first because BuildCountdown reads this static field for its
		// _background; building it after the countdown would leave that reference null, or
		// pointing at an earlier build's object.
		InGameMenusBackground = Scene.Make<HUDInGameMenusBackground>("InGameMenusBackground", UiRoot);
		InGameMenusBackground.gameObject.AddComponent<UIPanel>();
		Scene.Set(InGameMenusBackground, "_backgroundSprite", Widget<UISprite>("InGameMenusBackgroundSprite", InGameMenusBackground.transform, 0f, 0f));

		// Each clip is made once and shared. The beep goes to the countdown and the score loop to
		// the game-over screen, and both also go to the volume list below, so the ratios apply to
		// the same clip objects the stages play.
		AudioClip countdownSound = Sound("CountdownBeep", 0.3f);
		AudioClip scoreLoopSound = Sound("ScoreCountLoop", 1f);
		InGameHud = BuildHud();
		// Both menus come from one builder; the flag chooses the game-over parts (sounds, retry,
		// shop) or the pause parts (resume, quit confirmation). The prefix keeps their object
		// names apart so each `click NAME` reaches a single button.
		PauseMenu = BuildPauseStage("PauseMenu", "Pause", false, scoreLoopSound);
		GameOverMenu = BuildPauseStage("GameOverMenu", "GameOver", true, scoreLoopSound);
		Countdown = BuildCountdown(countdownSound);
		ContinueMenu = BuildContinue();

		// The string keys passed to Scene.Set must match what the compound expects. The countdown
		// fills the compound's exit-pause slot, so leaving a pause runs through the 3-2-1 rather
		// than straight back to play.
		Scene.Set(compound, "_inGameMenuStage", InGameHud);
		Scene.Set(compound, "_pauseMenuStage", PauseMenu);
		Scene.Set(compound, "_exitPauseMenuStage", Countdown);
		Scene.Set(compound, "_continueStage", ContinueMenu);
		Scene.Set(compound, "_gameOverStage", GameOverMenu);
		Scene.Set(compound, "_inGameMenusBackground", InGameMenusBackground);

		// The title plays the menu music each time it shows (the run's end plays it as well).
		if(Title != null)
			Child("PlayMenuMusic", Title.transform, Vector3.zero).AddComponent<PlayMenuMusic>();

		// Each nested entry pairs a clip with a ratio: the countdown beep at 0.8 and the score
		// loop at 0.6. Clips not listed here get no entry.
		AudioClipVolumeSettings volumes = Active<AudioClipVolumeSettings>("AudioClipVolumeSettings");
		Scene.Set(volumes, "_volumeSettingsList", new List<object>
		{
			Scene.Nested(typeof(AudioClipVolumeSettings), "VolumeSettings", "Clip", countdownSound, "VolumeRatio", 0.8f),
			Scene.Nested(typeof(AudioClipVolumeSettings), "VolumeSettings", "Clip", scoreLoopSound, "VolumeRatio", 0.6f),
		});
	}
	#endregion

	#region HUD
	/// <summary>The HUD: score, target, notifications, tutorial arrows, pause and skip-tutorial buttons.</summary>
	static HUDInGameStage BuildHud()
	{
		// The HUD's panel sits on its own root under UiRoot, like the other stages. Every widget
		// below is parented to t, and button messages go to that root.
		HUDInGameStage hud = Scene.Make<HUDInGameStage>("InGameHUD", UiRoot);
		GameObject root = hud.gameObject;
		root.AddComponent<UIPanel>();
		Transform t = hud.transform;

		// The score row runs along y 480. The current score is centred, the target score sits at x
		// 300, and the star and trophy both sit at x 220 in the same spot, so only one of them
		// should be visible at a time.
		Scene.Set(hud, "_scoreBackground", Widget<UISprite>("ScoreBackground", t, 0f, 480f).gameObject);
		Scene.Set(hud, "_scoreLabel", Widget<UILabel>("ScoreLabel", t, 0f, 480f));
		Scene.Set(hud, "_bestScoreBackground", Widget<UISprite>("TargetScoreBackground", t, 300f, 480f).gameObject);
		Scene.Set(hud, "_bestScoreLabel", Widget<UILabel>("TargetScoreLabel", t, 300f, 480f));
		Scene.Set(hud, "_bestScoreStar", Widget<UISprite>("TargetStarSprite", t, 220f, 480f));
		Scene.Set(hud, "_bestScoreTrophy", Widget<UISprite>("TargetTrophySprite", t, 220f, 480f));
		Scene.Set(hud, "_scoreMultiplier", Widget<UISprite>("ScoreMultiplierSprite", t, -120f, 480f).gameObject);
		// The three score-gain effects are empty children at the HUD's origin that carry only a
		// SimpleFx. They differ only by name and by the field they fill.
		Scene.Set(hud, "_smallScoreGainFx", Child("SmallScoreGainFx", t, Vector3.zero).AddComponent<SimpleFx>());
		Scene.Set(hud, "_mediumScoreGainFx", Child("MediumScoreGainFx", t, Vector3.zero).AddComponent<SimpleFx>());
		Scene.Set(hud, "_bigScoreGainFx", Child("BigScoreGainFx", t, Vector3.zero).AddComponent<SimpleFx>());
		Scene.Set(hud, "_whiteFlash", Widget<UISprite>("WhiteFlash", t, 0f, 0f));

		// All notifications share the position (0, 300) and overlap. The life and puzzle ones
		// carry a label as a child at offset zero, so the number sits on top of its sprite.
		UISprite life = Widget<UISprite>("LifeNotification", t, 0f, 300f);
		Scene.Set(hud, "_lifeNotification", life.gameObject);
		Scene.Set(hud, "_lifeNumberNotification", Widget<UILabel>("LifeNotificationLabel", life.transform, 0f, 0f));
		Scene.Set(hud, "_starterDoublerNotification", Widget<UISprite>("StarterDoublerNotification", t, 0f, 300f).gameObject);
		Scene.Set(hud, "_starterSpeedNotification", Widget<UISprite>("StarterSpeedNotification", t, 0f, 300f).gameObject);
		Scene.Set(hud, "_bronzeStarNotification", Widget<UISprite>("BronzeStarNotification", t, 0f, 300f).gameObject);
		Scene.Set(hud, "_silverStarNotification", Widget<UISprite>("SilverStarNotification", t, 0f, 300f).gameObject);
		Scene.Set(hud, "_goldStarNotification", Widget<UISprite>("GoldStarNotification", t, 0f, 300f).gameObject);
		UISprite puzzle = Widget<UISprite>("PuzzleNotification", t, 0f, 300f);
		Scene.Set(hud, "_puzzleNotification", puzzle.gameObject);
		Scene.Set(hud, "_puzzleLabel", Widget<UILabel>("PuzzleNotificationLabel", puzzle.transform, 0f, 0f));

		// The tutorial arrows sit 400 to the left and right and 200 up and down from the centre.
		// The good and retry texts share (0, 100).
		Scene.Set(hud, "_tutorialLeftArrow", Widget<UISprite>("TutorialLeftArrow", t, -400f, 0f).gameObject);
		Scene.Set(hud, "_tutorialRightArrow", Widget<UISprite>("TutorialRightArrow", t, 400f, 0f).gameObject);
		Scene.Set(hud, "_tutorialUpArrow", Widget<UISprite>("TutorialUpArrow", t, 0f, 200f).gameObject);
		Scene.Set(hud, "_tutorialDownArrow", Widget<UISprite>("TutorialDownArrow", t, 0f, -200f).gameObject);
		Scene.Set(hud, "_tutorialGoodText", Widget<UISprite>("TutorialGoodText", t, 0f, 100f).gameObject);
		Scene.Set(hud, "_tutorialRetryText", Widget<UISprite>("TutorialRetryText", t, 0f, 100f).gameObject);
		// A null label text gives the button no caption string here. The click sends
		// OnSkipTutorialClick to the HUD's root, and the confirmation popup template follows.
		Scene.Set(hud, "_tutorialSkipButton", MessageButton("SkipTutorialButton", t, 800f, -450f, null, root, "OnSkipTutorialClick"));
		Scene.Set(hud, "_tutorialSkipPopup", YesNoPopupTemplate("SkipTutorialPopup"));

		// The pause button sits at the top-left corner, on the score row's height. It is the only
		// HUD button marked BackNavigationButton.
		MessageButton("PauseButton", t, -850f, 480f, null, root, "OnPauseClick").AddComponent<BackNavigationButton>();
		return hud;
	}
	#endregion

	#region Pause and game over
	/// <summary>
	/// The pause menu (resume, quit) or the game-over screen (score counted up, stars, retry, quit,
	/// shop), each with the level's title, puzzle pieces and leaderboard panel.
	/// </summary>
	static HUDPauseStage BuildPauseStage(string name, string prefix, bool gameOver, AudioClip scoreLoopSound)
	{
		HUDPauseStage stage = Scene.Make<HUDPauseStage>(name, UiRoot);
		GameObject root = stage.gameObject;
		root.AddComponent<UIPanel>();
		Transform t = stage.transform;

		// This flag is how one HUDPauseStage type tells the game-over screen from the pause menu
		// at run time.
		Scene.Set(stage, "_isGameOverStage", gameOver);
		Scene.Set(stage, "_menusStages", Menus);
		Scene.Set(stage, "_stageLabel", Label(prefix + "StageLabel", t, 0f, 400f, null));
		Scene.Set(stage, "_puzzlePieceCollectedLabel", Label(prefix + "PuzzlePiecesLabel", t, 300f, 300f, null));
		// There are four piece sprites at x = i*60 − 90, that is −90, −30, 30 and 90, centred on 0
		// at y 300. The collected-count label sits to their right at x 300.
		List<GameObject> pieces = new List<GameObject>();
		for(int i = 0; i < 4; ++i)
			pieces.Add(Widget<UISprite>(prefix + "PuzzlePiece" + i, t, i * 60f - 90f, 300f).gameObject);
		Scene.Set(stage, "_puzzlePieces", pieces);

		// The same label is the TextCounter's target and the stage's score number, so the counter
		// writes into the label the stage shows.
		UILabel score = Widget<UILabel>(prefix + "ScoreNumberLabel", t, 0f, 200f);
		Scene.Set(score.gameObject.AddComponent<TextCounter>(), "_counterLabel", score);
		Scene.Set(stage, "_currentScoreNumberLabel", score);
		Scene.Set(stage, "_currentScoreLabel", Label(prefix + "ScoreLabel", t, 0f, 250f, null));
		// The trophy is handed over as a one-element list, matching the list the stage's field
		// takes.
		Scene.Set(stage, "_bestScoreTrophySprite", new List<GameObject> { Widget<UISprite>(prefix + "BestScoreTrophy", t, -200f, 250f).gameObject });
		// The stars sit at x −100, 0 and 100. The current-score stars are at y 150, and the "new"
		// markers sit 30 lower at y 120 under their stars.
		Scene.Set(stage, "_currentScoreBronzeStarSprite", Widget<UISprite>(prefix + "BronzeStar", t, -100f, 150f).gameObject);
		Scene.Set(stage, "_currentScoreSilverStarSprite", Widget<UISprite>(prefix + "SilverStar", t, 0f, 150f).gameObject);
		Scene.Set(stage, "_currentScoreGoldStarSprite", Widget<UISprite>(prefix + "GoldStar", t, 100f, 150f).gameObject);
		Scene.Set(stage, "_newSpriteBronzeStar", Widget<UISprite>(prefix + "NewBronzeStar", t, -100f, 120f).gameObject);
		Scene.Set(stage, "_newSpriteSilverStar", Widget<UISprite>(prefix + "NewSilverStar", t, 0f, 120f).gameObject);
		Scene.Set(stage, "_newSpriteGoldStar", Widget<UISprite>(prefix + "NewGoldStar", t, 100f, 120f).gameObject);
		// Only the game-over screen counts the score up with sound. The pause menu gets the shared
		// loop clip passed in but never stores it.
		if(gameOver)
		{
			Scene.Set(stage, "_loopScoreSound", scoreLoopSound);
			Scene.Set(stage, "_endScoreSound", Sound("ScoreCountEnd", 1f));
		}

		// The leaderboard panel is built on both stages with the same prefix, so its button names
		// follow the stage too.
		BuildLeaderboardPanel(stage, prefix);

		if(gameOver)
		{
			// The game-over buttons form a row at y −400, with x −300, 0 and 300. Only retry is
			// kept as a UIButton on the stage.
			Scene.Set(stage, "_retryButton", MessageButton(prefix + "RetryButton", t, -300f, -400f, null, root, "OnRetrySameLevel").GetComponent<UIButton>());
			MessageButton(prefix + "QuitButton", t, 0f, -400f, "Menu_Quit", root, "OnQuit");
			MessageButton(prefix + "ShopButton", t, 300f, -400f, "Menu_Shop", root, "OnGoToShop");
			// The buy-more-lives popup is copied from the play screen's own field. Without a play
			// screen the field stays unset.
			if(Play != null)
				Scene.Set(stage, "_buyMoreLivesPopup", Scene.Get(Play, "_buyMoreLivesPopup"));
		}
		else
		{
			// The pause menu has two buttons at x −200 and 200. Resume is the default navigation
			// button, and quitting goes through the yes/no popup stored below.
			MessageButton(prefix + "ResumeButton", t, -200f, -400f, null, root, "OnResume").AddComponent<DefaultNavigationButton>();
			MessageButton(prefix + "QuitButton", t, 200f, -400f, "Menu_Quit", root, "OnQuit");
			Scene.Set(stage, "_confirmQuitPopup", YesNoPopupTemplate("QuitRunPopup"));
		}
		return stage;
	}

	/// <summary>
	/// The leaderboard panel: one container per leaderboard state (error, not signed in, no game
	/// center with the local best score, retrieving, the ranking list with its filter switch).
	/// </summary>
	static void BuildLeaderboardPanel(HUDPauseStage stage, string prefix)
	{
		GameObject root = stage.gameObject;
		Transform t = stage.transform;

		// The unknown-error state is the only one with a retry button, which sends OnRetry to the
		// stage's root.
		GameObject unknown = Container(prefix + "LeaderboardError", t);
		MessageButton(prefix + "LeaderboardRetryButton", unknown.transform, 500f, -100f, null, root, "OnRetry");
		Scene.Set(stage, "_errorUnknownContainer", unknown);
		Scene.Set(stage, "_errorNoConnectionContainer", Container(prefix + "LeaderboardNoConnection", t));
		GameObject noGameCenter = Container(prefix + "LeaderboardNoGameCenter", t);
		Scene.Set(stage, "_errorNoGameCenterContainer", noGameCenter);
		Scene.Set(stage, "_bestScoreLabelNoGameCenter", Widget<UILabel>(prefix + "LocalBestScoreLabel", noGameCenter.transform, 500f, 0f));

		// Unlike the plain containers, this one is made with Scene.Object and switched on only
		// after its LeaderboardMessage and children are filled.
		GameObject notSignedIn = Scene.Object(prefix + "LeaderboardNotSignedIn", t);
		LeaderboardMessage message = notSignedIn.AddComponent<LeaderboardMessage>();
		Scene.Set(message, "_labelBestScore", Widget<UILabel>(prefix + "NotSignedInBestScoreLabel", notSignedIn.transform, 500f, 50f));
		GameObject googleSignIn = Container(prefix + "GoogleSignIn", notSignedIn.transform);
		MessageButton(prefix + "LogInButton", googleSignIn.transform, 500f, -50f, null, root, "OnLogIn");
		// Only one platform is listed: the Google sign-in container, with its log-in button, is
		// tied to GoogleGameServices.
		Scene.Set(message, "_listLeaderboardContainer", new List<object>
		{
			Scene.Nested(typeof(LeaderboardMessage), "LeaderboardContainer", "_containerGameCenter", googleSignIn,
				"_platform", new List<EGameCenter> { EGameCenter.GoogleGameServices }),
		});
		notSignedIn.SetActive(true);
		Scene.Set(stage, "_errorNotSignedInContainer", message);
		// The Google Games logo is the not-signed-in view's platform-specific object, placed above
		// the best-score label at y 100.
		Scene.Set(stage, "_errorNotSignedInGameCenterSpecific", new List<object>
		{
			Scene.Nested(typeof(HUDPauseStage), "SpecificGameCenterDisplay", "eGameCenter", EGameCenter.GoogleGameServices,
				"specificGameCenterObject", Widget<UISprite>(prefix + "GoogleGamesLogo", notSignedIn.transform, 500f, 100f).gameObject),
		});
		Scene.Set(stage, "_retrievingDataContainer", Container(prefix + "LeaderboardRetrieving", t));

		// The ranking list holds the filter label at the top (y 300) and the switch button at the
		// bottom (y −300). The switch button's own caption label is centred on it.
		GameObject list = Container(prefix + "Leaderboard", t);
		Scene.Set(stage, "_leaderboardContainer", list);
		Scene.Set(stage, "_currentFilterLabel", Label(prefix + "LeaderboardFilterLabel", list.transform, 500f, 300f, null));
		GameObject switchFilter = MessageButton(prefix + "SwitchFilterButton", list.transform, 500f, -300f, null, root, "OnSwitchFilter");
		Scene.Set(stage, "_switchFilterButton", switchFilter.GetComponent<UIButton>());
		Scene.Set(stage, "_switchFilterLabel", Label(prefix + "SwitchFilterLabel", switchFilter.transform, 0f, 0f, null));

		// The scroll view gets its own panel and moves only vertically. The grid stacks rows
		// vertically in 600 by 50 cells.
		GameObject scroll = Scene.Object(prefix + "LeaderboardScrollView", list.transform);
		scroll.AddComponent<UIPanel>();
		UIScrollView scrollView = scroll.AddComponent<UIScrollView>();
		scrollView.movement = UIScrollView.Movement.Vertical;
		UIGrid grid = Scene.Object(prefix + "LeaderboardGrid", scroll.transform).AddComponent<UIGrid>();
		grid.arrangement = UIGrid.Arrangement.Vertical;
		grid.cellWidth = 600f;
		grid.cellHeight = 50f;
		grid.gameObject.SetActive(true);
		scroll.SetActive(true);
		// The row template is made after cellWidth and cellHeight are set because it sizes each
		// row's collider from them; built earlier, it would read the grid's previous values.
		Scene.Set(stage, "_contentPrefab", LeaderboardRowTemplate(prefix, grid));
		Scene.Set(stage, "_draggablePanel", scrollView);
		Scene.Set(stage, "_uiGrid", grid);
	}

	/// <summary>One ranking row: rank, score, name.</summary>
	static UIDragScrollView LeaderboardRowTemplate(string prefix, UIGrid grid)
	{
		GameObject root = Scene.Object(prefix + "LeaderboardRow");
		// The collider fills the whole 600 by 50 cell, so a drag anywhere on a row reaches the
		// UIDragScrollView and scrolls the list.
		root.AddComponent<BoxCollider>().size = new Vector3(grid.cellWidth, grid.cellHeight, 1f);
		UIDragScrollView drag = root.AddComponent<UIDragScrollView>();
		LeaderboardItem item = root.AddComponent<LeaderboardItem>();
		// Within a row, the rank sits at x −250, the score at 0 and the name at 200.
		Scene.Set(item, "_rankLabel", Widget<UILabel>("RankLabel", root.transform, -250f, 0f));
		Scene.Set(item, "_scoreLabel", Widget<UILabel>("RowScoreLabel", root.transform, 0f, 0f));
		Scene.Set(item, "_nameLabel", Widget<UILabel>("NameLabel", root.transform, 200f, 0f));
		return drag;
	}

	/// <summary>An empty container the stage shows or hides, active in itself.</summary>
	static GameObject Container(string name, Transform parent)
	{
		// Containers sit at the parent's origin, so everything placed inside them is positioned
		// relative to the stage.
		return Child(name, parent, Vector3.zero);
	}
	#endregion

	#region Countdown and continue
	/// <summary>The 3-2-1-go after a pause: one sprite a second, a beep on each, the background fading.</summary>
	static HUDContinueAfterPause BuildCountdown(AudioClip beep)
	{
		HUDContinueAfterPause stage = Scene.Make<HUDContinueAfterPause>("ContinueAfterPause", UiRoot);
		stage.gameObject.AddComponent<UIPanel>();
		Transform t = stage.transform;
		// This reads the background built at the start of BuildInGameMenus, which is why that step
		// comes first.
		Scene.Set(stage, "_background", InGameMenusBackground);
		Scene.Set(stage, "_soundCountDown", beep);
		Scene.Set(stage, "_soundGo", Sound("CountdownGo", 0.5f));
		// The sprites are listed go first, then 1, 2 and 3, so index 0 is go and index n is the
		// figure n.
		Scene.Set(stage, "_sprites", new List<UISprite>
		{
			Widget<UISprite>("CountdownGo", t, 0f, 0f), Widget<UISprite>("Countdown1", t, 0f, 0f),
			Widget<UISprite>("Countdown2", t, 0f, 0f), Widget<UISprite>("Countdown3", t, 0f, 0f),
		});
		// Each figure grows in and fades over its second; "go" fades out more slowly.
		Scene.Set(stage, "_scaleCurve", new AnimationCurve(new Keyframe(0f, 2f), new Keyframe(0.3f, 1f), new Keyframe(1f, 1f)));
		// The figure fades in over the first 0.2 of its span, holds until 0.8, then fades out by
		// 1.
		Scene.Set(stage, "_alphaCurve", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.2f, 1f), new Keyframe(0.8f, 1f), new Keyframe(1f, 0f)));
		// Go shrinks from 2 to 1 by 0.3, like the figures, but then grows to 1.5 instead of
		// holding. Its alpha falls from 0.2 to 1, a fade four times longer than the figures' 0.2.
		Scene.Set(stage, "_scaleCurveGo", new AnimationCurve(new Keyframe(0f, 2f), new Keyframe(0.3f, 1f), new Keyframe(1f, 1.5f)));
		Scene.Set(stage, "_alphaCurveGo", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.2f, 1f), new Keyframe(1f, 0f)));
		return stage;
	}

	/// <summary>
	/// The continue offer after a death: the "Continue" in-app (title, description, price, buy,
	/// status) or, once a run, a rewarded video; the filled sprite shows the time left.
	/// </summary>
	static HUDContinueStage BuildContinue()
	{
		HUDContinueStage stage = Scene.Make<HUDContinueStage>("ContinueMenu", UiRoot);
		GameObject root = stage.gameObject;
		root.AddComponent<UIPanel>();
		Transform t = stage.transform;
		// Three displayers share the stage's root. The purchase displayer and the info displayer
		// are given the same title and description labels below.
		PurchaseDisplayer purchase = root.AddComponent<PurchaseDisplayer>();
		BuyItemInfoDisplayer info = root.AddComponent<BuyItemInfoDisplayer>();
		InAppPriceDisplayer price = root.AddComponent<InAppPriceDisplayer>();

		// A Filled sprite draws only part of itself according to its fill amount, which is how the
		// time left is shown.
		UISprite timer = Widget<UISprite>("ContinueTimerSprite", t, 0f, 200f);
		timer.type = UIBasicSprite.Type.Filled;
		Scene.Set(stage, "_filledSprite", timer);

		GameObject buy = Container("ContinueBuy", t);
		GameObject buyButton = MessageButton("ContinueBuyButton", buy.transform, 0f, 0f, "Shop_BuyInApp", root, "OnBuy");
		UILabel priceLabel = Widget<UILabel>("ContinuePriceLabel", buy.transform, 0f, -80f);
		Scene.Set(price, "_labelPrice", priceLabel);
		UILabelValbezo title = Label("ContinueTitleLabel", t, 0f, 350f, null);
		UILabelValbezo desc = Label("ContinueDescLabel", t, 0f, 300f, null);
		Scene.Set(info, "_title", title);
		Scene.Set(info, "_desc", desc);
		Scene.Set(purchase, "_titleLabel", title);
		Scene.Set(purchase, "_descLabel", desc);
		// This caption is the label found under the buy button that MessageButton made with
		// "Shop_BuyInApp". If the button had no UILabelValbezo child, the field would get null.
		Scene.Set(purchase, "_buttonLabel", buyButton.GetComponentInChildren<UILabelValbezo>());
		Scene.Set(purchase, "_priceLabel", priceLabel);
		Scene.Set(purchase, "_buyButton", buyButton);
		Scene.Set(purchase, "_statusLabel", Label("ContinueStatusLabel", buy.transform, 0f, -150f, null));
		Scene.Set(purchase, "_purchasingLabel", Label("ContinuePurchasingLabel", buy.transform, 0f, -200f, null));
		Scene.Set(purchase, "_processingPurchase", Widget<UISprite>("ContinueProcessingSprite", buy.transform, 0f, -250f).gameObject);
		Scene.Set(stage, "_displayer", purchase);
		Scene.Set(stage, "_buyContainer", buy);

		// The video offer is a separate container holding one button that sends
		// WatchAVideoToContinue to the stage's root. The stage keeps both containers, so it can
		// show either the buy option or the video.
		GameObject video = Container("ContinueVideo", t);
		MessageButton("ContinueWatchVideoButton", video.transform, 0f, 0f, null, root, "WatchAVideoToContinue");
		Scene.Set(stage, "_watchAVideoContainer", video);
		return stage;
	}
	#endregion
}
