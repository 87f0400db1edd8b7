/*
 * Checks how the quality tier is chosen at boot, how a change made through the options slider or
 * the property reaches the scene, and how the tier is saved and restored. Each test sets its
 * inputs first (an XML phone table, the screen size or a build config variable), then calls
 * BootSystems and reads the tier through Current. The theory writes the phone table to disk, and
 * Dispose deletes it so that later tests boot without one.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Valbezo;
using Xunit;

public class QualityTests : ConfigTest
{
	/// <summary>The phone build's table, read through WWW before the one in Resources.</summary>
	static readonly string PhoneTable = Path.Combine(Application.dataPath, "assets", "config", "graphic_config_properties.xml");

	public override void Dispose()
	{
		// Removes the table that the theory writes; File.Delete does not throw when the file is
		// absent, so tests that never wrote it are unaffected.
		File.Delete(PhoneTable);
		base.Dispose();
	}

	static QualityConfig Current
	{
		get { return QualityConfigSystem.Instance.CurrentConfig; }
	}

	[Fact]
	public void TheTierIsChosenAndAChangeIsAppliedAndRemembered()
	{
		BootSystems();
		// Neither table knows the headless device: 4 cores at 1280x720 give the middle tier.
		Assert.Equal(QualityConfig.NormalConfig, Current);
		QualityConfigurable configurable = Scene.Make<QualityConfigurable>("Sea");
		GameObject[] details = new GameObject[5];
		for(int i = 0; i < details.Length; ++i)
			details[i] = Scene.Object("Detail" + i, configurable.transform);
		// Hands the five detail objects to the configurable's private list; once the tier is High,
		// the first four must be active and the fifth hidden.
		Scene.Set(configurable, "_levelQualities", details);
		configurable.gameObject.SetActive(true);
		HUDOptionStage options = Scene.Make<HUDOptionStage>("OptionsMenu");
		UISlider slider = Scene.Make<UISlider>("QualitySlider", options.transform);
		Scene.Set(options, "_qualitySlide", slider);
		options.Init();

		// Moving the slider to 0.75 is expected to select High and to snap the slider to 0.8,
		// compared to three decimal places.
		slider.value = 0.75f;

		Assert.Equal(QualityConfig.HighConfig, Current);
		Assert.Equal(0.8f, slider.value, 3);
		Assert.Equal(new[] { true, true, true, true, false }, Array.ConvertAll(details, d => d.activeSelf));
		// Saves before Restart so that the second boot reads High from the save rather than
		// choosing the tier again.
		UserSettingsSystem.Instance.Save();
		Restart();
		BootSystems();
		Assert.Equal(QualityConfig.HighConfig, Current);
	}

	[Fact]
	public void AChangeInARunHidesTheSceneDetailsAboveTheTier()
	{
		BootUntil(GameScene.TitleStageName);
		((SubStageInterface)GameScene.Menus).GoToStage("InGameStageDelayed");
		Assert.True(RunUntil(() => GameScene.InGameHud.StageIsActive, 3000), "the run never started");
		GameObject detail = EngineHost.AllObjects.First(go => go.name == "SeaSurfaceDetail2");
		Assert.True(detail.activeInHierarchy);

		// Sets the tier directly instead of through the slider; the scene detail must still be
		// hidden.
		QualityConfigSystem.Instance.CurrentConfig = QualityConfig.LowConfig;

		Assert.False(detail.activeInHierarchy);
	}

	[Theory]
	[InlineData("<entry key=\"Headless\">High</entry>", "", 1280, QualityConfig.HighConfig)]
	[InlineData("", "<entry key=\"Headless GPU\">Low</entry>", 1280, QualityConfig.LowConfig)]
	[InlineData("<entry key=\"Headless\">UltraLow</entry>", "<entry key=\"Headless GPU\">High</entry>", 1280, QualityConfig.UltraLowConfig)]
	[InlineData("<entry key=\"Headless\">Fast</entry>", "", 1280, QualityConfig.NormalConfig)]
	[InlineData("<entry key=\"Other\">High</entry>", "", 1920, QualityConfig.NormalPlusConfig)]
	public void TheChoiceComesFromThePhoneTablesElseFromTheHardware(string devices, string processors, int width, QualityConfig expected)
	{
		Directory.CreateDirectory(Path.GetDirectoryName(PhoneTable));
		File.WriteAllText(PhoneTable, "<?xml version=\"1.0\"?>\n<graphicconfig>\n<devices>" + devices + "</devices>\n<graphicprocessor>" + processors + "</graphicprocessor>\n</graphicconfig>");
		// The height keeps a 16:9 ratio: 1280 gives 720 and 1920 gives 1080.
		Screen.SetResolution(width, width * 9 / 16, true);
		BootSystems();

		Assert.Equal(expected, Current);
	}

	[Fact]
	public void AnUnknownSavedTierFallsBackToTheChoice()
	{
		BootSystems();
		// Stores a tier name that no config has; reading the tier must give the hardware choice
		// and rewrite the stored value to "NormalConfig".
		UserSettingsSystem.CurrentSave.SetStoredValue(EEnvDict.Options, "QualitySettings", "Bogus");

		Assert.Equal(QualityConfig.NormalConfig, Current);
		string saved;
		UserSettingsSystem.CurrentSave.GetStoredValue(EEnvDict.Options, "QualitySettings", out saved);
		Assert.Equal("NormalConfig", saved);
	}

	[Fact]
	public void WhenDisabledTheTierStaysAtTheTopAndIsNotChanged()
	{
		// The build config is read at boot. With quality disabled the tier stays UltraHigh, the
		// setter is ignored and nothing is stored under QualitySettings.
		Environment.SetEnvironmentVariable("GAME_BUILDCONFIG", "valbezo.quality.enabled=false");
		BootSystems();

		QualityConfigSystem.Instance.CurrentConfig = QualityConfig.LowConfig;

		Assert.Equal(QualityConfig.UltraHighConfig, Current);
		string saved;
		Assert.False(UserSettingsSystem.CurrentSave.GetStoredValue(EEnvDict.Options, "QualitySettings", out saved));
	}
}
