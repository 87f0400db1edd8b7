/*
 * Scene singleton that plays and crossfades four music tracks: loading, menu, in-game intro and
 * in-game loop. Each AudioSource is wrapped in a Music object, and the source's volume is the
 * global music volume times the track's ratio times the clip's ratio from SystemAudio.
 * OnGameStart, OnMenuEnter, OnInGameEnter, OnPause and OnResume start fades, kept at most one per
 * track. Update advances those fades each frame, reapplies volumes, and hands over from the intro
 * to the scheduled loop track. The wrappers are built in Awake, and the first fade waits until
 * SystemAudio is enabled.
 */
using UnityEngine;
using System.Collections.Generic;
using Valbezo;

public class MusicManager : MonoBehaviour
{
    [SerializeField] private AudioSource _menuMusicAudioSource;
    [SerializeField] private AudioSource _inGameMusicAudioSource;
    [SerializeField] private AudioSource _inGameMusicLoopAudioSource;
    [SerializeField] private AudioSource _loadingMusicAudioSource;

    private Music _menuMusic;
    private Music _inGameMusic;
    private Music _inGameLoopMusic;
    private Music _loadingMusic;
    /// <summary>
    /// Track treated as playing. It is null until OnGameStart, and the enter methods compare
    /// against it by reference to ignore repeated calls.
    /// </summary>
    private Music _currentMusic;
    /// <summary>
    /// True from scheduling the loop track until it is seen playing after the intro ends, or until
    /// the menu cancels it.
    /// </summary>
    private bool _inGameLoopMusicScheduledButNotPlayed;

    /// <summary>
    /// Holds one fade per track. Starting a new fade on a track replaces the running one instead of
    /// running both.
    /// </summary>
    private Dictionary<Music, FadeMusicProcess> _fadeProcessByMusic = new Dictionary<Music, FadeMusicProcess>();

    private bool _waitSystemAudioInit = false;

    // Private Class
    private class Music
    {
        /// <summary>
        /// Takes the source's inspector volume as the initial ratio, so that level is kept and then
        /// scaled by the global and clip ratios.
        /// </summary>
        public Music(AudioSource musicSource)
        {
            _source = musicSource;
            _ratio = _source.volume;
        }

        private AudioSource _source;

        public AudioSource Source
        {
            get { return _source; }
        }

        private float _ratio = 1.0f;

        public float Ratio
        {
            get { return _ratio; }
            // Clamps to 0..1 and reapplies the volume at once, so a fade step is heard in the same
            // frame.
            set
            {
                _ratio = Mathf.Clamp01(value);
                Update();
            }
        }


        public float Volume
        {
            get { return SystemAudio.GetMusicVolume(); } // return for all
        }

        public void Update()
        {
            // Example: music volume 0.8, ratio 0.5 and clip ratio 1 give a source volume of 0.4.
            _source.volume = Volume * Ratio * SystemAudio.GetClipVolumeRatio(_source.clip);
        }

        public override string ToString()
        {
            return _source.ToString();
        }
    }

    /// <summary>
    /// Linear fade of one track's ratio from a start value to a target over a duration, driven by
    /// Update(deltaTime). Both constructors start the source if it is not playing, so a fade-in
    /// also begins playback.
    /// </summary>
    private class FadeMusicProcess
    {
        /// <summary>
        /// Sets the ratio to the start value immediately, so a fade from 0 begins silent.
        /// </summary>
        public FadeMusicProcess(Music music, float startVolume, float aimedVolume, float duration)
        {
            _music = music;
            _aimedVolume = aimedVolume;
            _duration = duration;
            _startVolume = startVolume;
            _music.Ratio = startVolume;
            _timer = 0.0f;

            if (!_music.Source.isPlaying)
            {
                _music.Source.Play();
            }
        }

        /// <summary>
        /// Starts from the track's current ratio, which is not touched until the first Update.
        /// </summary>
        public FadeMusicProcess(Music music, float aimedVolume, float duration)
        {
            _music = music;
            _aimedVolume = aimedVolume;
            _duration = duration;
            _startVolume = _music.Ratio;
            _timer = 0.0f;

            if (!_music.Source.isPlaying)
            {
                _music.Source.Play();
            }
        }

        private float _startVolume = 1.0f;
        private float _aimedVolume;
        private Music _music;
        private float _timer = 0.0f;
        private float _duration = 1.0f;

        /// <summary>
        /// Returns true once the elapsed time reaches the duration, and the clamp makes that last
        /// step land on the target. Example: start 1, target 0, duration 2: after 0.5 s the ratio
        /// is 0.75. With a positive deltaTime, a zero duration jumps straight to the target.
        /// </summary>
        public bool Update(float deltaTime)
        {
            _timer += deltaTime;
            bool finish = _timer >= _duration;

            float normalizedTimer = Mathf.Clamp01(_timer / _duration);
            _music.Ratio = Mathf.Lerp(_startVolume, _aimedVolume, normalizedTimer);

            // Stop AudioSource when volume equals 0 to avoid several sounds played in some devices (Samsung S5)
            if (_music.Ratio == 0.0f)
            {
                // After this Stop, a later fade calls Play again, which starts the clip from its
                // beginning.
                _music.Source.Stop();
            }

            return finish;
        }
    }

