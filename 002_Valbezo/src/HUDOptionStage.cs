/*
 * Binds the options menu's music, sound and graphics-quality sliders and its notification on/off
 * buttons to the game's audio, quality and notification systems. Each setting is a property: its
 * getter reads the system, and its setter clamps the value, stores it, then writes the stored
 * value back to the widgets. Slider callbacks, plus/minus handlers and RefreshUI all go through
 * that one path. OnInit hooks up the slider callbacks. OnEnterStage records the stage in a static
 * field so RefreshIfRunning can re-sync it from elsewhere, and OnLeaveStage clears that field and
 * saves settings locally and to the server.
 */
using UnityEngine;

public class HUDOptionStage : MenuStage 
{
	[SerializeField] private UISlider _musicSlide = null;
	[SerializeField] private UISlider _soundSlide = null;
	[SerializeField] private UISprite _musicOffSprite = null;
	[SerializeField] private UISprite _soundOffSprite = null;
	[SerializeField] private UISlider _qualitySlide = null;
	[SerializeField] private UILabelValbezo _qualityLabel = null;
	[SerializeField] private GameObject _qualityContainer = null;
	[SerializeField] protected GameObject _notificationContainer = null;
	[SerializeField] protected UIButton _notificationOnButton = null;
	[SerializeField] protected UIButton _notificationOffButton = null;
	[SerializeField] private UIButton _privacyButton = null;
	
	[SerializeField] private float _plusMinusDelta = 0.05f;
	
	/// <summary>
	/// Already URL-encoded, with %20 for spaces, because OnSupport puts it straight into a mailto
	/// link.
	/// </summary>
	[SerializeField] private string _baseSupportSubject = "Hills%20of%20Glory%203D";

    /// <summary>
    /// Holds the stage only between entering and leaving, so RefreshIfRunning does nothing while
    /// the menu is not shown.
    /// </summary>
    private static HUDOptionStage _instance = null;


    /// <summary>
    /// Indexed by the QualityConfig value, so the six keys cover configs 0 to 5, which matches the
    /// 0.2 step QualitySetting uses per config.
    /// </summary>
    private static readonly string[] _qualityLocKeys =
    {
        "Options_Quality_1",
        "Options_Quality_2",
        "Options_Quality_3",
        "Options_Quality_4",
        "Options_Quality_5",
        "Options_Quality_6",
    };

    private float SoundVolume
	{
		get
		{
			return Valbezo.SystemAudio.GetSoundVolume();
		}
		set
		{
			// The value is read back after storing so the slider shows what the audio system kept,
			// and the off sprite appears only at exactly 0.
			Valbezo.SystemAudio.SetSoundVolume(Mathf.Clamp01(value));

			if(_soundSlide != null)
			{
				_soundSlide.value = Valbezo.SystemAudio.GetSoundVolume();
			}
			
			if(_soundOffSprite != null)
			{
				_soundOffSprite.enabled = (Valbezo.SystemAudio.GetSoundVolume() == 0.0f);
			}
		}
	}
	
	private float MusicVolume
	{
		get
		{
			return Valbezo.SystemAudio.GetMusicVolume();
		}
		set
		{
			Valbezo.SystemAudio.SetMusicVolume(Mathf.Clamp01(value));
			
			if(_musicSlide != null)
			{
				_musicSlide.value = Valbezo.SystemAudio.GetMusicVolume();
			}
			
			if(_musicOffSprite != null)
			{
				_musicOffSprite.enabled = (Valbezo.SystemAudio.GetMusicVolume() == 0.0f);
			}
		}
	}
	
	private float QualitySetting
	{
		get
		{
			// Maps the config index into slider space: config 3 gives 0.6.
			return (float)Valbezo.QualityConfigSystem.Instance.CurrentConfig * 0.2f;
		}
		set
		{
			var value01 = Mathf.Clamp01(value);
			// Converts slider space back to a config index: 0.47 becomes 2.35 and rounds to 2.
			// Mathf.RoundToInt rounds halves to the even integer, so 0.5 gives 2.5 and then 2.
			Valbezo.QualityConfig conf = (Valbezo.QualityConfig) Mathf.RoundToInt(value01 * 5.0f);
			
			Valbezo.QualityConfigSystem.Instance.CurrentConfig = conf;
			// The config is read back after assigning it, so the slider and label show the value
			// the quality system actually holds.
			conf = Valbezo.QualityConfigSystem.Instance.CurrentConfig;
			
			if(_qualitySlide != null)
			{
				_qualitySlide.value = (float)conf * 0.2f;
			}
			
			if(_qualityLabel != null)
			{
				_qualityLabel.KeyLoc = _qualityLocKeys[(int)conf];
			}
		}
	}
	
