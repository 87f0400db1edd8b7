/*
 * Part of the Unity 4 engine stand-in (UnityEngine): the live objects and the object lifecycle.
 * Activation sends Awake (once) and OnEnable, deactivation OnDisable and ends the coroutines of the
 * object; Destroy applies at the end of the frame (OnDisable, then OnDestroy if Awake ran).
 */
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Keeps the lists of live objects, behaviours, assets, coroutines, invocations and timed
	/// destroys, and sends the lifecycle messages as objects are added, activated, deactivated or
	/// destroyed. ComponentAdded and HierarchyActiveChanged go through Wake, which sends Awake once
	/// per MonoBehaviour (guarded by _awakeCalled) and then SendEnable. Deactivation goes through
	/// Disable, which calls SendDisable and marks the owner's coroutines done. The _enabledSent
	/// flag makes SendEnable and SendDisable skip a repeat, so OnEnable and OnDisable alternate.
	/// ScheduleDestroy queues a target with a due time, and ProcessPendingDestroys repeats until
	/// nothing is due, so zero-delay destroys queued by OnDestroy run in the same pass. Clear drops
	/// everything without messages and sets FrameCount back to 0.
	/// </summary>
	internal static class World
	{
		internal sealed class Invocation
		{
			public readonly MonoBehaviour Owner;
			public readonly string MethodName;
			public float Due;

			public Invocation(MonoBehaviour owner, string methodName, float due)
			{
				Owner = owner;
				MethodName = methodName;
				Due = due;
			}
		}

		struct PendingDestroy
		{
			public Object Target;
			public float Due;
		}

		#region State
		internal static readonly List<GameObject> Objects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
		internal static readonly List<ScriptableObject> Assets = new List<ScriptableObject>();
		internal static readonly List<Component> EngineComponents = new List<Component>();
		internal static readonly List<Coroutine> Coroutines = new List<Coroutine>();
		internal static readonly List<Invocation> Invocations = new List<Invocation>();
		internal static readonly List<MonoBehaviour> PendingStart = new List<MonoBehaviour>();
		static readonly List<PendingDestroy> s_pendingDestroy = new List<PendingDestroy>();
		internal static int FrameCount;
		#endregion

		#region Registration
		internal static void Register(GameObject go)
		{
			Objects.Add(go);
		}

		internal static void Register(ScriptableObject asset)
		{
			Assets.Add(asset);
		}

		/// <summary>Lists a new component; on an active object it gets Awake and OnEnable now.</summary>
		internal static void ComponentAdded(Component component)
		{
			ListComponent(component);
			if(component._gameObject.activeInHierarchy)
				Wake(component);
		}

		internal static void ListComponent(Component component)
		{
			MonoBehaviour behaviour = component as MonoBehaviour;
			if((object)behaviour != null)
				Behaviours.Add(behaviour);
			else if(!(component is Transform))
				EngineComponents.Add(component);
		}

		/// <summary>Awake once, then OnEnable when enabled.</summary>
		static void Wake(Component component)
		{
			MonoBehaviour behaviour = component as MonoBehaviour;
			if((object)behaviour != null && !behaviour._awakeCalled)
			{
				behaviour._awakeCalled = true;
				Messages.Call(behaviour, "Awake");
			}
			Behaviour enabled = component as Behaviour;
			if((object)enabled != null)
			{
				if(enabled._enabled && !enabled._destroyed && enabled._gameObject.activeInHierarchy)
					SendEnable(enabled);
			}
			else if(!(component is Transform))
			{
				component.OnEngineEnable();
			}
		}
		#endregion

		#region Activation
		internal static void HierarchyActiveChanged(GameObject go, bool active)
		{
			List<GameObject> affected = new List<GameObject> { go };
			foreach(Transform child in go._transform._children.ToArray())
				CollectActiveSubtree(child._gameObject, affected);
			if(active)
			{
				foreach(GameObject obj in affected)
				{
					foreach(Component component in obj._components.ToArray())
					{
						if(!component._destroyed && obj.activeInHierarchy)
							Wake(component);
					}
				}
			}
			else
			{
				foreach(GameObject obj in affected)
					Disable(obj);
			}
		}

		/// <summary>An object and its descendants whose own flags are all set (pre-order).</summary>
		static void CollectActiveSubtree(GameObject go, List<GameObject> result)
		{
			if(!go._activeSelf || go._destroyed)
				return;
			result.Add(go);
			foreach(Transform child in go._transform._children.ToArray())
				CollectActiveSubtree(child._gameObject, result);
		}

		static void Disable(GameObject obj)
		{
			foreach(Component component in obj._components.ToArray())
			{
				Behaviour behaviour = component as Behaviour;
				if((object)behaviour != null)
					SendDisable(behaviour);
				else if(!(component is Transform))
					component.OnEngineDisable();
				MonoBehaviour mono = component as MonoBehaviour;
				if((object)mono != null)
					StopCoroutines(mono);
			}
		}

		internal static void SendEnable(Behaviour behaviour)
		{
			if(behaviour._enabledSent)
				return;
			MonoBehaviour mono = behaviour as MonoBehaviour;
			if((object)mono != null && !mono._awakeCalled)
			{
				mono._awakeCalled = true;
				Messages.Call(mono, "Awake");
				if(mono._enabledSent || !mono._enabled || mono._destroyed || !mono._gameObject.activeInHierarchy)
					return;
			}
			behaviour._enabledSent = true;
			if((object)mono != null)
			{
				if(!mono._started && !PendingStart.Contains(mono))
					PendingStart.Add(mono);
				Messages.Call(mono, "OnEnable");
			}
			else
			{
				behaviour.OnEngineEnable();
			}
		}

		internal static void SendDisable(Behaviour behaviour)
		{
			if(!behaviour._enabledSent)
				return;
			behaviour._enabledSent = false;
			if(behaviour is MonoBehaviour)
				Messages.Call(behaviour, "OnDisable");
			else
				behaviour.OnEngineDisable();
		}

		internal static void StopCoroutines(MonoBehaviour owner)
		{
			foreach(Coroutine coroutine in Coroutines)
			{
				if(coroutine._owner == (object)owner)
					coroutine._done = true;
			}
		}
		#endregion

		#region Destroy
		internal static void ScheduleDestroy(Object target, float delay)
		{
			s_pendingDestroy.Add(new PendingDestroy { Target = target, Due = Time.time + Math.Max(0f, delay) });
		}

		/// <summary>Destroys what is due; what those OnDestroy calls destroy follows in the same pass.</summary>
		internal static void ProcessPendingDestroys()
		{
			float now = Time.time;
			while(true)
			{
				List<Object> due = new List<Object>();
				for(int i = 0; i < s_pendingDestroy.Count; ++i)
				{
					if(s_pendingDestroy[i].Due <= now)
					{
						due.Add(s_pendingDestroy[i].Target);
						s_pendingDestroy.RemoveAt(i--);
					}
				}
				if(due.Count == 0)
					return;
				foreach(Object target in due)
					DestroyNow(target);
			}
		}

		internal static void DestroyNow(Object target)
		{
			if(target._destroyed)
				return;
			GameObject go = target as GameObject;
			if((object)go != null)
			{
				DestroyGameObject(go);
			}
			else if(target is Transform)
			{
				Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
				return;
			}
			else if(target is Component)
			{
				DestroyComponent((Component)target);
			}
			else if(target is ScriptableObject)
			{
				ScriptableObject asset = (ScriptableObject)target;
				if(asset._enabledSent)
				{
					asset._enabledSent = false;
					Messages.Call(asset, "OnDisable");
				}
				Messages.Call(asset, "OnDestroy");
				asset._destroyed = true;
				Assets.Remove(asset);
			}
			else
			{
				target._destroyed = true;
			}
		}

		static void DestroyGameObject(GameObject go)
		{
			List<GameObject> subtree = new List<GameObject>();
			CollectSubtree(go, subtree);
			if(go.activeInHierarchy)
			{
				foreach(GameObject obj in subtree)
				{
					if(obj.activeInHierarchy)
						Disable(obj);
				}
			}
			foreach(GameObject obj in subtree)
			{
				foreach(Component component in obj._components.ToArray())
				{
					MonoBehaviour mono = component as MonoBehaviour;
					if((object)mono != null && mono._awakeCalled && !mono._destroyed)
						Messages.Call(mono, "OnDestroy");
				}
			}
			go._transform.Unlink();
			foreach(GameObject obj in subtree)
			{
				obj._destroyed = true;
				foreach(Component component in obj._components)
					Forget(component);
			}
			Objects.RemoveAll(o => o._destroyed);
			Behaviours.RemoveAll(b => b._destroyed);
			EngineComponents.RemoveAll(c => c._destroyed);
		}

		static void CollectSubtree(GameObject go, List<GameObject> result)
		{
			result.Add(go);
			foreach(Transform child in go._transform._children)
				CollectSubtree(child._gameObject, result);
		}

		static void DestroyComponent(Component component)
		{
			Behaviour behaviour = component as Behaviour;
			if((object)behaviour != null)
				SendDisable(behaviour);
			MonoBehaviour mono = component as MonoBehaviour;
			if((object)mono != null && mono._awakeCalled)
				Messages.Call(mono, "OnDestroy");
			component._gameObject._components.Remove(component);
			Forget(component);
			Behaviours.RemoveAll(b => b._destroyed);
			EngineComponents.RemoveAll(c => c._destroyed);
		}

		static void Forget(Component component)
		{
			component._destroyed = true;
			MonoBehaviour mono = component as MonoBehaviour;
			if((object)mono != null)
			{
				StopCoroutines(mono);
				Invocations.RemoveAll(i => i.Owner == (object)mono);
				PendingStart.Remove(mono);
			}
		}
		#endregion

		#region Queries
		/// <summary>Live objects of a type: components of active objects, active GameObjects, assets.</summary>
		internal static IEnumerable<Object> FindObjects(Type type)
		{
			if(typeof(Component).IsAssignableFrom(type) || type.IsAssignableFrom(typeof(Component)))
			{
				foreach(GameObject go in Objects.ToArray())
				{
					if(go._destroyed || !go.activeInHierarchy)
						continue;
					if(type.IsInstanceOfType(go))
						yield return go;
					foreach(Component component in go._components.ToArray())
					{
						if(!component._destroyed && type.IsInstanceOfType(component))
							yield return component;
					}
				}
			}
			else if(type == typeof(GameObject))
			{
				foreach(GameObject go in Objects.ToArray())
				{
					if(!go._destroyed && go.activeInHierarchy)
						yield return go;
				}
			}
			if(typeof(ScriptableObject).IsAssignableFrom(type) || type.IsAssignableFrom(typeof(ScriptableObject)))
			{
				foreach(ScriptableObject asset in Assets.ToArray())
				{
					if(!asset._destroyed && type.IsInstanceOfType(asset))
						yield return asset;
				}
			}
		}
		#endregion

		#region Reset
		/// <summary>Forgets every object at once, without messages.</summary>
		internal static void Clear()
		{
			foreach(GameObject go in Objects)
			{
				go._destroyed = true;
				foreach(Component component in go._components)
					component._destroyed = true;
			}
			foreach(ScriptableObject asset in Assets)
				asset._destroyed = true;
			Objects.Clear();
			Behaviours.Clear();
			Assets.Clear();
			EngineComponents.Clear();
			Coroutines.Clear();
			Invocations.Clear();
			PendingStart.Clear();
			s_pendingDestroy.Clear();
			FrameCount = 0;
		}
		#endregion
	}
}
