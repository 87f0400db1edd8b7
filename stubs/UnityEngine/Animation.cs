/*
 * Stand-in for the legacy animation of the Unity 4 engine (UnityEngine): Animation, AnimationState
 * and AnimationClip. Nothing is posed; each state is a clock: time advances by deltaTime × speed
 * while the state is enabled and the object active. A Once (Default, Clamp) state stops at its
 * clip's length and rewinds; Loop, PingPong and ClampForever never stop. A clip lasts 1 s unless
 * its length is set. Fades are not blended: CrossFade plays at once.
 */
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Each state runs as its own clock, moved on by the engine's per-frame tick; a queue starts
	/// its next state once no state is enabled.
	/// </summary>
	public sealed class AnimationClip : Object
	{
		float _length = 1f;

		/// <summary>Seconds; 1 unless set from data.</summary>
		public float length
		{
			get { return _length; }
			set { _length = value; }
		}

		public WrapMode wrapMode { get; set; }
	}

	public sealed class AnimationState
	{
		#region Fields
		internal readonly Animation _owner;
		readonly string _name;
		internal AnimationClip _clip;
		internal float _time;
		float _speed = 1f;
		float _weight = 1f;
		internal bool _enabled;
		WrapMode _wrapMode;
		#endregion

		internal AnimationState(Animation owner, AnimationClip clip, string name)
		{
			_owner = owner;
			_clip = clip;
			_name = name;
			_wrapMode = clip != null ? clip.wrapMode : WrapMode.Default;
		}

		internal AnimationState CopyFor(Animation owner)
		{
			AnimationState copy = new AnimationState(owner, _clip, _name);
			copy._speed = _speed;
			copy._weight = _weight;
			copy._wrapMode = _wrapMode;
			copy.blendMode = blendMode;
			copy.layer = layer;
			return copy;
		}

		#region Properties
		public string name
		{
			get { return _name; }
		}

		public AnimationClip clip
		{
			get { return _clip; }
		}

		public float length
		{
			get { return _clip != null ? _clip.length : 0f; }
		}

		public float time
		{
			get { return _time; }
			set { _time = value; }
		}

		public float speed
		{
			get { return _speed; }
			set { _speed = value; }
		}

		public float weight
		{
			get { return _weight; }
			set { _weight = value; }
		}

		public bool enabled
		{
			get { return _enabled; }
			set { _enabled = value; }
		}

		public WrapMode wrapMode
		{
			get { return _wrapMode; }
			set { _wrapMode = value; }
		}

		public AnimationBlendMode blendMode { get; set; }

		public int layer { get; set; }
		#endregion

		/// <summary>
		/// Ignored in this stub, unlike Unity, where a mixing transform limits the state to
		/// animating that transform and, by default, its children.
		/// </summary>
		public void AddMixingTransform(Transform mix)
		{
		}

		public void AddMixingTransform(Transform mix, bool recursive)
		{
		}

		/// <summary>Advances the clock; a clip that does not loop stops at its end.</summary>
		internal void Advance(float deltaTime, WrapMode defaultMode)
		{
			_time += deltaTime * _speed;
			WrapMode mode = _wrapMode != WrapMode.Default ? _wrapMode : defaultMode;
			if(mode == WrapMode.Loop || mode == WrapMode.PingPong || mode == WrapMode.ClampForever)
				return;
			if((_speed >= 0f && _time >= length) || (_speed < 0f && _time <= 0f))
			{
				_enabled = false;
				_time = 0f;
			}
		}
	}

	public sealed class Animation : Behaviour, IEnumerable
	{
		#region Fields
		AnimationClip _clip;
		WrapMode _wrapMode;
		List<AnimationState> _states = new List<AnimationState>();
		List<AnimationState> _queued = new List<AnimationState>();
		#endregion

		#region Clips
		/// <summary>The default clip; setting it adds its state when missing.</summary>
		public AnimationClip clip
		{
			get { return _clip; }
			set
			{
				_clip = value;
				if(value != null && this[value.name] == null)
					AddClip(value, value.name);
			}
		}

		/// <summary>Setting it sets the wrap mode of every state.</summary>
		public WrapMode wrapMode
		{
			get { return _wrapMode; }
			set
			{
				_wrapMode = value;
				foreach(AnimationState state in _states)
					state.wrapMode = value;
			}
		}

		public void AddClip(AnimationClip clip, string newName)
		{
			AnimationState existing = this[newName];
			if(existing != null)
			{
				existing._clip = clip;
				return;
			}
			AnimationState state = new AnimationState(this, clip, newName);
			if(_wrapMode != WrapMode.Default)
				state.wrapMode = _wrapMode;
			_states.Add(state);
		}

		/// <summary>The state of that clip name, or null.</summary>
		public AnimationState this[string name]
		{
			get { return _states.Find(s => s.name == name); }
		}

		public IEnumerator GetEnumerator()
		{
			return _states.ToArray().GetEnumerator();
		}
		#endregion

		#region Playing
		public bool isPlaying
		{
			get { return _states.Exists(s => s._enabled); }
		}

		public bool Play()
		{
			return _clip != null && Play(_clip.name);
		}

		/// <summary>
		/// The mode is ignored here, so StopAll acts as StopSameLayer, unlike Unity.
		/// </summary>
		public bool Play(PlayMode mode)
		{
			return Play();
		}

		public bool Play(string animation)
		{
			return Play(animation, PlayMode.StopSameLayer);
		}

		/// <summary>Stops the others and plays the state; a state already playing goes on without rewinding.</summary>
		public bool Play(string animation, PlayMode mode)
		{
			AnimationState state = this[animation];
			if(state == null)
			{
				Debug.LogWarning("The animation state " + animation + " could not be played because it couldn't be found!");
				return false;
			}
			foreach(AnimationState other in _states)
			{
				if(other != state && (mode == PlayMode.StopAll || other.layer == state.layer))
					Stop(other);
			}
			Start(state, 1f);
			return true;
		}

		static void Start(AnimationState state, float weight)
		{
			if(!state._enabled)
				state._time = 0f;
			state._enabled = true;
			state.weight = weight;
		}

		public void CrossFade(string animation)
		{
			Play(animation);
		}

		public void CrossFade(string animation, float fadeLength)
		{
			Play(animation);
		}

		public void CrossFade(string animation, float fadeLength, PlayMode mode)
		{
			Play(animation, mode);
		}

		public void Blend(string animation)
		{
			Blend(animation, 1f, 0.3f);
		}

		public void Blend(string animation, float targetWeight)
		{
			Blend(animation, targetWeight, 0.3f);
		}

		/// <summary>Plays the state beside the others.</summary>
		public void Blend(string animation, float targetWeight, float fadeLength)
		{
			// The weight jumps to targetWeight at once and fadeLength is unused, whereas Unity
			// fades the weight over fadeLength.
			AnimationState state = this[animation];
			if(state != null)
				Start(state, targetWeight);
		}

		public AnimationState CrossFadeQueued(string animation)
		{
			return PlayQueued(animation, QueueMode.CompleteOthers, PlayMode.StopSameLayer);
		}

		public AnimationState CrossFadeQueued(string animation, float fadeLength)
		{
			return PlayQueued(animation, QueueMode.CompleteOthers, PlayMode.StopSameLayer);
		}

		public AnimationState CrossFadeQueued(string animation, float fadeLength, QueueMode queue)
		{
			return PlayQueued(animation, queue, PlayMode.StopSameLayer);
		}

		public AnimationState CrossFadeQueued(string animation, float fadeLength, QueueMode queue, PlayMode mode)
		{
			return PlayQueued(animation, queue, mode);
		}

		public AnimationState PlayQueued(string animation)
		{
			return PlayQueued(animation, QueueMode.CompleteOthers, PlayMode.StopSameLayer);
		}

		public AnimationState PlayQueued(string animation, QueueMode queue)
		{
			return PlayQueued(animation, queue, PlayMode.StopSameLayer);
		}

		/// <summary>PlayNow plays at once; CompleteOthers waits until no other state plays.</summary>
		public AnimationState PlayQueued(string animation, QueueMode queue, PlayMode mode)
		{
			// The same state object is returned and is queued at most once, whereas Unity plays a
			// new copy of the state for each queued call.
			AnimationState state = this[animation];
			if(state == null)
				return null;
			if(queue == QueueMode.PlayNow || !isPlaying)
				Play(animation, mode);
			else if(!_queued.Contains(state))
				_queued.Add(state);
			return state;
		}

		public void Stop()
		{
			_queued.Clear();
			foreach(AnimationState state in _states)
				Stop(state);
		}

		public void Stop(string name)
		{
			AnimationState state = this[name];
			if(state != null)
				Stop(state);
		}

		static void Stop(AnimationState state)
		{
			state._enabled = false;
			state._time = 0f;
		}

		/// <summary>
		/// Empty here; Unity applies the current pose of the playing states to the object at once.
		/// </summary>
		public void Sample()
		{
		}
		#endregion

		#region Engine hooks
		internal override void AfterClone(Component original, Dictionary<Object, Object> map)
		{
			_states = new List<AnimationState>();
			foreach(AnimationState state in ((Animation)original)._states)
				_states.Add(state.CopyFor(this));
			_queued = new List<AnimationState>();
		}

		internal override void OnEngineEnable()
		{
			if(_clip != null)
				Play(_clip.name);
		}

		internal override void EngineTick(float deltaTime)
		{
			if(!_enabled)
				return;
			foreach(AnimationState state in _states.ToArray())
			{
				if(state._enabled)
					state.Advance(deltaTime, _wrapMode);
			}
			if(_queued.Count > 0 && !isPlaying)
			{
				AnimationState next = _queued[0];
				_queued.RemoveAt(0);
				Play(next.name);
			}
		}
		#endregion
	}
}