    // Singleton instance
    private static MusicManager _instance = null;

    [SerializeField]
    private float _loadingFadeDuration = 2.0f;
    [SerializeField]
    private float _loadingToMenuFadeDuration = 0.5f;
    [SerializeField]
    private float _menuToInGameFadeDuration = 2.0f;
    [SerializeField]
    private float _inGameToMenuFadeDuration = 2.0f;
    [SerializeField]
    private float _pauseFadeDuration = 1.0f;
    /// <summary>
    /// Ratio that the current track, and the loading track if audible, fade to while paused.
    /// </summary>
    [SerializeField]
    private float _pauseMusicVolumeRatio = 0.4f;

    // Private Methods
    private void FadeMusic(Music music, float startVolume, float aimedVolume, float duration)
    {
        // The constructor sets the start ratio and starts playback now. Storing by key overwrites
        // any fade still running on this track.
        var fadeProcess = new FadeMusicProcess(music, startVolume, aimedVolume, duration);
        _fadeProcessByMusic[music] = fadeProcess;
    }

    private void UpdateFadeProcess(float deltaTime)
    {
        // Finished fades are collected first and removed after the loop, because a Dictionary
        // cannot be modified while it is being enumerated.
        List<Music> musicToRemove = new List<Music>();
        foreach (KeyValuePair<Music, FadeMusicProcess> musicProcess in _fadeProcessByMusic)
        {
            bool finish = musicProcess.Value.Update(deltaTime);
            if(finish)
            {
                musicToRemove.Add(musicProcess.Key);
            }
        }

        foreach (Music music in musicToRemove)
        {
            _fadeProcessByMusic.Remove(music);
        }
        
    }

    /// <summary>
    /// The fade-out duration is scaled by the outgoing ratio so both tracks change at the same
    /// rate. Example: duration 2 and outgoing ratio 0.4 give 0.8 s for the fade-out (0.5 per
    /// second), while the incoming track rises from 0 to 1 over 2 s (also 0.5 per second). Either
    /// track may be null and is then skipped.
    /// </summary>
    private void CrossFadeMusic(Music crossfadeOut, Music crossfadeIn, float duration)
    {
        if (crossfadeOut != null)
        {
            float crossfadeOutDuration = duration * crossfadeOut.Ratio;
            FadeMusic(crossfadeOut, crossfadeOut.Ratio, 0.0f, crossfadeOutDuration);
        }
        if (crossfadeIn != null)
        {
            FadeMusic(crossfadeIn, 0.0f, 1.0f, duration);
        }
    }

    private bool MusicFading
    {
        get { return _fadeProcessByMusic.Count > 0; }
    }


    // Public Methods
    public void OnMenuEnter()
    {
        // Already in during the fading
        if (_currentMusic == _menuMusic)
        {
            return;
        }

        // Fadeout duration
        float fadeoutDuration = _loadingToMenuFadeDuration;
        // Coming from loading uses the short fade. From anywhere else, the loading source is
        // stopped outright, because the crossfade only fades the current track and loading may
        // still be playing behind it.
        if (_currentMusic != _loadingMusic)
        {
            _loadingMusic.Source.Stop();
            fadeoutDuration = _inGameToMenuFadeDuration;
        }
        
        // Crossfade as always
        CrossFadeMusic(_currentMusic, _menuMusic, fadeoutDuration);

        // Assigned after the crossfade, so the fade-out above targets the previous track.
        _currentMusic = _menuMusic;

        // Stops a loop track that was scheduled but never took over, so it cannot start under the
        // menu music. Once the loop track is current, the crossfade above fades it instead.
        CheckInGameMusicLoopCancel();
    }

    public void OnInGameEnter()
    {
        // Already in during the fading
        if (_currentMusic == _inGameMusic)
        {
            return;
        }

        CrossFadeMusic(_currentMusic, _inGameMusic, _menuToInGameFadeDuration);

        _currentMusic = _inGameMusic;

        // Schedules the loop track on the audio clock for the moment the intro clip ends, counted
        // from now, which assumes the intro starts from its beginning in this call.
        ScheduleLoopMusic(_inGameMusic.Source.clip.length);
    }

    public void OnGameStart()
    {
        // Fades the loading track from silence to 0.6 and makes it current. This runs from Start,
        // or from Update once audio is enabled.
        FadeMusic(_loadingMusic, 0.0f, 0.6f, _loadingFadeDuration);
        _currentMusic = _loadingMusic;
    }

    public void OnPause()
    {
        // Loading music is faded too while it is still audible behind the current music; a fade
        // would restart it once stopped.
        if (_loadingMusic.Source.isPlaying)
            FadeMusic(_loadingMusic, _loadingMusic.Ratio, _pauseMusicVolumeRatio, _pauseFadeDuration);
        // Starts from the current ratio, so pausing mid-fade continues from the present level and
        // replaces the running fade.
        FadeMusic(_currentMusic, _currentMusic.Ratio, _pauseMusicVolumeRatio, _pauseFadeDuration);
    }

