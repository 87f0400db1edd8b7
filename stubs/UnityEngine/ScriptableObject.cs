/*
 * Stand-in for UnityEngine.ScriptableObject of the Unity 4 engine: data assets made by
 * CreateInstance (or Instantiate), which get Awake and OnEnable when made and OnDisable and
 * OnDestroy when destroyed.
 */
using System;
using System.Reflection;

namespace UnityEngine
{
	public class ScriptableObject : Object
	{
		internal bool _enabledSent;

		public ScriptableObject()
		{
			World.Register(this);
		}

		public static ScriptableObject CreateInstance(string className)
		{
			foreach(Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type type = assembly.GetType(className, false);
				if(type != null && typeof(ScriptableObject).IsAssignableFrom(type))
					return CreateInstance(type);
			}
			Debug.LogError("Instance of " + className + " couldn't be created because there is no script with that name.");
			return null;
		}

		public static ScriptableObject CreateInstance(Type type)
		{
			ScriptableObject asset = (ScriptableObject)Activator.CreateInstance(type, true);
			Created(asset);
			return asset;
		}

		public static T CreateInstance<T>() where T : ScriptableObject
		{
			return (T)CreateInstance(typeof(T));
		}

		/// <summary>Awake, then OnEnable, of a new asset.</summary>
		internal static void Created(ScriptableObject asset)
		{
			Messages.Call(asset, "Awake");
			if(!asset._destroyed)
			{
				asset._enabledSent = true;
				Messages.Call(asset, "OnEnable");
			}
		}
	}
}
