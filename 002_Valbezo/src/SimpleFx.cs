/*
 * Plays a group of effect elements (particle systems, animations, sounds, camera shakes, static
 * objects and UI tweens) as a single effect on one GameObject. Awake hooks the static pause,
 * resume and exit events of InGameStageHelper. It also drops every element whose quality range
 * excludes the current config, which may destroy that element's component, and merges the
 * survivors into one list. StartFx plays that list, and Update polls every element each unpaused
 * frame; once none reports still playing, each element is finished and OnEndFxEvent is raised.
 * StopFx only asks the elements to wind down, so Update detects the end later, while StopImmediate
 * cuts and finishes everything within the call.
 */
using Valbezo;
using Valbezo.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SimpleFx : AbstractStoppableFx
{
	/// <summary>
	/// Passed to every element's Play by StartFx, so setting Loop while playing only affects the
	/// next start.
	/// </summary>
	[SerializeField] bool _loop;
	bool _playing;
	/// <summary>
	/// True while the three static event handlers are attached; OnDestroy checks it so a destroyed
	/// effect detaches itself, because the static events would otherwise keep calling into it.
	/// </summary>
	bool _registeredOnExitScene;

	[SerializeField] List<ParticleSystemInfo> _particleSystemsAtStart = new List<ParticleSystemInfo>();
	[SerializeField] List<RandomAnimation> _animationsAtStart = new List<RandomAnimation>();
	[SerializeField] List<RandomSound> _soundsAtStart = new List<RandomSound>();
	[SerializeField] List<CameraShakeInfo> _cameraShakeAtStart = new List<CameraShakeInfo>();
	[SerializeField] List<StaticFxElement> _staticElementAtStart = new List<StaticFxElement>();
	[SerializeField] List<TweenFxElement> _tweenElementAtStart = new List<TweenFxElement>();
	/// <summary>
	/// Merged list built once in Awake; every playback call goes through it in the order the six
	/// lists are appended.
	/// </summary>
	List<SimpleFxElement> _elementsAtStart = new List<SimpleFxElement>();
	public bool Loop { set { _loop = value; } }
	public bool Playing { get { return _playing; } }

	#region MonoBehaviour implementation

	/// <summary>
	/// Skipped when an exit-scene event has already detached the handlers, so they are never
	/// removed twice.
	/// </summary>
	void OnDestroy()
	{
		if( _registeredOnExitScene )
		{
			OnStartExitScene();
		}
	}

	void Awake()
	{
		// Register to pause/resume
		InGameStageHelper.PauseEvent += OnPause;
		InGameStageHelper.ResumeEvent += OnResume;
		InGameStageHelper.StartExitEvent += OnStartExitScene;
		_registeredOnExitScene = true;
		

		int removedElements = 0;
		// RemoveAll drops null entries and entries failing IsGood. IsGood can destroy components
		// as a side effect, so this filtering must happen once and before the merge below.
		removedElements += _particleSystemsAtStart.RemoveAll( p => p == null || !p.IsGood( name ) );
		removedElements += _animationsAtStart.RemoveAll( a => a == null || !a.IsGood( name ) );
		removedElements += _soundsAtStart.RemoveAll( s => s == null || !s.IsGood( name ) );
		removedElements += _cameraShakeAtStart.RemoveAll( c => c == null || !c.IsGood( name ) );
		removedElements += _staticElementAtStart.RemoveAll( s => s == null || !s.IsGood( name ) );
		removedElements += _tweenElementAtStart.RemoveAll( s => s == null || !s.IsGood( name ) );


		// Cast is needed because a List of a derived element type cannot be passed where
		// SimpleFxElement items are expected.
		_elementsAtStart.AddRange( _particleSystemsAtStart.Cast<SimpleFxElement>() );
		_elementsAtStart.AddRange( _animationsAtStart.Cast<SimpleFxElement>() );
		_elementsAtStart.AddRange( _soundsAtStart.Cast<SimpleFxElement>() );
		_elementsAtStart.AddRange( _cameraShakeAtStart.Cast<SimpleFxElement>() );
		_elementsAtStart.AddRange( _staticElementAtStart.Cast<SimpleFxElement>() );
		_elementsAtStart.AddRange( _tweenElementAtStart.Cast<SimpleFxElement>() );

		// Particle objects are deactivated up front, so they stay hidden until Play reactivates
		// them.
		foreach( ParticleSystemInfo psi in _particleSystemsAtStart )
		{
			psi.Finish();
		}
	}

	void Update()
	{
		// Polling is skipped while the game is paused, so particle duration counters and sound
		// fade timers do not advance during a pause.
		if( _playing && !InGameStageHelper.Paused )
		{
			bool bStillPlaying = false;
			foreach( var element in _elementsAtStart )
			{
				// element.Update() comes first so every element is polled each frame; with the
				// operands swapped, the OR would short-circuit once one element reported true and
				// the rest would not be updated.
				bStillPlaying = element.Update() || bStillPlaying;
			}

			// For example, a finished sound next to a still-alive particle system keeps the effect
			// playing; only when all elements return false does it end.
			if (!bStillPlaying)
			{
				_playing = false;
				foreach (var element in _elementsAtStart)
				{
					element.Finish();
				}

				OnEndFxEvent();
			}
		}
	}

	/// <summary>
	/// Does nothing unless the effect is playing, so elements that were never started are left
	/// alone.
	/// </summary>
	void OnPause()
	{
		if (_playing)
		{
			foreach( var element in _elementsAtStart )
			{
				element.Pause();
			}
		}
	}

	void OnResume()
	{
		if (_playing)
		{
			foreach (var element in _elementsAtStart)
			{
				element.Resume();
			}
		}
	}

	/// <summary>
	/// Detaches from all three static events and clears the flag, which keeps OnDestroy from
	/// repeating this.
	/// </summary>
	void OnStartExitScene()
	{
		InGameStageHelper.PauseEvent -= OnPause;
		InGameStageHelper.ResumeEvent -= OnResume;
		InGameStageHelper.StartExitEvent -= OnStartExitScene;
		_registeredOnExitScene = false;

		OnSceneWillExit();
	}

	#endregion

	#region AbstractStoppableFx Implementation

	public override void StartFx()
	{
		// A second StartFx while playing only logs a warning; elements are not restarted.
		if (_playing)
		{
			ValbezoDebug.LogWarning("[SimpleFx] " + gameObject.name + " Already playing!");
		}
		else
		{
			_playing = true;
			foreach (var element in _elementsAtStart)
			{
				element.Play(transform, _loop);
			}

			// When started during a global pause, the elements are paused at once. Update will not
			// poll them until the game resumes and ResumeEvent calls OnResume.
			if (InGameStageHelper.Paused)
			{
				OnPause();
			}
		}
	}
	/// <summary>
	/// Leaves _playing set: elements stop emitting or start fading, and Update later sees them all
	/// finish and raises OnEndFxEvent.
	/// </summary>
	public override void StopFx()
	{
		foreach (var element in _elementsAtStart)
		{
			element.Stop();
		}
	}
	/// <summary>
	/// Ends the effect synchronously, raising OnEndFxEvent before returning; has no effect when not
	/// playing.
	/// </summary>
	public void StopImmediate()
	{
		if(_playing)
		{
			foreach (var element in _elementsAtStart)
			{
				element.StopImmediate();
				element.Finish();
			}

			_playing = false;

			OnEndFxEvent();
		}
	}
	#endregion

	#region SimpleElements
	/// <summary>
	/// Base of every effect part, serializable so Unity stores its inspector settings. The default
	/// hooks do nothing and Update returns false, so an element without overrides never keeps the
	/// effect alive.
	/// </summary>
	[Serializable]
	abstract class SimpleFxElement
	{
		[SerializeField]
		QualityConfig _minimumConfigRequirement;
		[SerializeField]
		QualityConfig _maximumConfigRequirement = QualityConfig.UltraHighConfig;
        [SerializeField]
        ERequirementTooHighBehavior _notGoodBehavior;
        protected abstract bool IsGoodInternal( string sGameObjectName );
        public bool IsGood( string sGameObjectName )
		{
			QualityConfig currentConfig = QualityConfigSystem.Instance.CurrentConfig;
			// Both bounds are inclusive: a current config equal to the minimum or to the maximum
			// passes this check.
			if (currentConfig < _minimumConfigRequirement || currentConfig > _maximumConfigRequirement)
			{
                // Elements that return no component, such as sounds, shakes and tweens, are simply
                // rejected and nothing is destroyed.
                var component = GetInternalComponent();
                if(component != null)
                {
                    switch (_notGoodBehavior)
                    {
                        case ERequirementTooHighBehavior.DESTROY_COMPONENT:
                            {
                                GameObject.Destroy(component);
                                break;
                            }
                        case ERequirementTooHighBehavior.DESTROY_GAME_OBJECT:
                            {
                                GameObject.Destroy(component.gameObject);
                                break;
                            }
                        case ERequirementTooHighBehavior.DESTROY_CHILDREN:
                        case ERequirementTooHighBehavior.DESTROY_CHILDREN_AND_COMPONENT:
                            {
                                // Unity's Destroy takes effect at the end of the frame, so the
                                // children stay enumerable while this loop runs.
                                foreach (Transform child in component.transform)
                                {
                                    GameObject.Destroy(child.gameObject);
                                }
                                if (_notGoodBehavior == ERequirementTooHighBehavior.DESTROY_CHILDREN_AND_COMPONENT)
                                {
                                    GameObject.Destroy(component);
                                }
                                break;
                            }
                    }
                }
                // An out-of-range element is rejected whatever the chosen behavior, so Awake
                // removes it from its list.
                return false;
			}

			return IsGoodInternal( sGameObjectName );
		}
        protected virtual Component GetInternalComponent() { return null; }
		public virtual void Play( Transform t, bool loop ) { }
		public virtual void Stop() { }
		public virtual void StopImmediate(){ Stop(); }
		public virtual bool Update() { return false; } // Return true is the element is still playing. 
		public virtual void Pause() { }
		public virtual void Resume() { }
		public virtual void Finish() { }

		[Serializable]
		enum ERequirementTooHighBehavior
		{
			NONE,
			DESTROY_COMPONENT,
			DESTROY_GAME_OBJECT,
			DESTROY_CHILDREN,
			DESTROY_CHILDREN_AND_COMPONENT
		}
	}

	[Serializable]
	class ParticleSystemInfo : SimpleFxElement
	{
		[SerializeField]
		ParticleSystem _particleSytem;
		[SerializeField]
		bool _inheritLooping;

		/// <summary>
		/// Time limit for non-looping playback, recomputed on each Play.
		/// </summary>
		float _maxDuration;
		float _currentDuration;
		bool _loop;

        protected override bool IsGoodInternal( string sGameObjectName )
        {
            return _particleSytem != null;
        }

        protected override Component GetInternalComponent()
        {
            return _particleSytem;
        }

        public override void Play( Transform t, bool loop )
		{
			// Reactivates the object hidden by Finish, discards leftover particles and rewinds
			// time before playing.
			_particleSytem.gameObject.SetActive( true );
			_particleSytem.Clear( false );
			_particleSytem.time = 0;
			
			// Loops only when both the effect and this element ask for looping.
			_loop = loop && _inheritLooping;
			_particleSytem.loop = _loop;
			// Add an arbitrarily 5 seconds at the end to be sure the particles will end
			_maxDuration = _particleSytem.duration + _particleSytem.startLifetime + 5;
			// With a duration of 2 s and a startLifetime of 1.5 s, the limit computed above is 8.5
			// s; the elapsed counter restarts here.
			_currentDuration = 0;

			_particleSytem.enableEmission = true;
			_particleSytem.Play( false );
		}
		/// <summary>
		/// Only emission stops, so live particles die out naturally and Update keeps reporting the
		/// element alive until IsAlive turns false.
		/// </summary>
		public override void Stop()
		{
			_particleSytem.Stop( false );
			_particleSytem.enableEmission = false;
		}
		public override void StopImmediate()
		{
			_particleSytem.Stop( false );
			_particleSytem.enableEmission = false;
			// Also removes live particles, so the next IsAlive check reports the system finished.
			_particleSytem.Clear( false );
		}
		/// <summary>
		/// Passing false to IsAlive checks only this system, not its children. A non-looping system
		/// with an 8.5 s limit returns false at 9 s even if particles remain; a looping one keeps
		/// playing while any particle is alive.
		/// </summary>
		public override bool Update()
		{
			bool bAlive = _particleSytem.IsAlive( false );

			_currentDuration += Time.deltaTime;
			
			// If it's not looping, force the end
			bool bForceEnd = !_loop && _currentDuration > _maxDuration;
			// Loop always exit when we stop the particle emitter
			bool bProperEnd = _loop && !_particleSytem.enableEmission && !bAlive;

			bForceEnd = bForceEnd || bProperEnd;

			return bAlive && !bForceEnd;
		}
		public override void Pause()
		{
			// A playback speed of 0 freezes the simulation in place; Resume sets it back to
			// exactly 1.
			_particleSytem.playbackSpeed = 0;
		}
		public override void Resume()
		{
			_particleSytem.playbackSpeed = 1;
		}
		public override void Finish()
		{
			// Hides the particle object until the next Play.
			_particleSytem.gameObject.SetActive( false );
		}
	}

	[Serializable]
	class RandomAnimation : SimpleFxElement
	{
		[SerializeField]
		Animation _animationObject;
		[SerializeField]
		List<string> _randomAnimationToPlay = new List<string>();
		[SerializeField]
		bool _inheritLooping;

		string _chosenClip;
		float _oldAnimationSpeed;
	
		protected override bool IsGoodInternal( string sGameObjectName )
		{ 
			// Needs either a list of clip names or a default clip, because Play falls back to the
			// default clip when the list is empty.
			return _animationObject != null && (_randomAnimationToPlay.Count != 0 || _animationObject.clip != null); 
		}
        protected override Component GetInternalComponent()
        {
            return _animationObject;
        }
        public override void Play( Transform t, bool loop )
		{
			// The integer Random.Range excludes its upper bound, so with three names the index is
			// 0, 1 or 2.
			if (_randomAnimationToPlay.Count == 0)
				_chosenClip = _animationObject.clip.name;
			else
				_chosenClip =_randomAnimationToPlay[UnityEngine.Random.Range( 0, _randomAnimationToPlay.Count )];
			
			_animationObject.wrapMode = loop && _inheritLooping ? WrapMode.Loop : WrapMode.Once;
			_animationObject.Play(_chosenClip);
		}
		public override void Stop()
		{	
			_animationObject.Stop(_chosenClip);
		}
		/// <summary>
		/// isPlaying covers any clip on the Animation component, not only the chosen one.
		/// </summary>
		public override bool Update() { return _animationObject.isPlaying; }
		public override void Pause()
		{
			// The current speed is saved so that Resume restores a custom speed rather than
			// forcing 1.
			_oldAnimationSpeed = _animationObject[_chosenClip].speed;
			_animationObject[_chosenClip].speed = 0;
		}
		public override void Resume()
		{
			_animationObject[_chosenClip].speed = _oldAnimationSpeed;
		}
		/// <summary>
		/// Samples the chosen clip at time 0 with full weight and then disables its state, leaving
		/// the object posed on the first frame.
		/// </summary>
		public override void Finish()
		{
			AnimationState state = _animationObject[_chosenClip]; 
			state.enabled = true;
			state.time = 0;
			state.weight = 1;
			_animationObject.Sample();
			state.enabled = false;
		}
	}

	[Serializable]
	class RandomSound : SimpleFxElement
	{
		[SerializeField]
		List<AudioClip> _randomSoundToPlay = new List<AudioClip>();
		[SerializeField]
		bool _inheritLooping;
		[SerializeField]
		float _fadeOutTime = 1.0f;
		[SerializeField]
		bool _fadeOut;
		[SerializeField]
		float _fadeInTime = 1.0f;
		[SerializeField]
		bool _fadeIn;

		/// <summary>
		/// Reciprocals are stored so that each frame multiplies by them instead of dividing.
		/// </summary>
		float _inverseFadeOutTime;
		bool _fadingOut;
		float _inverseFadeInTime;
		bool _fadingIn;
		float _timeAccu;


		float _baseVolume = 1;
		float _baseVolumeRatioForClip = 1;

		[SerializeField]
		AudioSource _audioSource;
		bool _paused;
	
		protected override bool IsGoodInternal( string sGameObjectName )
		{ 
			return _randomSoundToPlay.Count != 0 && _audioSource != null; 
		}

		#region SimpleRandomFx Override

		public override void Play( Transform t, bool loop )
		{
			if (_audioSource != null)
			{
				var clip = _randomSoundToPlay[UnityEngine.Random.Range(0, _randomSoundToPlay.Count)];
				_baseVolume = SystemAudio.GetSoundVolume();
				_baseVolumeRatioForClip = SystemAudio.GetClipVolumeRatio(clip);
				// The first frame without fade-in uses the bare sound volume; Update applies the
				// clip ratio from the next frame on.
				_audioSource.volume = _fadeIn ? 0 : _baseVolume;
				_audioSource.clip = clip;
				_audioSource.loop = loop && _inheritLooping;
				_audioSource.Play();
			}

			// Non-positive fade times are clamped to 0.01 s; a fade-in time of 0 gives a factor of
			// 100, so the fade completes after 0.01 s.
			_inverseFadeOutTime = 1f / (_fadeOutTime <= 0 ? 0.01f : _fadeOutTime);
			_inverseFadeInTime = 1f / (_fadeInTime <= 0 ? 0.01f : _fadeInTime);
			_timeAccu = 0;
			_fadingIn = _fadeIn;
			_fadingOut = false;
			_paused = false;
		}
		/// <summary>
		/// With fade-out enabled, the timer restarts and Update lowers the volume; otherwise the
		/// sound stops immediately.
		/// </summary>
		public override void Stop() 
		{
			if (_audioSource != null)
			{
				_timeAccu = 0;
				if( _fadeOut )
				{
					_fadingOut = true;
					_fadingIn = false;
				}
				else
				{
					_fadingIn = false;
					_audioSource.Stop();
				}
			}
		}
		public override void StopImmediate() {_audioSource.Stop(); }
		public override bool Update() // Return true is the element is still playing. 
		{
			// The volume setting is reread every frame, so a change to it applies while the sound
			// plays.
			_baseVolume = SystemAudio.GetSoundVolume();
			// Pitch follows Time.timeScale, so slow motion also slows the sound.
			_audioSource.pitch = Time.timeScale;
			
			if (_fadingIn)
			{
				_timeAccu += Time.deltaTime;
				// With a 2 s fade-in, after 0.5 s the progress is 0.25 and the volume is a quarter
				// of the sound volume times the clip ratio.
				float progress = _timeAccu * _inverseFadeInTime;

				if( progress >= 1 )
				{
					_fadingIn = false;
					_audioSource.volume = _baseVolume * _baseVolumeRatioForClip;
				}
				else
				{
					_audioSource.volume = _baseVolume * _baseVolumeRatioForClip * progress;
				}
			}
			else if( _fadingOut )
			{
				_timeAccu += Time.deltaTime;
				// With a 1 s fade-out, after 0.75 s the progress is 0.75 and the volume is a
				// quarter of the full level.
				float progress = _timeAccu * _inverseFadeOutTime;

				if( progress >= 1 )
				{
					_audioSource.volume = _baseVolume * _baseVolumeRatioForClip;
					_audioSource.Stop();
				}
				else
				{
					_audioSource.volume = _baseVolume * _baseVolumeRatioForClip * (1f - progress);
				}
			}
			else
			{
				_audioSource.volume = _baseVolume * _baseVolumeRatioForClip;
			}

			// A paused AudioSource reports isPlaying as false, so _paused keeps a paused sound
			// counted as still playing.
			return _audioSource.isPlaying || _paused;
		}
		public override void Pause() 
		{
			if (_audioSource != null)
			{
				_paused = _paused || _audioSource.isPlaying;
				_audioSource.Pause();
			}
		} // Coute rien de relancer la piste
		public override void Resume() 
		{
			if (_audioSource != null && _paused)
			{
				_audioSource.Play();
				_paused = false;
			}
		}

		#endregion
	}

	[Serializable]
	class CameraShakeInfo : SimpleFxElement
	{
		[SerializeField]
		bool _inheritLooping;
		[SerializeField]
		bool _fadeWithDistance;

		/// <summary>
		/// Kept only for looping shakes; one-shot shakes are not stored, so Update returns false
		/// for them and they never hold the effect open.
		/// </summary>
		AmortizedRandomShake _shake;

		[SerializeField]
		float _scale = 1.0f;
		[SerializeField]
		float _frequency = 32.0f;
		[SerializeField]
		float _duration = 1.0f;
		[SerializeField]
		float _amortizement = 2.0f;
		[SerializeField]
		float _startDuration = 0.05f;
		[SerializeField]
		float _fadeDistance = 100.0f;

        protected override bool IsGoodInternal( string sGameObjectName )
        {
            // Rejects a shake whose start duration or duration is not positive.
            return _startDuration > 0 && _duration > 0;
        }

        #region implemented abstract members of SimpleFxElement

        /// <summary>
        /// Picks one of four calls from the looping and distance-fade settings; when fading with
        /// distance, the effect's transform t is passed along with the fade distance.
        /// </summary>
        public override void Play( Transform t, bool loop )
		{
			if( _inheritLooping && loop )
			{
				if( _fadeWithDistance )
				{
					_shake = ShackableCameraController.AddLoopingRandomShake( _scale, _frequency, _duration, _amortizement, _startDuration, _fadeDistance, t );
				}
				else
				{
					_shake = ShackableCameraController.AddLoopingRandomShake( _scale, _frequency, _duration, _amortizement, _startDuration );
				}
			}
			else
			{
				if( _fadeWithDistance )
				{
					ShackableCameraController.AddAmortizedRandomShake( _scale, _frequency, _duration, _amortizement, _startDuration, _fadeDistance, t );
				}
				else
				{
					ShackableCameraController.AddAmortizedRandomShake( _scale, _frequency, _duration, _amortizement, _startDuration );
				}
			}
		}

		/// <summary>
		/// Ends a looping shake and drops the reference, so the next Update reports this element
		/// finished.
		/// </summary>
		public override void Stop()
		{
			if( _shake != null )
			{
				_shake.StopFx();
				_shake = null;
			}
		}

		public override bool Update() // Return true is the element is still playing. 
		{
			return _shake != null;
		}

		public override void Pause()
		{
		}

		public override void Resume()
		{
		}
		#endregion
	}

	/// <summary>
	/// Has no playback of its own and only takes part in quality gating, where IsGood may destroy
	/// its object, its children or its Transform.
	/// </summary>
	[Serializable]
	class StaticFxElement : SimpleFxElement
	{
		[SerializeField]
		GameObject _go;
		#region SimpleRandomFx Override
        protected override Component GetInternalComponent()
        {
            return _go != null ? _go.transform : null;
        }
		protected override bool IsGoodInternal( string sGameObjectName )
		{
			return _go != null;
		}


		#endregion
	}

	[Serializable]
	class TweenFxElement : SimpleFxElement
	{
		public UITweener _tweens;
		List<UITweener> _tweensPlaying = new List<UITweener>();

		#region SimpleRandomFx Override
		protected override bool IsGoodInternal( string sGameObjectName )
		{
			// Valid only when the referenced object carries at least one UITweener.
			return _tweens != null && _tweens.GetComponents<UITweener>().Length>0;
		}

	
		public override void Play( Transform t, bool loop )
		{
			// Plays every UITweener on the object, not only the referenced one: each is rewound,
			// registered for an onFinished callback passed as one-shot, played forward and
			// recorded.
			foreach(var tween in _tweens.gameObject.GetComponents<UITweener>())
			{
				tween.ResetToBeginning();
				EventDelegate.Add(tween.onFinished, OnFinishedTween, true);
				tween.Play(true);
				_tweensPlaying.Add(tween);
			}
		}
	
		public override void Stop(){}

		public override bool Update() // Return true is the element is still playing. 
		{
			// Reports the element as playing while any tween is recorded.
			if( _tweensPlaying.Count > 0 )
			{
				return true;
			}
			return false;
		}
		public override void Pause(){}
		public override void Resume(){}
		public override void Finish()
		{
			// Tweens cut by StopImmediate are forgotten, so a restart does not record them twice.
			_tweensPlaying.Clear();
		}

		void OnFinishedTween()
		{
			if( !_tweensPlaying.Remove( UITweener.current ) )
				ValbezoDebug.Log("A tween was playing and wasn't in _tweensPlaying list. ");
		}
		#endregion
	}
	#endregion
}
