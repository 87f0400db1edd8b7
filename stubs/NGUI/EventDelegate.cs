// Stands in for NGUI 3.x EventDelegate: a callback list entry made in code (a Callback) or in scene data (target + method name).
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

[Serializable]
public class EventDelegate
{
	public delegate void Callback();

	#region Fields
	[SerializeField] MonoBehaviour mTarget;
	[SerializeField] string mMethodName;

	/// <summary>Removed from its list by Execute after it has run once.</summary>
	public bool oneShot = false;

	[NonSerialized] Callback mCachedCallback;
	[NonSerialized] bool mRawDelegate = false;
	#endregion

	#region Construction
	public EventDelegate()
	{
	}

	public EventDelegate(Callback call)
	{
		Set(call);
	}

	public EventDelegate(MonoBehaviour target, string methodName)
	{
		Set(target, methodName);
	}
	#endregion

	#region Properties
	public MonoBehaviour target
	{
		get { return mTarget; }
		set { mTarget = value; mCachedCallback = null; mRawDelegate = false; }
	}

	public string methodName
	{
		get { return mMethodName; }
		set { mMethodName = value; mCachedCallback = null; mRawDelegate = false; }
	}

	/// <summary>True when there is something to call: a live code callback, or a live target with a method name.</summary>
	public bool isValid
	{
		get
		{
			if (mRawDelegate)
			{
				return mCachedCallback != null && IsAlive(mCachedCallback.Target);
			}
			return mTarget != null && !string.IsNullOrEmpty(mMethodName);
		}
	}

	/// <summary>Valid, and a data target is an enabled behaviour.</summary>
	public bool isEnabled
	{
		get
		{
			if (!isValid)
			{
				return false;
			}
			return mRawDelegate || mTarget.enabled;
		}
	}
	#endregion

	#region Set and execute
	void Set(Callback call)
	{
		if (call == null)
		{
			mTarget = null;
			mMethodName = null;
			mCachedCallback = null;
			mRawDelegate = false;
			return;
		}
		MonoBehaviour mb = call.Target as MonoBehaviour;
		if (mb != null && call.Method != null)
		{
			// A callback on a behaviour is kept as data too, like an inspector entry.
			mTarget = mb;
			mMethodName = call.Method.Name;
		}
		else
		{
			mTarget = null;
			mMethodName = null;
		}
		mCachedCallback = call;
		mRawDelegate = true;
	}

	public void Set(MonoBehaviour target, string methodName)
	{
		mTarget = target;
		mMethodName = methodName;
		mCachedCallback = null;
		mRawDelegate = false;
	}

	/// <summary>Runs the entry; false when its target is gone or its method cannot be found.</summary>
	public bool Execute()
	{
		if (mRawDelegate)
		{
			if (mCachedCallback == null || !IsAlive(mCachedCallback.Target))
			{
				return false;
			}
			mCachedCallback();
			return true;
		}
		if (mTarget == null || string.IsNullOrEmpty(mMethodName))
		{
			return false;
		}
		if (mCachedCallback == null)
		{
			MethodInfo method = FindMethod(mTarget.GetType(), mMethodName);
			if (method == null)
			{
				Debug.LogError("[EventDelegate] Could not find method '" + mMethodName + "' on " + mTarget.GetType());
				return false;
			}
			mCachedCallback = (Callback)Delegate.CreateDelegate(typeof(Callback), mTarget, method);
		}
		mCachedCallback();
		return true;
	}

	public void Clear()
	{
		Set((Callback)null);
	}

	static MethodInfo FindMethod(Type type, string name)
	{
		for (Type t = type; t != null; t = t.BaseType)
		{
			MethodInfo method = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
			if (method != null && method.ReturnType == typeof(void))
			{
				return method;
			}
		}
		return null;
	}

	static bool IsAlive(object target)
	{
		UnityEngine.Object obj = target as UnityEngine.Object;
		return (object)obj == null || obj != null;
	}
	#endregion

