/*
 * Drives the title menus the way the host's click and key commands do. MenuTest finds active
 * objects by name, clicks through UICamera or presses keys, and waits two frames after each
 * action. BootToTitle boots to the title, declines the sign-in popup if one appears, and waits
 * until the Play button takes input. TitleTests covers transitions that hold back input, the quit
 * popup, keyboard focus, Play choosing between the tutorial and the level list, localized labels,
 * the popup queue, transition callbacks and arrow navigation. Dispose sets the language back to
 * English after the French check.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Valbezo;
using Xunit;

/// <summary>Boots to the title and drives the menus as the host's click and key commands do.</summary>
public abstract class MenuTest : EngineTest
{
	protected static GameObject Find(string name)
	{
		// Returns null when no active object has the name; inactive objects are ignored, so
		// buttons of hidden menus are never found.
		return EngineHost.AllObjects.FirstOrDefault(go => go.activeInHierarchy && go.name == name);
	}

	protected static void Click(string name)
	{
		GameObject target = Find(name);
		Assert.True(target != null, "no active " + name);
		UICamera.SimulateClick(target);
		Frames(2);
	}

	protected static void Key(KeyCode key)
	{
		EngineHost.PressKey(key);
		Frames(2);
	}

	/// <summary>The title, its enter transition done; the Google sign-in offered to a fresh save is declined.</summary>
	protected static HUDTitleStage BootToTitle()
	{
		BootUntil(GameScene.TitleStageName);
		RunUntil(() => NotificationsManager.DisplayingPopup, 5);
		// A fresh save may offer a sign-in as a YesNoPopup; it is declined so the title gets its
		// input back.
		if(NotificationsManager.CurrentPopup is YesNoPopup)
			Click("GooglePopupNoButton");
		// The title's buttons take input only once their colliders are enabled at the end of the
		// enter transition.
		Assert.True(RunUntil(() => Find("PlayButton").collider.enabled, 30));
		return GameScene.Title;
	}

	protected static bool Hovered(string name)
	{
		// Keyboard focus shows as the Hover state of the button.
		return Find(name).GetComponent<UIButton>().state == UIButtonColor.State.Hover;
	}
}

public class TitleTests : MenuTest, IDisposable
{
	public void Dispose()
	{
		ValbezoLocManager.ForceCurrentLanguage(SystemLanguage.English, false);
	}

	#region Jobs
	[Fact]
	public void MenuStageEntersWithItsTransitionAndOnlyThenEnablesItsButtons()
	{
		BootToTitle();
		Click("OptionsButton");
		UIPanel panel = Find(GameScene.OptionsStageName).GetComponent<UIPanel>();
		// The options panel is still fading in, so the first click on MusicMinus must not change
		// the volume.
		Assert.True(panel.alpha < 1f);
		float music = SystemAudio.GetMusicVolume();

		Click("MusicMinusButton");

		Assert.Equal(music, SystemAudio.GetMusicVolume());
		Assert.True(RunUntil(() => Find("MusicMinusButton").collider.enabled, 30));
		Assert.Equal(1f, panel.alpha);
		Assert.False(GameScene.Title.gameObject.activeSelf);
		Click("MusicMinusButton");
		// Once the transition is done, one click lowers the music volume by 0.05.
		Assert.Equal(music - 0.05f, SystemAudio.GetMusicVolume(), 3);
	}

	[Fact]
	public void ClickOnATitleButtonReachesItsHandler()
	{
		BootToTitle();

		Click("ExitButton");

		Assert.IsType<QuitPopup>(NotificationsManager.CurrentPopup);
	}

	[Fact]
	public void BackOnTheTitleOpensTheQuitPopupNoClosesItAndYesQuits()
	{
		BootToTitle();

		Key(KeyCode.Escape);
		Assert.IsType<QuitPopup>(NotificationsManager.CurrentPopup);
		// The expected text is in English, the language Dispose restores.
		Assert.Equal("Quit the game", Find("QuitTitleLabel").GetComponent<UILabel>().text);
		Assert.True(Find("PopupBackground").GetComponent<UIPanel>().alpha > 0f);
		Click("QuitNoButton");
		Assert.False(NotificationsManager.DisplayingPopup);
		Assert.False(EngineHost.QuitRequested);

		Key(KeyCode.Escape);
		Click("QuitYesButton");
		Assert.True(EngineHost.QuitRequested);
	}

	[Fact]
	public void ArrowsMoveTheFocusAndEnterClicksTheFocusedButton()
	{
		BootToTitle();

		// The first Return only focuses the default Play button. Two Down presses move the focus
		// to Options, and the next Return clicks Options.
		Key(KeyCode.Return);
		Assert.True(Hovered("PlayButton"));
		Key(KeyCode.DownArrow);
		Key(KeyCode.DownArrow);
		Assert.True(Hovered("OptionsButton"));
		Assert.False(Hovered("PlayButton"));
		Key(KeyCode.Return);

		Assert.NotNull(ActiveStage(GameScene.OptionsStageName));
	}

	[Fact]
	public void PlayOnAFreshSaveStartsTheTutorialAndOnceItIsDoneOpensTheLevelList()
	{
		BootToTitle();
		// A fresh save has no tutorial done, so Play starts the tutorial run and resets the level
		// index from 3 to -1.
		InGameStageOceanRun.Instance.SetLevelIndex(3);

		Click("PlayButton");
		Assert.NotNull(ActiveStage("InGameStageDelayed"));
		Assert.Equal(-1, InGameStageOceanRun.Instance.CurrentLevelIndex);

		EngineHost.ResetWorld();
		ResetSingletons();
		BootToTitle();
		// After a restart with all three tutorial flags set, Play opens the play stage instead of
		// the tutorial run.
		HighLevelGameFlow.HasFinishedTutorialLeftAndRight = true;
		HighLevelGameFlow.HasFinishedTutorialJump = true;
		HighLevelGameFlow.HasFinishedTutorialCrouch = true;
		Click("PlayButton");
		Assert.NotNull(ActiveStage(GameScene.PlayStageName));
		Assert.Null(ActiveStage("InGameStageDelayed"));
	}

	[Fact]
	public void LocalizedLabelShowsTheTextOfItsKeyAndAnUnknownKeyShowsItself()
	{
		UILabelValbezo label = new GameObject("Label").AddComponent<UILabelValbezo>();

		// The text follows the key and the current language. An unknown key shows itself, and an
		// empty key lets the text be set directly.
		label.KeyLoc = "Menu_Play";
		Assert.Equal("Play", label.text);
		ValbezoLocManager.ForceCurrentLanguage(SystemLanguage.French, true);
		Assert.Equal("Jouer", label.text);
		label.KeyLoc = "Menu_NoSuchKey";
		Assert.Equal("Menu_NoSuchKey", label.text);
		label.KeyLoc = "";
		label.text = "12 / 30";
		Assert.Equal("12 / 30", label.text);
	}
	#endregion

	#region Rules
	[Fact]
	public void PopupsShowInTurnAndTakeTheInputFromTheMenuBehind()
	{
		HUDTitleStage title = BootToTitle();
		bool no = false;
		// Queues the quit popup and then a yes/no popup. The object array gives the yes/no labels
		// and actions; its fourth entry, the action that Escape is shown to run, sets no.
		NotificationsManager.AskForPopup((QuitPopup)Scene.Get(title, "_exitPopup"), null, false);
		NotificationsManager.AskForPopup(GameScene.YesNoPopupTemplate("Second"), new object[] { "Popup_Yes", "Popup_No", null, new Action(() => no = true) });
		Assert.IsType<QuitPopup>(NotificationsManager.CurrentPopup);

		// Escape closes the front popup and brings the queued one forward.
		Key(KeyCode.Escape);
		Assert.IsType<YesNoPopup>(NotificationsManager.CurrentPopup);
		Key(KeyCode.Return);
		// Focus goes to the popup's button, not to the title's button behind it.
		Assert.True(Hovered("SecondYesButton"));
		Assert.False(Hovered("PlayButton"));

		// While input is disabled, Escape is ignored and the action does not run.
		NotificationsManager.InputDisabled = true;
		Key(KeyCode.Escape);
		Assert.False(no);
		NotificationsManager.InputDisabled = false;
		Key(KeyCode.Escape);
		Assert.True(no);
		Frames(2);
		Assert.False(NotificationsManager.DisplayingPopup);
		Assert.True(title.StageIsActive);
	}

	[Theory]
	[InlineData(MenuTransitionManager.EMenuTransition.IMMEDIATE, 0)]
	[InlineData(MenuTransitionManager.EMenuTransition.FADE_IN, 8)]
	public void TransitionCallsBackOnEnterAndOnLeave(MenuTransitionManager.EMenuTransition kind, int frames)
	{
		MenuTransitionManager transitions = Scene.Make<MenuTransitionManager>("Transitions");
		Scene.Set(transitions, "_transitionSpeed", 4f);
		transitions.gameObject.SetActive(true);
		GameObject menu = new GameObject("Menu");
		UIPanel panel = menu.AddComponent<UIPanel>();
		int entered = 0, left = 0;

		transitions.SetTransition(kind);
		transitions.Transit(true, menu, () => ++entered);
		Assert.Equal(frames == 0 ? 1 : 0, entered);
		Frames(frames);
		Assert.Equal(1, entered);
		Assert.Equal(1f, panel.alpha);

		transitions.SetTransition(kind);
		transitions.Transit(false, menu, () => ++left);
		Frames(frames);
		Assert.Equal(1, left);
		Assert.Equal(1, entered);
	}

	[Fact]
	public void ATransitionTurnedBackDropsTheCallbackOfTheFirst()
	{
		MenuTransitionManager transitions = Scene.Make<MenuTransitionManager>("Transitions");
		transitions.gameObject.SetActive(true);
		GameObject menu = new GameObject("Menu");
		bool left = false, entered = false;

		// Entering shortly after a leave begins turns the leave back: only the enter callback
		// runs.
		transitions.Transit(false, menu, () => left = true);
		Frames(2);
		transitions.Transit(true, menu, () => entered = true);
		Frames(30);

		Assert.True(entered);
		Assert.False(left);
	}

	/// <summary>From Centre (0,0): Right (200,0), Diagonal (100,120), Top (0,300), Low (-40,-100).</summary>
	[Theory]
	[InlineData(KeyCode.RightArrow, "Right")]
	[InlineData(KeyCode.UpArrow, "Diagonal")]
	[InlineData(KeyCode.DownArrow, "Low")]
	[InlineData(KeyCode.LeftArrow, "Centre")]
	public void NavigationMovesToTheNearestButtonWithinSixtyDegrees(KeyCode arrow, string expected)
	{
		// Measured from Centre: Up picks Diagonal, about 40 degrees off vertical, over Top
		// straight ahead; Down picks Low, about 22 degrees off. Left finds no button within 60
		// degrees (Low is about 68 degrees off), so the focus stays on Centre.
		GameObject root = Scene.Object("Root");
		root.AddComponent<KeyboardNavigation>();
		GameScene.Button("Centre", root.transform, 0f, 0f, null).AddComponent<DefaultNavigationButton>();
		GameScene.Button("Right", root.transform, 200f, 0f, null);
		GameScene.Button("Diagonal", root.transform, 100f, 120f, null);
		GameScene.Button("Top", root.transform, 0f, 300f, null);
		GameScene.Button("Low", root.transform, -40f, -100f, null);
		root.SetActive(true);
		Frames(1);

		// The first Return puts the focus on the default button, Centre.
		Key(KeyCode.Return);
		Key(arrow);

		Assert.True(Hovered(expected));
	}
	#endregion
}
