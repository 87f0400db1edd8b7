/*
 * Stand-in for UnityEngine.GameObject of the Unity 4 engine: name, layer, tag, the active flag with
 * Awake/OnEnable/OnDisable on (de)activation, ordered components, AddComponent (Awake and OnEnable
 * inside the call on an active object), component queries, Find among active objects and
 * SendMessage/BroadcastMessage/SendMessageUpwards by reflection.
 */
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		#region Fields
		internal readonly List<Component> _components = new List<Component>();
		internal Transform _transform;
		internal bool _activeSelf = true;
		internal bool _dontDestroyOnLoad;
		int _layer;
		string _tag = "Untagged";
		#endregion

		#region Constructors
		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name)
		{
			this.name = name;
			_transform = new Transform();
			AttachComponent(_transform);
			World.Register(this);
		}

		public GameObject(string name, params Type[] components) : this(name)
		{
			foreach(Type type in components)
				AddComponent(type);
		}

		/// <summary>A bare object for the cloner: no transform yet, not registered.</summary>
		internal GameObject(bool bare)
		{
		}
		#endregion

		#region Properties
		public GameObject gameObject
		{
			get { return this; }
		}

		public Transform transform
		{
			get { return _transform; }
		}

		public int layer
		{
			get { return _layer; }
			// Any int is stored here, while Unity reports an error when the layer is outside 0 to
			// 31.
			set { _layer = value; }
		}

		public string tag
		{
			get { return _tag; }
			// Any string is accepted here, and null is stored as "Untagged". Unity throws when the
			// tag is not defined in its tag manager.
			set { _tag = value ?? "Untagged"; }
		}

		public bool isStatic { get; set; }

		/// <summary>The Unity 3 form: reads activeInHierarchy, sets like SetActive.</summary>
		[Obsolete("Use SetActive, activeSelf or activeInHierarchy.")]
		public bool active
		{
			get { return activeInHierarchy; }
			set { SetActive(value); }
		}

		public bool activeSelf
		{
			get { return _activeSelf; }
		}

		public bool activeInHierarchy
		{
			get
			{
				if(!_activeSelf || _destroyed)
					return false;
				Transform parent = _transform != null ? _transform._parent : null;
				return (object)parent == null || parent._gameObject.activeInHierarchy;
			}
		}

		public Collider collider
		{
			get { return GetComponent<Collider>(); }
		}

		public Camera camera
		{
			get { return GetComponent<Camera>(); }
		}

		public Animation animation
		{
			get { return GetComponent<Animation>(); }
		}

		public Renderer renderer
		{
			get { return GetComponent<Renderer>(); }
		}

		public AudioSource audio
		{
			get { return GetComponent<AudioSource>(); }
		}

		public ParticleSystem particleSystem
		{
			get { return GetComponent<ParticleSystem>(); }
		}
		#endregion

		#region Activation
		public void SetActive(bool value)
		{
			if(_activeSelf == value || _destroyed)
				return;
			bool wasActive = activeInHierarchy;
			_activeSelf = value;
			bool isActive = activeInHierarchy;
			if(wasActive != isActive)
				World.HierarchyActiveChanged(this, isActive);
		}

		public bool CompareTag(string tag)
		{
			// This is a plain string comparison, so a tag that is not defined just gives false
			// here. Unity also logs an error for such a tag.
			return _tag == tag;
		}
		#endregion

		#region Components
		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type componentType)
		{
			if(componentType == typeof(Transform))
				return _transform;
			Component component = (Component)Activator.CreateInstance(componentType, true);
			AttachComponent(component);
			World.ComponentAdded(component);
			return component;
		}

		internal void AttachComponent(Component component)
		{
			component._gameObject = this;
			_components.Add(component);
		}

		public T GetComponent<T>() where T : Component
		{
			return (T)GetComponent(typeof(T));
		}

		public Component GetComponent(Type type)
		{
			foreach(Component component in _components)
			{
				if(type.IsInstanceOfType(component) && !component._destroyed)
					return component;
			}
			return null;
		}

		public Component GetComponent(string type)
		{
			foreach(Component component in _components)
			{
				if(component.GetType().Name == type && !component._destroyed)
					return component;
			}
			return null;
		}

		public T[] GetComponents<T>() where T : Component
		{
			List<T> found = new List<T>();
			CollectComponents(typeof(T), found);
			return found.ToArray();
		}

		public Component[] GetComponents(Type type)
		{
			List<Component> found = new List<Component>();
			CollectComponents(type, found);
			return found.ToArray();
		}

		internal void CollectComponents<T>(Type type, List<T> found) where T : Component
		{
			foreach(Component component in _components)
			{
				if(type.IsInstanceOfType(component) && !component._destroyed)
					found.Add((T)component);
			}
		}

		public T GetComponentInChildren<T>() where T : Component
		{
			return (T)GetComponentInChildren(typeof(T));
		}

		public Component GetComponentInChildren(Type type)
		{
			List<Component> found = new List<Component>();
			CollectInChildren(type, false, found, true);
			return found.Count > 0 ? found[0] : null;
		}

		public T[] GetComponentsInChildren<T>() where T : Component
		{
			return GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component
		{
			List<T> found = new List<T>();
			CollectInChildren(typeof(T), includeInactive, found, false);
			return found.ToArray();
		}

		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
		{
			List<Component> found = new List<Component>();
			CollectInChildren(type, includeInactive, found, false);
			return found.ToArray();
		}

		/// <summary>Self then descendants, depth first; inactive objects only when asked.</summary>
		internal void CollectInChildren<T>(Type type, bool includeInactive, List<T> found, bool firstOnly) where T : Component
		{
			if(!includeInactive && !activeInHierarchy)
				return;
			CollectComponents(type, found);
			if(firstOnly && found.Count > 0)
				return;
			foreach(Transform child in _transform._children.ToArray())
			{
				child._gameObject.CollectInChildren(type, includeInactive, found, firstOnly);
				if(firstOnly && found.Count > 0)
					return;
			}
		}

		public T GetComponentInParent<T>() where T : Component
		{
			return (T)GetComponentInParent(typeof(T));
		}

		public Component GetComponentInParent(Type type)
		{
			for(Transform t = _transform; (object)t != null; t = t._parent)
			{
				if(!t._gameObject.activeInHierarchy)
					continue;
				Component found = t._gameObject.GetComponent(type);
				if((object)found != null)
					return found;
			}
			return null;
		}
		#endregion

		#region Messages
		public void SendMessage(string methodName)
		{
			SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, object value)
		{
			SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, SendMessageOptions options)
		{
			SendMessage(methodName, null, options);
		}

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool received = Messages.SendToObject(this, methodName, value);
			CheckReceiver(received, methodName, options);
		}

		public void BroadcastMessage(string methodName)
		{
			BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver);
		}

		public void BroadcastMessage(string methodName, object parameter)
		{
			BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver);
		}

		public void BroadcastMessage(string methodName, SendMessageOptions options)
		{
			BroadcastMessage(methodName, null, options);
		}

		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
		{
			bool received = Broadcast(methodName, parameter);
			CheckReceiver(received, methodName, options);
		}

		bool Broadcast(string methodName, object parameter)
		{
			bool received = Messages.SendToObject(this, methodName, parameter);
			foreach(Transform child in _transform._children.ToArray())
				received |= child._gameObject.Broadcast(methodName, parameter);
			return received;
		}

		public void SendMessageUpwards(string methodName)
		{
			SendMessageUpwards(methodName, null, SendMessageOptions.RequireReceiver);
		}

		public void SendMessageUpwards(string methodName, object value)
		{
			SendMessageUpwards(methodName, value, SendMessageOptions.RequireReceiver);
		}

		public void SendMessageUpwards(string methodName, SendMessageOptions options)
		{
			SendMessageUpwards(methodName, null, options);
		}

		public void SendMessageUpwards(string methodName, object value, SendMessageOptions options)
		{
			bool received = false;
			for(Transform t = _transform; (object)t != null; t = t._parent)
				received |= Messages.SendToObject(t._gameObject, methodName, value);
			CheckReceiver(received, methodName, options);
		}

		void CheckReceiver(bool received, string methodName, SendMessageOptions options)
		{
			if(!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver! (" + name + ")");
		}
		#endregion

		#region Find
		/// <summary>The first active object of that name; a name with '/' is a path from a root.</summary>
		public static GameObject Find(string name)
		{
			if(name == null)
				return null;
			if(name.IndexOf('/') >= 0)
			{
				bool fromRoot = name.StartsWith("/");
				string path = name.TrimStart('/');
				int slash = path.IndexOf('/');
				string rootName = slash < 0 ? path : path.Substring(0, slash);
				foreach(GameObject go in World.Objects.ToArray())
				{
					if(go._destroyed || go.name != rootName)
						continue;
					if(fromRoot && (object)go._transform._parent != null)
						continue;
					Transform found = slash < 0 ? go._transform : go._transform.Find(path.Substring(slash + 1));
					if((object)found != null && found._gameObject.activeInHierarchy)
						return found._gameObject;
				}
				return null;
			}
			foreach(GameObject go in World.Objects.ToArray())
			{
				if(!go._destroyed && go.name == name && go.activeInHierarchy)
					return go;
			}
			return null;
		}
		#endregion
	}
}
