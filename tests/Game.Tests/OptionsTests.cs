/*
 * Drives the options and credits screens and the title's message of the day through clicks, and
 * tests a few UI components built by hand. EnterOptions boots to the title, opens the options and
 * waits until the music minus button becomes clickable. Dispose sets the language back to English,
 * because one test forces another language.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Valbezo;
using Xunit;

public class OptionsTests : MenuTest, IDisposable
{
	public void Dispose()
	{
		ValbezoLocManager.ForceCurrentLanguage(SystemLanguage.English, false);
	}

	static void EnterOptions()
	{
		BootToTitle();
		Click("OptionsButton");
		// The options transition is given up to 30 frames to enable the buttons.
		Assert.True(RunUntil(() => Find("MusicMinusButton").collider.enabled, 30));
	}

	static float Slider(string name)
	{
		return Find(name).GetComponent<UISlider>().value;
	}

	#region Jobs
	[Fact]
	public void OptionsChangeTheVolumesAndKeepThemAfterARestart()
	{
		EnterOptions();
		Click("MusicMinusButton");
		Click("MusicMinusButton");
		// The on/off button sets the sound to 0, and its slider must show it.
		Click("SoundOnOffButton");
		Assert.Equal(0.9f, Slider("MusicSlider"), 3);
		Assert.Equal(0f, Slider("SoundSlider"));
		Click("OptionsBackButton");

		// A restart: a new world and new statics, on the same data folder.
		EngineHost.ResetWorld();
		ResetSingletons();
		ResetAudio();
		EnterOptions();

		Assert.Equal(0.9f, Slider("MusicSlider"), 3);
		Assert.Equal(0f, Slider("SoundSlider"));
		Assert.True(Find("SoundOffSprite").GetComponent<UISprite>().enabled);
		// NGUI's global sound volume follows the restored sound setting.
		Assert.Equal(0f, NGUITools.soundVolume);
	}

	[Fact]
	public void TheForcedLanguageOfChangeLanguageDebugShowsOnTheLabels()
	{
		// The label is created before the debug object is active, so it first shows the English
		// text.
		UILabelValbezo label = new GameObject("Label").AddComponent<UILabelValbezo>();
		label.KeyLoc = "Menu_Play";
		GameObject debug = Scene.Object("ChangeLanguageDebug");
		debug.AddComponent<ChangeLanguageDebug>().enableForceLanguage = true;

		Assert.Equal("Play", label.text);
		// Activating the object with the forced-language flag set must change the text of existing
		// labels.
		debug.SetActive(true);

		Assert.Equal("Jouer", label.text);
	}

	[Fact]
	public void CreditsListTheNamesOfTheXmlAndScrollUp()
	{
		BootToTitle();
		Click("CreditsButton");
		Transform panel = Find("CreditsPanel").transform;
		float start = panel.localPosition.y;

		// The label texts are collected before the scrolling, and after 30 frames the panel must
		// have moved up.
		List<string> lines = panel.GetComponentsInChildren<UILabel>().Select(l => l.text).ToList();
		Frames(30);

		Assert.Equal(new[] { "Credits", "Game design", "Alice Martin", "Bruno Petit", "Programming", "Chloe Durand", "David Moreau", "Art", "Emma Laurent", "All rights reserved." }, lines);
		Assert.True(panel.localPosition.y > start);
	}

	[Fact]
	public void TheMessageOfTheDayShowsItsLiveVariableTextAndHidesWhenEmpty()
	{
		BootToTitle();
		UILabel label = Find("MessageOfTheDayLabel").GetComponent<UILabel>();
		Assert.Equal(LiveVariablesSystem.Current.GetVariable<string>("Game.MessageOfTheDay"), label.text);
		Assert.True(label.enabled);

		// Turning the object off and on again makes it read the variable anew. With an empty
		// message the label is disabled.
		LiveVariablesSystem.Current.SetVariable("Game.MessageOfTheDay", "");
		GameObject motd = Find("MessageOfTheDay");
		motd.SetActive(false);
		motd.SetActive(true);

		Assert.False(label.enabled);
	}

	[Fact]
	public void ResumeChecksTheControllerAndMapsThePadButtons()
	{
		((List<KeyCode>)typeof(ControllerPlugged).GetField("_controllerInputCode", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
		BootToTitle();
		// Before detection no pad button is mapped: pad button 0 is neither Validate nor Back.
		Assert.Equal(KeyCode.None, ControllerPlugged.GetCode(ControllerPlugged.GameInput.BACK));

		// A resume from the background runs the controller check, and the pad button press that
		// follows is detected.
		EngineHost.SendApplicationPause(true);
		EngineHost.SendApplicationPause(false);
		Frames(1);
		Key(KeyCode.JoystickButton0);

		Assert.Equal(KeyCode.JoystickButton0, ControllerPlugged.GetCode(ControllerPlugged.GameInput.DOWNBUTTON));
		Assert.Equal(KeyCode.JoystickButton6, ControllerPlugged.GetCode(ControllerPlugged.GameInput.BACK));
		// After detection, focus for pad navigation is on the Play button and no popup is shown.
		Assert.True(Hovered("PlayButton"));
		Assert.False(NotificationsManager.DisplayingPopup);
	}
	#endregion

	#region Rules
	[Fact]
	public void VolumesStayWithinZeroAndOneAndOnOffRestoresHalf()
	{
		EnterOptions();

		// Plus at full volume stays at 1, and minus while muted stays at 0.
		Click("MusicPlusButton");
		Assert.Equal(1f, SystemAudio.GetMusicVolume());
		Click("MusicOnOffButton");
		Assert.True(Find("MusicOffSprite").GetComponent<UISprite>().enabled);
		Click("MusicMinusButton");
		Assert.Equal(0f, SystemAudio.GetMusicVolume());
		// Turning music back on after a mute sets 0.5, not the volume it had before.
		Click("MusicOnOffButton");
		Assert.Equal(0.5f, SystemAudio.GetMusicVolume());
		Assert.False(Find("MusicOffSprite").GetComponent<UISprite>().enabled);
		// Setting the slider directly writes through to the stored sound volume.
		Find("SoundSlider").GetComponent<UISlider>().value = 0.3f;
		Assert.Equal(0.3f, SystemAudio.GetSoundVolume(), 3);
	}

	[Fact]
	public void PrivacyAndSupportOpenTheirAddresses()
	{
		EnterOptions();
		// Logged captures the log, where each OpenURL call appears with its address.
		string log = Logged(() =>
		{
			Click("PrivacyButton");
			Click("SupportButton");
		});

		Assert.Contains("OpenURL " + LegalTermsSystem.Instance.UrlPrivacyPolicy, log);
		Assert.Contains("OpenURL mailto:" + BuildConfigVariables.Instance.GetVariable("valbezo.game.mailsupport") + "?subject=", log);
	}

	/// <summary>
	/// The clip height stays at 1080 and the width follows the aspect ratio, capped at 16:9. At
	/// 1280x720 that gives 1080*16/9 = 1920. At 4:3 it gives 1440. The 2:1 screen is wider than
	/// 16:9, so it is capped at 1920.
	/// </summary>
	[Theory]
	[InlineData(1280, 720, 1920f)]
	[InlineData(1024, 768, 1440f)]
	[InlineData(2160, 1080, 1920f)]
	public void PanelRatioClamperClipsTheUiToSixteenNinthsAtMost(int width, int height, float clipWidth)
	{
		Screen.SetResolution(width, height, true);
		new GameObject("Camera").AddComponent<Camera>();
		GameObject ui = Scene.Object("Ui");
		UIPanel panel = ui.AddComponent<UIPanel>();
		ui.AddComponent<PanelRatioClamper>();
		ui.SetActive(true);

		Frames(1);

		Assert.Equal(clipWidth, panel.baseClipRegion.z, 1);
		Assert.Equal(1080f, panel.baseClipRegion.w);
	}

	[Fact]
	public void BlackStripsRemoveThemselvesWhilePlaying()
	{
		GameObject strips = new GameObject("BlackStrips");
		strips.AddComponent<BlackStripController>();

		Frames(1);

		// The component destroys its own object within one frame, and Unity's == treats a
		// destroyed object as null.
		Assert.True(strips == null);
	}
	#endregion
}
