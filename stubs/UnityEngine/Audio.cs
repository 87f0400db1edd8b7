/*
 * Stand-in for the audio of the Unity 4 engine (UnityEngine): AudioClip, AudioSource,
 * AudioListener, AudioReverbFilter and AudioSettings. No sound is made; a source is a clock on
 * the unscaled virtual time (AudioSettings.dspTime): isPlaying is true from Play (or a scheduled
 * start) until Stop/Pause, the scheduled end, or the clip's length unless it loops.
 */
namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
		float _length = 1f;

		/// <summary>Seconds; 1 unless set from data.</summary>
		public float length
		{
			get { return _length; }
			set { _length = value; }
		}
	}

	public sealed class AudioSettings
	{
		/// <summary>The audio clock: unscaled seconds of the virtual clock.</summary>
		public static double dspTime
		{
			get { return Time.realtimeSinceStartup; }
		}
	}

	public sealed class AudioSource : Behaviour
	{
		#region Fields
		AudioClip _clip;
		float _volume = 1f;
		float _pitch = 1f;
		bool _loop;
		bool _playOnAwake = true;
		bool _playing;
		double _start;
		double _end = double.PositiveInfinity;
		float _pausedTime = -1f;
		#endregion

		#region Values
		public AudioClip clip
		{
			get { return _clip; }
			set { _clip = value; }
		}

		public float volume
		{
			get { return _volume; }
			set { _volume = Mathf.Clamp01(value); }
		}

		public float pitch
		{
			get { return _pitch; }
			set { _pitch = value; }
		}

		public bool loop
		{
			get { return _loop; }
			set { _loop = value; }
		}

		public bool playOnAwake
		{
			get { return _playOnAwake; }
			set { _playOnAwake = value; }
		}

		#endregion

		#region Clock
		static double Now
		{
			get { return AudioSettings.dspTime; }
		}

		float Speed
		{
			get { return _pitch != 0f ? System.Math.Abs(_pitch) : 1f; }
		}

		public bool isPlaying
		{
			get
			{
				if(!_playing || _clip == null)
					return false;
				double now = Now;
				if(now >= _end)
					return false;
				return _loop || (now - _start) * Speed < _clip.length || now < _start;
			}
		}

		/// <summary>Playback position in seconds of the clip.</summary>
		public float time
		{
			get
			{
				if(_pausedTime >= 0f)
					return _pausedTime;
				if(!isPlaying)
					return 0f;
				float elapsed = (float)System.Math.Max(0.0, (Now - _start) * Speed);
				return _loop && _clip.length > 0f ? elapsed % _clip.length : elapsed;
			}
			set
			{
				_start = Now - value / Speed;
				if(_pausedTime >= 0f)
					_pausedTime = value;
			}
		}

		public void Play()
		{
			float resumeAt = _pausedTime >= 0f ? _pausedTime : 0f;
			_pausedTime = -1f;
			_playing = true;
			_start = Now - resumeAt / Speed;
			_end = double.PositiveInfinity;
		}

		public void PlayScheduled(double time)
		{
			_pausedTime = -1f;
			_playing = true;
			_start = time;
			_end = double.PositiveInfinity;
		}

		public void SetScheduledEndTime(double time)
		{
			_end = time;
		}

		public void Stop()
		{
			_playing = false;
			_pausedTime = -1f;
		}

		public void Pause()
		{
			if(!isPlaying)
				return;
			_pausedTime = time;
			_playing = false;
		}

		public void PlayOneShot(AudioClip clip)
		{
		}

		public void PlayOneShot(AudioClip clip, float volumeScale)
		{
		}
		#endregion

		#region Engine hooks
		internal override void OnEngineEnable()
		{
			if(_playOnAwake && _clip != null)
				Play();
		}

		internal override void OnEngineDisable()
		{
			Stop();
		}
		#endregion
	}

	public sealed class AudioListener : Behaviour
	{
		static float s_volume = 1f;

		public static float volume
		{
			get { return s_volume; }
			set { s_volume = value; }
		}

		public static bool pause { get; set; }
	}

	public sealed class AudioReverbFilter : Behaviour
	{
	}
}
