/*
 * Plays sound effects on AudioSource objects taken from a pool, and drives two ambiance sources,
 * normal and torpedo (boost). Each played sound is tracked in _activesSound. Update reapplies the
 * user's sound volume to every tracked and ambiance source and, unless paused, returns finished
 * sources to the pool. Pause, resume and scene exit act on all tracked sounds together. The list
 * and pool are set up in Awake, so PlaySound must not run before it.
 */
using UnityEngine;
using System.Collections.Generic;
using Valbezo;

public class OceanRunSoundManager : MonoBehaviour
{
    [SerializeField] private Pool _audioSourcePool;
    [SerializeField] private AudioListener _listener;

    [SerializeField] private AudioSource _ambianceNormalAudioSource;
    [SerializeField] private AudioSource _ambianceTorpedoAudioSource;

    /// <summary>
    /// Sources currently taken from the pool. Each one is returned once it stops playing or on
    /// scene exit.
    /// </summary>
    private List<AudioSource> _activesSound;

    /// <summary>
    /// Records that the torpedo ambiance was playing when paused, so resume restarts only what was
    /// running.
    /// </summary>
    private bool _torpedoAmbiancePause;

    /// <summary>
    /// While true, Update does not release stopped sources: a paused AudioSource reports isPlaying
    /// as false and would otherwise be sent back to the pool.
    /// </summary>
    private bool _soundsPaused;

    private bool _soundEffectEnabled = true;
    /// <summary>
    /// Applies to pooled effects only; the ambiance sources ignore it.
    /// </summary>
    [SerializeField] private float _allSoundVolumeRatio = 0.5f;

    // Singleton instance
    private static OceanRunSoundManager _instance = null;

    // Public Accessor/Mutator
    #region Public Accessor/Mutator
    public bool SoundEffectEnabled
    {
        // Changing this does not affect sounds already playing, since the setter only stores the
        // flag. It is read when PlaySound configures a source.
        get { return _soundEffectEnabled; }
        set { _soundEffectEnabled = value; }
    }
    #endregion

    #region Public Methods
    public static OceanRunSoundManager Instance
    {
        get { return _instance; }
    }

    public AudioSource PlaySound(AudioClip clipToPlay, bool loop)
    {
        // These overloads fill in the listener's transform, no loop and pitch 1 where they are not
        // given.
        return PlaySound(clipToPlay, _listener.transform, loop, 1f);
    }

    public AudioSource PlaySound(AudioClip clipToPlay)
    {
        return PlaySound(clipToPlay, _listener.transform, false, 1f);
    }

    public AudioSource PlaySound(AudioClip clipToPlay, float pitch)
    {
        return PlaySound(clipToPlay, _listener.transform, false, pitch);
    }

    public AudioSource PlaySound(AudioClip clipToPlay, Transform tr, bool loop)
    {
        return PlaySound(clipToPlay, tr, loop, 1f);
    }

    public AudioSource PlaySound(AudioClip clipToPlay, Transform tr)
    {
        return PlaySound(clipToPlay, tr, false, 1f);
    }

    public AudioSource PlaySound(AudioClip clipToPlay, Transform tr, float pitch)
    {
        return PlaySound(clipToPlay, tr, false, pitch);
    }

    public AudioSource PlaySound(AudioClip clipToPlay, Transform tr, bool loop, float pitch)
    {
        // Returns null, tracking nothing, when the pool has no instance or the instance lacks an
        // AudioSource. Example volume: clip ratio 1, sound volume 0.8 and the 0.5 global ratio
        // give 0.4.
        GameObject source = _audioSourcePool.GetInstance();
        if (source == null)
        {
            return null;
        }

        AudioSource audioSource = source.GetComponent<AudioSource>();
        if (audioSource == null)
        {
            return null;
        }

        _activesSound.Add(audioSource);

        audioSource.loop = loop;
        audioSource.clip = clipToPlay;
        audioSource.pitch = pitch;
        audioSource.volume = SystemAudio.GetClipVolumeRatio(clipToPlay) * SystemAudio.GetSoundVolume() * _allSoundVolumeRatio;
        source.transform.position = tr.position;
        // Parenting to tr makes the sound follow that transform until it is released back under
        // this manager.
        source.transform.parent = tr;
        // Each pooled object must carry an AudioReverbFilter, because EnableSoundEffects reads it
        // without a null check.
        EnableSoundEffects(source, _soundEffectEnabled);

        audioSource.Play();

        return audioSource;
    }
    #endregion

    #region Private Methods
    private void EnableSoundEffectsOnAllSounds(bool enabled)
    {
        foreach (AudioSource audio in _activesSound)
        {
            EnableSoundEffects(audio.gameObject, enabled);
        }
    }

    /// <summary>
    /// The reverb filter is the only component switched by the sound-effects flag.
    /// </summary>
    private void EnableSoundEffects(GameObject source, bool enabled)
    {
        AudioReverbFilter reverb = source.GetComponent<AudioReverbFilter>();
        reverb.enabled = enabled;
    }