	private bool DisplayQuality
	{
		get
		{
			return BuildConfigVariables.Instance.GetVariableAsBool("valbezo.quality.enabled");
		}
	}

    protected bool DisplayNotifications
	{
		get
		{
			Valbezo.SystemPushNotification push = Valbezo.SystemPushNotification.Instance;
			Valbezo.LocalNotification local = Valbezo.LocalNotification.Instance;

			// The notification section is shown if push or local notifications are both enabled
			// and toggleable.
			return (push.IsEnable && push.CanTogglePushNotifications) ||
					(local.IsEnable && local.CanToggleLocalNotifications);
		}
	}

    protected bool NotificationsEnabled
	{
		get
		{
			// Reports false when neither kind can be toggled; otherwise true if either kind is
			// currently on.
			if( Valbezo.SystemPushNotification.Instance.CanTogglePushNotifications ||
			    Valbezo.LocalNotification.Instance.CanToggleLocalNotifications)
			{
				return Valbezo.SystemPushNotification.Instance.PushNotificationsAreEnabled
						|| Valbezo.LocalNotification.Instance.LocalNotificationsAreEnabled;
			}
			
			return false;
		}
		set
		{
			// Only the kinds that can be toggled are written; the others keep their state.
			if(Valbezo.SystemPushNotification.Instance.CanTogglePushNotifications)
			{
				Valbezo.SystemPushNotification.Instance.PushNotificationsAreEnabled = value;
			}
			
			if(Valbezo.LocalNotification.Instance.CanToggleLocalNotifications)
			{
				Valbezo.LocalNotification.Instance.LocalNotificationsAreEnabled = value;
			}

		}

	}

    protected override bool OnInit ()
    {
        base.OnInit ();
		
		if(_musicSlide != null)
		{
			_musicSlide.onChange.Add(new EventDelegate(OnMusicSliderClick));
		}
		
		if(_soundSlide != null)
		{
			_soundSlide.onChange.Add(new EventDelegate(OnSoundSliderClick));
		}
		
		
		// When the quality system is disabled, the quality container is destroyed instead of the
		// slider being wired. This happens only if the slider reference is set.
		if(_qualitySlide != null)
		{
			if(Valbezo.QualityConfigSystem.Instance.IsEnabled)
			{
				_qualitySlide.onChange.Add(new EventDelegate(OnQualitySliderClick));
			}
			else if(_qualityContainer != null)
			{
				ValbezoDebug.Log("[HUDOptionStage] Quality config is not enabled on this platform, destroying it!");
				Object.Destroy(_qualityContainer);
			}
		}

		return true;
    }

    protected override void OnEnterStage ()
    {
        base.OnEnterStage ();

		_instance = this;
		RefreshUI();
    }
	
	private void RefreshUI()
	{
		// Self-assignment runs each setter, which pushes the stored system values into the
		// sliders, off sprites and quality label.
		MusicVolume = MusicVolume;
		SoundVolume = SoundVolume;

		if(Valbezo.QualityConfigSystem.Instance.IsEnabled)
		{
			QualitySetting = QualitySetting;
		}
		
		RefreshNotifications();
	}
	
	public static void RefreshIfRunning()
	{
		if(_instance != null)
		{
			_instance.RefreshUI();
		}
	}

    protected override void OnLeaveStage ()
    {
        base.OnLeaveStage ();

		_instance = null;

		Valbezo.UserSettingsSystem.Instance.Save();
		Valbezo.DistantUserSettingsSystem.Instance.SaveOnServer((Valbezo.EUserSettingsResult res) => {});
    }

    protected override void OnEnterStageAfterTransition ()
    {
        base.OnEnterStageAfterTransition ();

		RefreshNotifications();
    }

