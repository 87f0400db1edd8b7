/*
 * Stand-in for UnityEngine.ParticleSystem of the Unity 4 engine: no particles, a clock. Play
 * starts emitting; a system that does not loop stops emitting after its duration and stays alive
 * for startLifetime more; Stop or Clear end it at once. withChildren reaches the systems below.
 */
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class ParticleSystem : Component
	{
		#region Fields
		float _duration = 5f;
		float _time;
		bool _emitting;
		bool _alive;
		float _deadAt = float.PositiveInfinity;
		#endregion

		#region Values
		/// <summary>Seconds of one cycle; 5 unless set from data.</summary>
		public float duration
		{
			get { return _duration; }
			set { _duration = value; }
		}

		public bool loop { get; set; } = true;

		public bool playOnAwake { get; set; } = true;

		public float startLifetime { get; set; } = 5f;

		public bool enableEmission { get; set; } = true;

		public float playbackSpeed { get; set; } = 1f;

		public float time
		{
			get { return _time; }
			set { _time = value; }
		}

		public bool isPlaying
		{
			get { return _emitting; }
		}

		#endregion

		#region Control
		List<ParticleSystem> Systems(bool withChildren)
		{
			List<ParticleSystem> systems = new List<ParticleSystem>();
			if(withChildren)
				gameObject.CollectInChildren(typeof(ParticleSystem), true, systems, false);
			else
				systems.Add(this);
			return systems;
		}

		public void Play()
		{
			Play(true);
		}

		public void Play(bool withChildren)
		{
			foreach(ParticleSystem system in Systems(withChildren))
			{
				if(!system._emitting)
					system._time = 0f;
				system._emitting = true;
				system._alive = true;
				system._deadAt = float.PositiveInfinity;
			}
		}

		public void Stop()
		{
			Stop(true);
		}

		public void Stop(bool withChildren)
		{
			foreach(ParticleSystem system in Systems(withChildren))
			{
				system._emitting = false;
				// In this stub, Stop ends the system at once, so IsAlive turns false on the same
				// call. In Unity, Stop only halts emission, and IsAlive stays true until the
				// particles already emitted have lived out their lifetime.
				system._alive = false;
			}
		}

		public void Clear()
		{
			Clear(true);
		}

		public void Clear(bool withChildren)
		{
			foreach(ParticleSystem system in Systems(withChildren))
			{
				if(!system._emitting)
					system._alive = false;
			}
		}

		public bool IsAlive()
		{
			return IsAlive(true);
		}

		public bool IsAlive(bool withChildren)
		{
			foreach(ParticleSystem system in Systems(withChildren))
			{
				if(system._alive)
					return true;
			}
			return false;
		}
		#endregion

		#region Engine hooks
		internal override void OnEngineEnable()
		{
			if(playOnAwake)
				Play(false);
		}

		internal override void OnEngineDisable()
		{
			Stop(false);
		}

		internal override void EngineTick(float deltaTime)
		{
			if(!_alive)
				return;
			_time += deltaTime * playbackSpeed;
			if(_emitting && !loop && _time >= _duration)
			{
				_emitting = false;
				_deadAt = _duration + startLifetime;
			}
			if(!_emitting && _time >= _deadAt)
				_alive = false;
		}
		#endregion
	}
}
