/*
 * Stand-in for UnityEngine.Component and UnityEngine.Behaviour of the Unity 4 engine: the owner
 * object, the Unity 4 shortcuts (transform, collider, camera, animation, renderer, audio,
 * particleSystem), the component queries and messages of the owner, and Behaviour.enabled with
 * OnEnable/OnDisable while the object is active.
 */
using System;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject _gameObject;

		#region Properties
		public GameObject gameObject
		{
			get { return _gameObject; }
		}

		public Transform transform
		{
			get { return (object)_gameObject != null ? _gameObject._transform : null; }
		}

		internal override string NameCore
		{
			get { return (object)_gameObject != null ? _gameObject.name : base.NameCore; }
			set
			{
				if((object)_gameObject != null)
					_gameObject.name = value;
				else
					base.NameCore = value;
			}
		}

		public string tag
		{
			get { return _gameObject.tag; }
			set { _gameObject.tag = value; }
		}

		public Collider collider
		{
			get { return _gameObject.collider; }
		}

		public Camera camera
		{
			get { return _gameObject.camera; }
		}

		public Animation animation
		{
			get { return _gameObject.animation; }
		}

		public Renderer renderer
		{
			get { return _gameObject.renderer; }
		}

		public AudioSource audio
		{
			get { return _gameObject.audio; }
		}

		public ParticleSystem particleSystem
		{
			get { return _gameObject.particleSystem; }
		}
		#endregion

		#region Queries
		public bool CompareTag(string tag)
		{
			return _gameObject.CompareTag(tag);
		}

		public T GetComponent<T>() where T : Component
		{
			return _gameObject.GetComponent<T>();
		}

		public Component GetComponent(Type type)
		{
			return _gameObject.GetComponent(type);
		}

		public Component GetComponent(string type)
		{
			return _gameObject.GetComponent(type);
		}

		public T[] GetComponents<T>() where T : Component
		{
			return _gameObject.GetComponents<T>();
		}

		public Component[] GetComponents(Type type)
		{
			return _gameObject.GetComponents(type);
		}

		public T GetComponentInChildren<T>() where T : Component
		{
			return _gameObject.GetComponentInChildren<T>();
		}

		public Component GetComponentInChildren(Type type)
		{
			return _gameObject.GetComponentInChildren(type);
		}

		public T[] GetComponentsInChildren<T>() where T : Component
		{
			return _gameObject.GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component
		{
			return _gameObject.GetComponentsInChildren<T>(includeInactive);
		}

		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
		{
			return _gameObject.GetComponentsInChildren(type, includeInactive);
		}

		public T GetComponentInParent<T>() where T : Component
		{
			return _gameObject.GetComponentInParent<T>();
		}

		public Component GetComponentInParent(Type type)
		{
			return _gameObject.GetComponentInParent(type);
		}
		#endregion

		#region Messages
		public void SendMessage(string methodName)
		{
			_gameObject.SendMessage(methodName);
		}

		public void SendMessage(string methodName, object value)
		{
			_gameObject.SendMessage(methodName, value);
		}

		public void SendMessage(string methodName, SendMessageOptions options)
		{
			_gameObject.SendMessage(methodName, options);
		}

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			_gameObject.SendMessage(methodName, value, options);
		}

		public void BroadcastMessage(string methodName)
		{
			_gameObject.BroadcastMessage(methodName);
		}

		public void BroadcastMessage(string methodName, object parameter)
		{
			_gameObject.BroadcastMessage(methodName, parameter);
		}

		public void BroadcastMessage(string methodName, SendMessageOptions options)
		{
			_gameObject.BroadcastMessage(methodName, options);
		}

		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
		{
			_gameObject.BroadcastMessage(methodName, parameter, options);
		}

		public void SendMessageUpwards(string methodName)
		{
			_gameObject.SendMessageUpwards(methodName);
		}

		public void SendMessageUpwards(string methodName, object value)
		{
			_gameObject.SendMessageUpwards(methodName, value);
		}

		public void SendMessageUpwards(string methodName, SendMessageOptions options)
		{
			_gameObject.SendMessageUpwards(methodName, options);
		}

		public void SendMessageUpwards(string methodName, object value, SendMessageOptions options)
		{
			_gameObject.SendMessageUpwards(methodName, value, options);
		}
		#endregion

		#region Engine hooks
		/// <summary>Called on a clone after its fields were copied from the original.</summary>
		internal virtual void AfterClone(Component original, System.Collections.Generic.Dictionary<Object, Object> map)
		{
		}

		/// <summary>An engine component's object became active (a Behaviour: and it is enabled).</summary>
		internal virtual void OnEngineEnable()
		{
		}

		internal virtual void OnEngineDisable()
		{
		}

		/// <summary>Once a frame after Update while the object is active: clocks of animations and particles.</summary>
		internal virtual void EngineTick(float deltaTime)
		{
		}
		#endregion
	}

	public class Behaviour : Component
	{
		internal bool _enabled = true;
		/// <summary>OnEnable was sent and OnDisable not since.</summary>
		internal bool _enabledSent;

		public bool enabled
		{
			get { return _enabled; }
			set
			{
				if(_enabled == value)
					return;
				_enabled = value;
				if((object)_gameObject != null && !_destroyed && _gameObject.activeInHierarchy)
				{
					if(value)
						World.SendEnable(this);
					else
						World.SendDisable(this);
				}
			}
		}
	}
}
