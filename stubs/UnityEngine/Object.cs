/*
 * Stand-in for UnityEngine.Object of the Unity 4 engine: names, instance ids, Unity's null
 * semantics (a destroyed object equals null and converts to false), Instantiate as a deep clone,
 * Destroy at the end of the frame, DestroyImmediate, DontDestroyOnLoad and FindObjectOfType(s).
 */
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		#region Fields
		static int s_nextInstanceId;

		int _instanceId;
		string _name = "";
		internal bool _destroyed;
		#endregion

		public Object()
		{
			_instanceId = ++s_nextInstanceId;
		}

		#region Properties
		public string name
		{
			get { return NameCore; }
			set { NameCore = value; }
		}

		internal virtual string NameCore
		{
			get { return _name; }
			set { _name = value ?? ""; }
		}
		#endregion

		#region Identity and null semantics
		public int GetInstanceID()
		{
			return _instanceId;
		}

		/// <summary>A new instance id for a memberwise copy.</summary>
		internal void RenewInstanceId()
		{
			_instanceId = ++s_nextInstanceId;
			_destroyed = false;
		}

		static bool CompareBaseObjects(Object lhs, Object rhs)
		{
			bool lhsNull = (object)lhs == null;
			bool rhsNull = (object)rhs == null;
			if(lhsNull && rhsNull)
				return true;
			if(rhsNull)
				return lhs._destroyed;
			if(lhsNull)
				return rhs._destroyed;
			return ReferenceEquals(lhs, rhs);
		}

		public static bool operator ==(Object x, Object y)
		{
			return CompareBaseObjects(x, y);
		}

		public static bool operator !=(Object x, Object y)
		{
			return !CompareBaseObjects(x, y);
		}

		public static implicit operator bool(Object exists)
		{
			return (object)exists != null && !exists._destroyed;
		}

		public override bool Equals(object other)
		{
			Object otherObject = other as Object;
			if((object)otherObject == null && other != null)
				return false;
			return CompareBaseObjects(this, otherObject);
		}

		public override int GetHashCode()
		{
			return _instanceId;
		}

		public override string ToString()
		{
			return name + " (" + GetType().FullName + ")";
		}
		#endregion

		#region Instantiate
		public static Object Instantiate(Object original)
		{
			CheckOriginal(original);
			return Cloner.Clone(original, null, null);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			CheckOriginal(original);
			return Cloner.Clone(original, position, rotation);
		}

		static void CheckOriginal(Object original)
		{
			if(original == null)
				throw new ArgumentException("The Object you want to instantiate is null.");
		}
		#endregion

		#region Destroy
		public static void Destroy(Object obj)
		{
			Destroy(obj, 0f);
		}

		public static void Destroy(Object obj, float t)
		{
			if(obj == null)
				return;
			World.ScheduleDestroy(obj, t);
		}

		public static void DestroyImmediate(Object obj)
		{
			if(obj == null)
				return;
			World.DestroyNow(obj);
		}

		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
		{
			// allowDestroyingAssets is ignored here, so every object is destroyed at once; Unity
			// instead refuses to destroy an asset, with an error, unless this argument is true.
			DestroyImmediate(obj);
		}

		public static void DontDestroyOnLoad(Object target)
		{
			if(target == null)
				return;
			GameObject go = target as GameObject;
			if((object)go == null && target is Component)
				go = ((Component)target).gameObject;
			if((object)go != null)
				go.transform.root.gameObject._dontDestroyOnLoad = true;
		}
		#endregion

		#region Find
		public static Object FindObjectOfType(Type type)
		{
			foreach(Object found in World.FindObjects(type))
				return found;
			return null;
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			return (T)FindObjectOfType(typeof(T));
		}

		public static Object[] FindObjectsOfType(Type type)
		{
			return new List<Object>(World.FindObjects(type)).ToArray();
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			List<T> found = new List<T>();
			foreach(Object obj in World.FindObjects(typeof(T)))
				found.Add((T)obj);
			return found.ToArray();
		}
		#endregion
	}
}