	private void OnMusicOnOffClick()
	{
		// Any nonzero volume switches to 0, and from 0 it returns to 0.5 rather than to the
		// earlier level.
		if(MusicVolume == 0.0f)
		{
			MusicVolume = 0.5f;
		}
		else
		{
			MusicVolume = 0.0f;
		}
	}
	
	private void OnMusicMinusClick()
	{
		// The setter clamps, so 0.03 minus 0.05 becomes 0 and shows the off sprite.
		MusicVolume -= _plusMinusDelta;
	}
	
	private void OnMusicPlusClick()
	{
		MusicVolume += _plusMinusDelta;
	}

    public void OnMusicSliderClick()
    {
        MusicVolume = _musicSlide.value;
    }
	
	
	private void OnSoundOnOffClick()
	{
		if(SoundVolume == 0.0f)
		{
			SoundVolume = 0.5f;
		}
		else
		{
			SoundVolume = 0.0f;
		}
	}
	
	private void OnSoundMinusClick()
	{
		SoundVolume -= _plusMinusDelta;
	}
	
	private void OnSoundPlusClick()
	{
		SoundVolume += _plusMinusDelta;
	}

    public void OnSoundSliderClick()
    {
        SoundVolume = _soundSlide.value;
    }
	
	private void OnQualityMinusClick()
	{
		// A 0.2 step moves one quality config. The setter clamps and rounds, so pressing plus at
		// config 5 gives 1.2, clamped to 1, which stays config 5.
		QualitySetting -= 0.2f;
	}
	
	private void OnQualityPlusClick()
	{
		QualitySetting += 0.2f;
	}

	public void OnQualitySliderClick()
	{
		QualitySetting = _qualitySlide.value;
	}
	
	private void OnNotificationsOn()
	{
		NotificationsEnabled = true;
		RefreshNotifications();
	}
	
	private void OnNotificationsOff()
	{
		NotificationsEnabled = false;
		RefreshNotifications();
	}
	
	private void RefreshNotifications()
	{
		bool displayNotifications = DisplayNotifications;
		
		// With nothing toggleable, the container is hidden and the buttons are left alone.
		// Otherwise only the button states are updated, and the container's active state is not
		// changed here.
		if(!displayNotifications)
		{
			if(_notificationContainer != null)
			{
				NGUITools.SetActive(_notificationContainer, false);
			}
			
			return;
		}
		
		RefreshNotificationsButtonState();
	}

    protected virtual void RefreshNotificationsButtonState()
    {
        if(_notificationOnButton != null)
        {
            // Each button is enabled only when pressing it would change the state: On while
            // notifications are off, Off while they are on.
            EnableAllSiblingButtons(_notificationOnButton, !NotificationsEnabled);
        }

        if(_notificationOffButton != null)
        {
            EnableAllSiblingButtons(_notificationOffButton, NotificationsEnabled);
        }
    }

    private void EnableAllSiblingButtons(UIButton button, bool enable)
    {
        // GetComponents returns every UIButton on the same GameObject as the given button, and
        // each of them gets the same enabled state.
        var buttonList = button.GetComponents<UIButton>();
        foreach(var single in buttonList)
        {
            single.isEnabled = enable;
        }
    }
	
	private void OnSupport()
	{
		// Without the support address in the build config, the action only logs an error.
		if( !BuildConfigVariables.Instance.ContainsVariable("valbezo.game.mailsupport") )
		{
			ValbezoDebug.LogError("[MAIL] The variable valbezo.game.mailsupport is not defined. ");
			return;
		}

		string mail = BuildConfigVariables.Instance.GetVariable("valbezo.game.mailsupport");
		// The subject is the serialized base subject followed by an encoded " Android" suffix.
		Application.OpenURL("mailto:"+mail+"?subject="+_baseSupportSubject+"%20Android");
	}

	private void OnPrivacy()
	{
		string urlPrivacy = Valbezo.LegalTermsSystem.Instance.UrlPrivacyPolicy;
		// The privacy button is shown and the URL opened only when a privacy policy URL is set;
		// otherwise the button is hidden.
		if(!string.IsNullOrEmpty(urlPrivacy))
		{
			NGUITools.SetActive( _privacyButton.gameObject, true);
			Application.OpenURL( Valbezo.LegalTermsSystem.Instance.UrlPrivacyPolicy );
		}
		else
		{
			NGUITools.SetActive( _privacyButton.gameObject, false);
		}
	}
}