    private void UpdateAmbianceVolume()
    {
        UpdateAudioSourceVolume(_ambianceNormalAudioSource);
        UpdateAudioSourceVolume(_ambianceTorpedoAudioSource);
    }

    private void PlayAmbianceNormal()
    {
        // Returns early when already playing, so a repeated call does not restart the clip.
        if(_ambianceNormalAudioSource.isPlaying)
        {
            return;
        }

        _ambianceNormalAudioSource.Play();
        UpdateAudioSourceVolume(_ambianceNormalAudioSource);
    }


    private void PlayTorpedoAmbiance()
    {
        if(_ambianceTorpedoAudioSource.isPlaying)
        {
            return;
        }

        _ambianceTorpedoAudioSource.Play();
        UpdateAudioSourceVolume(_ambianceTorpedoAudioSource);
    }

    private void StopTorpedoAmbiance()
    {
        if (!_ambianceTorpedoAudioSource.isPlaying)
        {
            return;
        }

        _ambianceTorpedoAudioSource.Stop();
    }

    /// <summary>
    /// Stops only the torpedo ambiance and clears its pause flag. The normal ambiance keeps
    /// playing.
    /// </summary>
    private void StopAmbiance()
    {
        if (_ambianceTorpedoAudioSource.isPlaying)
        {
            _ambianceTorpedoAudioSource.Stop();
            _torpedoAmbiancePause = false;
        }
    }

    private void PauseAmbiance()
    {
        if (_ambianceNormalAudioSource.isPlaying)
        {
            _ambianceNormalAudioSource.Pause();
        }
        if (_ambianceTorpedoAudioSource.isPlaying)
        {
            _ambianceTorpedoAudioSource.Pause();
            _torpedoAmbiancePause = true;
        }
    }

    private void ResumeAmbiance()
    {
        // The normal ambiance is played without checking whether it was playing before the pause.
        _ambianceNormalAudioSource.Play();
        if(_torpedoAmbiancePause)
        {
            _ambianceTorpedoAudioSource.Play();
            _torpedoAmbiancePause = false;
        }
    }

    private void CheckActiveSound()
    {
        // Stopped sources are moved back under the manager so they no longer follow their
        // transform, returned to the pool, and removed from the list in the same pass.
        _activesSound.RemoveAll(audioSrc =>
        {
            if(!audioSrc.isPlaying)
            {
                audioSrc.transform.parent = this.transform;
                _audioSourcePool.DisposeInstance(audioSrc.gameObject);
                return true;
            }
            return false;
        });
    }

    private void UpdateAudioSourceVolume(AudioSource source)
    {
        if(source != null)
        {
            // The ambiance sources take no global ratio.
            source.volume = SystemAudio.GetSoundVolume() * SystemAudio.GetClipVolumeRatio(source.clip);
        }
    }

    private void UpdateAllSoundsVolume()
    {
        foreach(AudioSource source in _activesSound)
        {
            source.volume = SystemAudio.GetClipVolumeRatio(source.clip) * SystemAudio.GetSoundVolume() * _allSoundVolumeRatio;
        }

        UpdateAmbianceVolume();
    }
    #endregion

    #region Unity Methods
    private void Awake()
    {
        _instance = this;
        _audioSourcePool.Start(this.gameObject, new Pool.Initializer(Pool.ActivateBasicFunction), null, null);
        // Update dereferences this list every frame, so it must exist before the first Update.
        _activesSound = new List<AudioSource>();
    }

    public void OnPause()
    {
        foreach (AudioSource audioSource in _activesSound)
        {
            audioSource.Pause();
        }
        // Set so that Update keeps the paused sources instead of releasing them.
        _soundsPaused = true;
        PauseAmbiance();
    }

    public void OnResume()
    {
        foreach (AudioSource audioSource in _activesSound)
        {
            audioSource.Play();
        }
        _soundsPaused = false;
        ResumeAmbiance();
    }

    public void StartLevel()
    {
        // A run quit from the pause menu never resumed its sounds.
        _soundsPaused = false;
        PlayAmbianceNormal();
    }

    public void OnExitScene()
    {
        // Releases every tracked sound whatever its state. The ambiance sources are not stopped
        // here.
        foreach (AudioSource audioSource in _activesSound)
        {
            audioSource.Stop();
            audioSource.transform.parent = this.transform;
            _audioSourcePool.DisposeInstance(audioSource.gameObject);
        }

        _activesSound.Clear();
    }

    private void Update()
    {
        // The volumes follow the user's setting, like the music's.
        UpdateAllSoundsVolume();
        // The Count check skips the RemoveAll pass when nothing is tracked.
        if (!_soundsPaused && _activesSound.Count > 0)
        {
            CheckActiveSound();
        }
    }
    #endregion

    public void StartBoostAmbiance()
    {
        // Boost maps onto the torpedo ambiance.
        PlayTorpedoAmbiance();
    }

    public void StopBoostAmbiance()
    {
        StopTorpedoAmbiance();
    }
}