    public void OnResume()
    {
        // Loading music behind the current music was fading out when the pause replaced its fade.
        if (_loadingMusic.Source.isPlaying)
            FadeMusic(_loadingMusic, _loadingMusic.Ratio, 0.0f, 2.0f);
        // Resume fades back to full over a fixed 2 s, not the serialized pause duration.
        FadeMusic(_currentMusic, _currentMusic.Ratio, 1.0f, 2.0f);
    }


    /// <summary>
    /// Silences the loop track before scheduling it and arms _soundTimer. AudioSettings.dspTime is
    /// the audio system's clock in seconds, so the start is tied to audio playback rather than to a
    /// frame.
    /// </summary>
    private void ScheduleLoopMusic(float time)
    {
        double dspTime = AudioSettings.dspTime + time;
        _inGameLoopMusic.Ratio = 0.0f;
        _inGameLoopMusic.Update();
        _soundTimer = 0.0f; // Start timer to manually set Ratio upper

        _inGameLoopMusic.Source.PlayScheduled(dspTime);
        
        _inGameLoopMusicScheduledButNotPlayed = true;
    }

    
    private void CancelLoopMusic()
    {
        double dspTime = AudioSettings.dspTime;
        // Setting the scheduled end to the current audio time ends the loop track whether it is
        // still waiting or already playing.
        _inGameLoopMusic.Source.SetScheduledEndTime(dspTime);
    }
    /// <summary>
    /// Negative means idle; zero or more counts the seconds since the loop was scheduled.
    /// </summary>
    private float _soundTimer = -1.0f;

    /// <summary>
    /// Called every frame while audio is enabled. One second after scheduling, the loop ratio is
    /// raised to 1. Until then, UpdateMusicsVolume keeps the loop at ratio 0. The hand-over is
    /// detected when the loop source plays and the intro has stopped. Only then does the loop
    /// become current, so that later pause or menu calls act on it.
    /// </summary>
    private void CheckInGameMusicLoop()
    {
        if (_inGameLoopMusicScheduledButNotPlayed)
        {
            // Due to PlayScheduled, the Ratio is ignored
            // So we wait a little bit
            if (_soundTimer >= 0.0f)
            {
                _soundTimer += Time.deltaTime;
                if (_soundTimer >= 1.0f)
                {
                    _inGameLoopMusic.Ratio = 1.0f;
                    _inGameLoopMusic.Update();
                    _soundTimer = -1.0f;
                }
            }

            if (_inGameLoopMusic.Source.isPlaying && !_inGameMusic.Source.isPlaying)
            {
                _currentMusic = _inGameLoopMusic;
                _inGameLoopMusicScheduledButNotPlayed = false;
            }
        }
    }

    private void CheckInGameMusicLoopCancel()
    {
        if (_inGameLoopMusicScheduledButNotPlayed)
        {
            _inGameLoopMusic.Source.Stop();
            _inGameLoopMusicScheduledButNotPlayed = false;
        }
    }

    /// <summary>
    /// The loading track is not refreshed here, so its volume follows the global setting only when
    /// a fade changes its ratio.
    /// </summary>
    private void UpdateMusicsVolume()
    {
        _menuMusic.Update();
        _inGameMusic.Update();
        _inGameLoopMusic.Update();
    }

    private float MusicVolume
    {
        get { return SystemAudio.GetMusicVolume(); }
    }

    // Unity Lifecycle
    private void Awake()
    {
        // Every public method and Update dereferences these wrappers, so all four serialized
        // sources must be assigned.
        _instance = this;
        _menuMusic = new Music(_menuMusicAudioSource);
        _inGameMusic = new Music(_inGameMusicAudioSource);
        _inGameLoopMusic = new Music(_inGameMusicLoopAudioSource);
        _loadingMusic = new Music(_loadingMusicAudioSource);
    }

    private void OnDestroy()
    {
        // Clears the static reference so Instance returns null after destruction.
        _instance = null;
    }

    private void Start()
    {
        // When audio is not ready, the start is deferred to Update through _waitSystemAudioInit.
        if(SystemAudio.IsEnable)
        {
            OnGameStart();
        }
        else
        {
            _waitSystemAudioInit = true;
        }       
    }

    private void Update()
    {
        // Fades advance even while SystemAudio is disabled. The volume refresh, loop hand-over and
        // deferred start wait until it is enabled.
        if(MusicFading)
        {
            UpdateFadeProcess(Time.deltaTime);
        }

        if (SystemAudio.IsEnable)
        {
            UpdateMusicsVolume();

            CheckInGameMusicLoop();

            if (_waitSystemAudioInit)
            {
                OnGameStart();
                _waitSystemAudioInit = false;
            }
        }
        
    }

    public static MusicManager Instance
    {
        get { return _instance; }
    }
}
