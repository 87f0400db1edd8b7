/*
 * The options screen (volumes, quality, notifications, privacy and support) with the forced
 * language of ChangeLanguageDebug, and the credits screen that scrolls Resources/Credits.
 * Settings: GAME_LANGUAGE (a SystemLanguage name, e.g. French) forces the language at start.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static partial class GameScene
{
	public const string OptionsStageName = "OptionsMenu";
	public const string CreditsStageName = "CreditsMenu";

	static partial void BuildOptions(List<object> menus)
	{
		string language = Environment.GetEnvironmentVariable("GAME_LANGUAGE");
		ChangeLanguageDebug changeLanguage = Active<ChangeLanguageDebug>("ChangeLanguageDebug");
		// An unset or empty GAME_LANGUAGE leaves forcing off. Otherwise the name is parsed
		// case-insensitively, so "french" also gives SystemLanguage.French. Enum.Parse throws
		// ArgumentException for a name that is not a SystemLanguage member.
		changeLanguage.enableForceLanguage = !string.IsNullOrEmpty(language);
		if (changeLanguage.enableForceLanguage)
			changeLanguage.forcedLanguage = (SystemLanguage)Enum.Parse(typeof(SystemLanguage), language, true);

		HUDOptionStage options = Scene.Make<HUDOptionStage>(OptionsStageName, UiRoot);
		options.gameObject.AddComponent<UIPanel>();
		Transform t = options.transform;
		GameObject stage = options.gameObject;

		// A step count of 0 makes the NGUI slider continuous; the quality slider below uses 6
		// steps, so its value snaps to fifths: 0, 0.2, 0.4 … 1.
		Scene.Set(options, "_musicSlide", Slider("MusicSlider", t, 0f, 300f, 0));
		Scene.Set(options, "_musicOffSprite", Widget<UISprite>("MusicOffSprite", t, -400f, 300f));
		// The on/off button shares the off sprite's position (-400, 300), so the sprite is drawn
		// where the toggle is clicked; sound repeats this layout at y 180.
		MessageButton("MusicOnOffButton", t, -400f, 300f, null, stage, "OnMusicOnOffClick");
		MessageButton("MusicMinusButton", t, -250f, 300f, null, stage, "OnMusicMinusClick").AddComponent<DefaultNavigationButton>();
		MessageButton("MusicPlusButton", t, 250f, 300f, null, stage, "OnMusicPlusClick");

		Scene.Set(options, "_soundSlide", Slider("SoundSlider", t, 0f, 180f, 0));
		Scene.Set(options, "_soundOffSprite", Widget<UISprite>("SoundOffSprite", t, -400f, 180f));
		MessageButton("SoundOnOffButton", t, -400f, 180f, null, stage, "OnSoundOnOffClick");
		MessageButton("SoundMinusButton", t, -250f, 180f, null, stage, "OnSoundMinusClick");
		MessageButton("SoundPlusButton", t, 250f, 180f, null, stage, "OnSoundPlusClick");

		// The quality controls are parented to one container, and the stage receives that
		// container as a whole object as well as the slider and label inside it.
		GameObject quality = Scene.Object("QualityContainer", t);
		Scene.Set(options, "_qualityContainer", quality);
		Scene.Set(options, "_qualitySlide", Slider("QualitySlider", quality.transform, 0f, 60f, 6));
		Scene.Set(options, "_qualityLabel", Label("QualityLabel", quality.transform, 0f, 20f, null));
		MessageButton("QualityMinusButton", quality.transform, -250f, 60f, null, stage, "OnQualityMinusClick");
		MessageButton("QualityPlusButton", quality.transform, 250f, 60f, null, stage, "OnQualityPlusClick");
		quality.SetActive(true);

		GameObject notifications = Scene.Object("NotificationContainer", t);
		Scene.Set(options, "_notificationContainer", notifications);
		// The stage gets the UIButton components of the on and off buttons, not their GameObjects,
		// while the clicks go to the stage through the messages OnNotificationsOn and
		// OnNotificationsOff.
		Scene.Set(options, "_notificationOnButton", MessageButton("NotificationsOnButton", notifications.transform, -150f, -60f, "Options_On", stage, "OnNotificationsOn").GetComponent<UIButton>());
		Scene.Set(options, "_notificationOffButton", MessageButton("NotificationsOffButton", notifications.transform, 150f, -60f, "Options_Off", stage, "OnNotificationsOff").GetComponent<UIButton>());
		notifications.SetActive(true);

		Scene.Set(options, "_privacyButton", MessageButton("PrivacyButton", t, -200f, -200f, "Options_Privacy", stage, "OnPrivacy").GetComponent<UIButton>());
		MessageButton("SupportButton", t, 200f, -200f, "Options_Support", stage, "OnSupport");
		// The support subject is stored already percent-encoded, with "%20" standing for a space.
		Scene.Set(options, "_baseSupportSubject", "Game%20support");

		BackButton("OptionsBackButton", options);

		// Each builder appends the stage name followed by the stage, so menus holds alternating
		// name and stage pairs.
		menus.Add(OptionsStageName);
		menus.Add(options);
	}

	static partial void BuildCredits(List<object> menus)
	{
		HUDCreditsStage credits = Scene.Make<HUDCreditsStage>(CreditsStageName, UiRoot);
		credits.gameObject.AddComponent<UIPanel>();
		GameObject panel = Scene.Object("CreditsPanel", credits.transform);
		// Credits use two panels: one on the stage itself and an inner CreditsPanel, which alone
		// is given to the stage as _creditsPanel.
		Scene.Set(credits, "_creditsPanel", panel.AddComponent<UIPanel>());
		panel.SetActive(true);
		BackButton("CreditsBackButton", credits);

		menus.Add(CreditsStageName);
		menus.Add(credits);
	}

	/// <summary>The back button of a menu stage: back to the title, also on the back input.</summary>
	public static GameObject BackButton(string name, MenuStage stage)
	{
		// The back button is placed at the top left (-800, 450) and returns to the title stage;
		// BackNavigationButton ties it to the back input.
		GameObject back = MenuButton(name, stage.transform, -800f, 450f, "Menu_Back", stage, TitleStageName);
		back.AddComponent<BackNavigationButton>();
		return back;
	}

	static UISlider Slider(string name, Transform parent, float x, float y, int steps)
	{
		// The object is positioned and its step count set before SetActive(true), so the slider is
		// fully configured when it is enabled.
		GameObject go = Scene.Object(name, parent);
		go.transform.localPosition = new Vector3(x, y, 0f);
		UISlider slider = go.AddComponent<UISlider>();
		slider.numberOfSteps = steps;
		go.SetActive(true);
		return slider;
	}
}