	#region Equality
	public override bool Equals(object obj)
	{
		if (obj == null)
		{
			return !isValid;
		}
		if (obj is Callback)
		{
			Callback callback = (Callback)obj;
			if (mRawDelegate)
			{
				return callback.Equals(mCachedCallback);
			}
			return (object)mTarget == callback.Target && callback.Method != null && string.Equals(mMethodName, callback.Method.Name);
		}
		EventDelegate del = obj as EventDelegate;
		if (del != null)
		{
			if (mRawDelegate || del.mRawDelegate)
			{
				if (mRawDelegate && del.mRawDelegate)
				{
					return Equals(mCachedCallback, del.mCachedCallback);
				}
				return false;
			}
			return (object)mTarget == del.mTarget && string.Equals(mMethodName, del.mMethodName);
		}
		return false;
	}

	public override int GetHashCode()
	{
		return 0;
	}

	public override string ToString()
	{
		if (mRawDelegate && mCachedCallback != null)
		{
			return mCachedCallback.Method.DeclaringType + "/" + mCachedCallback.Method.Name;
		}
		return mTarget != null ? mTarget.GetType() + "/" + mMethodName : "[delegate]";
	}
	#endregion

	#region List helpers
	/// <summary>
	/// Runs every entry in order; entries whose target is gone are skipped, one-shot entries are
	/// removed after they run. A null list does nothing.
	/// </summary>
	public static void Execute(List<EventDelegate> list)
	{
		if (list == null)
		{
			return;
		}
		for (int i = 0; i < list.Count; )
		{
			EventDelegate del = list[i];
			if (del != null)
			{
				del.Execute();
				// The callback may have changed the list.
				if (i >= list.Count)
				{
					break;
				}
				if (list[i] != del)
				{
					continue;
				}
				if (del.oneShot)
				{
					list.RemoveAt(i);
					continue;
				}
			}
			++i;
		}
	}

	/// <summary>Replaces the whole list with this one callback.</summary>
	public static EventDelegate Set(List<EventDelegate> list, Callback callback)
	{
		if (list == null)
		{
			return null;
		}
		EventDelegate del = new EventDelegate(callback);
		list.Clear();
		list.Add(del);
		return del;
	}

	public static EventDelegate Add(List<EventDelegate> list, Callback callback)
	{
		return Add(list, callback, false);
	}

	/// <summary>Adds the callback unless the list already holds it (then the existing entry is returned).</summary>
	public static EventDelegate Add(List<EventDelegate> list, Callback callback, bool oneShot)
	{
		if (list == null)
		{
			Debug.LogWarning("[EventDelegate] Attempting to add a callback to a list that's null");
			return null;
		}
		foreach (EventDelegate existing in list)
		{
			if (existing != null && existing.Equals(callback))
			{
				return existing;
			}
		}
		EventDelegate del = new EventDelegate(callback);
		del.oneShot = oneShot;
		list.Add(del);
		return del;
	}

	public static void Add(List<EventDelegate> list, EventDelegate ev)
	{
		Add(list, ev, ev != null && ev.oneShot);
	}

	public static void Add(List<EventDelegate> list, EventDelegate ev, bool oneShot)
	{
		if (list == null || ev == null)
		{
			return;
		}
		foreach (EventDelegate existing in list)
		{
			if (existing != null && existing.Equals(ev))
			{
				return;
			}
		}
		EventDelegate copy = ev.mRawDelegate ? new EventDelegate(ev.mCachedCallback) : new EventDelegate(ev.mTarget, ev.mMethodName);
		copy.oneShot = oneShot;
		list.Add(copy);
	}

	public static bool Remove(List<EventDelegate> list, Callback callback)
	{
		if (list == null)
		{
			return false;
		}
		for (int i = 0; i < list.Count; ++i)
		{
			EventDelegate del = list[i];
			if (del != null && del.Equals(callback))
			{
				list.RemoveAt(i);
				return true;
			}
		}
		return false;
	}

	public static bool Remove(List<EventDelegate> list, EventDelegate ev)
	{
		if (list == null)
		{
			return false;
		}
		for (int i = 0; i < list.Count; ++i)
		{
			EventDelegate del = list[i];
			if (del != null && del.Equals(ev))
			{
				list.RemoveAt(i);
				return true;
			}
		}
		return false;
	}
	#endregion
}
