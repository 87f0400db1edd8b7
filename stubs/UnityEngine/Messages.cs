/*
 * Part of the Unity 4 engine stand-in (UnityEngine): the message dispatch. A message is a method
 * found by name through reflection, whatever its access, the most-derived declaration winning;
 * an exception in a message is logged and the frame goes on, as in the engine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Messages
	{
		const BindingFlags DeclaredInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		static readonly Dictionary<(Type, string, int), MethodInfo> s_cache = new Dictionary<(Type, string, int), MethodInfo>();

		/// <summary>The most-derived method of that name taking argCount parameters, or null.</summary>
		internal static MethodInfo Find(Type type, string name, int argCount)
		{
			var key = (type, name, argCount);
			MethodInfo found;
			if(s_cache.TryGetValue(key, out found))
				return found;
			for(Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(object); t = t.BaseType)
			{
				foreach(MethodInfo method in t.GetMethods(DeclaredInstance))
				{
					if(method.Name == name && !method.IsGenericMethodDefinition && method.GetParameters().Length == argCount)
					{
						found = method;
						break;
					}
				}
				if(found != null)
					break;
			}
			s_cache[key] = found;
			return found;
		}

		/// <summary>Calls a parameterless message; false when the target has none.</summary>
		internal static bool Call(Object target, string name)
		{
			MethodInfo method = Find(target.GetType(), name, 0);
			if(method == null)
				return false;
			Invoke(target, method, null);
			return true;
		}

		/// <summary>Calls a one-parameter message with the argument.</summary>
		internal static bool Call(Object target, string name, object argument)
		{
			MethodInfo method = Find(target.GetType(), name, 1);
			if(method == null)
				return false;
			Invoke(target, method, new[] { argument });
			return true;
		}

		/// <summary>
		/// SendMessage on one behaviour: the value goes to a one-parameter method that accepts it;
		/// a parameterless method is called without it.
		/// </summary>
		internal static bool Send(MonoBehaviour target, string name, object value)
		{
			MethodInfo withValue = Find(target.GetType(), name, 1);
			if(withValue != null)
			{
				Type parameter = withValue.GetParameters()[0].ParameterType;
				if(value == null ? !parameter.IsValueType : parameter.IsInstanceOfType(value))
				{
					Invoke(target, withValue, new[] { value });
					return true;
				}
			}
			MethodInfo without = Find(target.GetType(), name, 0);
			if(without != null)
			{
				Invoke(target, without, null);
				return true;
			}
			if(withValue != null)
			{
				Debug.LogError("[SendMessage] " + name + " of " + target.GetType().Name + " does not take a " + (value == null ? "null" : value.GetType().Name));
				return true;
			}
			return false;
		}

		/// <summary>SendMessage to every behaviour of an active object, disabled ones included.</summary>
		internal static bool SendToObject(GameObject go, string name, object value)
		{
			if(!go.activeInHierarchy)
				return false;
			bool received = false;
			foreach(Component component in go._components.ToArray())
			{
				MonoBehaviour behaviour = component as MonoBehaviour;
				if((object)behaviour != null && !behaviour._destroyed)
					received |= Send(behaviour, name, value);
			}
			return received;
		}

		internal static void Invoke(Object target, MethodInfo method, object[] args)
		{
			object result;
			try
			{
				result = method.Invoke(target, args);
			}
			catch(TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
				return;
			}
			catch(ArgumentException e)
			{
				Debug.LogException(e);
				return;
			}
			IEnumerator routine = result as IEnumerator;
			MonoBehaviour behaviour = target as MonoBehaviour;
			if(routine != null && (object)behaviour != null)
				behaviour.StartCoroutine(routine);
		}
	}
}
