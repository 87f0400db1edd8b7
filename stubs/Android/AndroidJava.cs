/*
 * Stand-in for the Android JNI bridge of the Unity 4 engine (UnityEngine.AndroidJavaObject,
 * AndroidJavaClass, AndroidJavaException). A Java class is a C# class of the Stubs assembly marked
 * [StubsAndroid.JavaClass("java.class.Name")]; calls reach its public methods by name, with the
 * arguments matched by count and convertible types. A class without stand-in throws, as on a phone
 * without that jar.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.ExceptionServices;
using StubsAndroid;

namespace UnityEngine
{
	public sealed class AndroidJavaException : Exception
	{
		public AndroidJavaException(string message) : base(message)
		{
		}
	}

	public class AndroidJavaObject : IDisposable
	{
		#region Fields
		static Dictionary<string, Type> s_classes;
		static readonly object s_lock = new object();

		Type _type;
		object _instance;
		string _className;
		#endregion

		#region Constructors
		/// <summary>Creates an instance of the stand-in class through its matching constructor.</summary>
		public AndroidJavaObject(string className, params object[] args)
		{
			_type = FindClass(className);
			_className = className;
			ConstructorInfo[] ctors = _type.GetConstructors();
			object[] converted;
			MethodBase ctor = Match(ctors, args ?? new object[0], out converted);
			if (ctor == null)
			{
				throw new AndroidJavaException("java.lang.NoSuchMethodError: no constructor of " + className + " takes " + DescribeArgs(args));
			}
			_instance = Invoke(ctor, null, converted);
		}

		/// <summary>Binds a class without creating an instance (AndroidJavaClass).</summary>
		private protected AndroidJavaObject(bool classOnly, string className)
		{
			_type = FindClass(className);
			_className = className;
		}

		AndroidJavaObject(object instance)
		{
			_instance = instance;
			_type = instance.GetType();
			JavaClassAttribute attribute = (JavaClassAttribute)Attribute.GetCustomAttribute(_type, typeof(JavaClassAttribute));
			_className = attribute != null ? attribute.ClassName : _type.FullName;
		}
		#endregion

		#region Calls
		public void Call(string methodName, params object[] args)
		{
			CallMethod(methodName, false, args);
		}

		public T Call<T>(string methodName, params object[] args)
		{
			return (T)ConvertValue(CallMethod(methodName, false, args), typeof(T));
		}

		public void CallStatic(string methodName, params object[] args)
		{
			CallMethod(methodName, true, args);
		}

		public T CallStatic<T>(string methodName, params object[] args)
		{
			return (T)ConvertValue(CallMethod(methodName, true, args), typeof(T));
		}

		public void Dispose()
		{
		}
		#endregion

		#region Internals
		object CallMethod(string methodName, bool isStatic, object[] args)
		{
			if (args == null)
			{
				args = new object[0];
			}
			if (!isStatic && _instance == null)
			{
				throw new AndroidJavaException("java.lang.NoSuchMethodError: " + _className + "." + methodName + " called without an instance");
			}
			BindingFlags flags = BindingFlags.Public | (isStatic ? BindingFlags.Static : BindingFlags.Instance);
			List<MethodBase> candidates = new List<MethodBase>();
			foreach (MethodInfo method in _type.GetMethods(flags))
			{
				if (method.Name == methodName)
				{
					candidates.Add(method);
				}
			}
			object[] converted;
			MethodBase target = Match(candidates, args, out converted);
			if (target == null)
			{
				throw new AndroidJavaException("java.lang.NoSuchMethodError: no " + (isStatic ? "static " : "") + "method " + _className + "." + methodName + "(" + DescribeArgs(args) + ")");
			}
			return Invoke(target, isStatic ? null : _instance, converted);
		}

		static object Invoke(MethodBase method, object instance, object[] args)
		{
			try
			{
				ConstructorInfo ctor = method as ConstructorInfo;
				return ctor != null ? ctor.Invoke(args) : method.Invoke(instance, args);
			}
			catch (TargetInvocationException e)
			{
				ExceptionDispatchInfo.Capture(e.InnerException).Throw();
				throw;
			}
		}

		static Type FindClass(string className)
		{
			lock (s_lock)
			{
				if (s_classes == null)
				{
					s_classes = new Dictionary<string, Type>();
					Type[] types;
					try
					{
						types = typeof(JavaClassAttribute).Assembly.GetTypes();
					}
					catch (ReflectionTypeLoadException e)
					{
						types = e.Types;
					}
					foreach (Type type in types)
					{
						JavaClassAttribute attribute = type == null ? null : (JavaClassAttribute)Attribute.GetCustomAttribute(type, typeof(JavaClassAttribute));
						if (attribute != null)
						{
							s_classes[attribute.ClassName] = type;
						}
					}
				}
			}
			Type found;
			if (className == null || !s_classes.TryGetValue(className, out found))
			{
				Debug.LogWarning("[AndroidJavaObject] No stand-in for Java class " + className);
				throw new AndroidJavaException("java.lang.ClassNotFoundException: " + className);
			}
			return found;
		}

		/// <summary>
		/// Picks the candidate whose parameters take the arguments (same count, convertible types;
		/// most exact types wins). An array passed as the whole params list (C# spreads a string[]
		/// into the arguments) also matches a single array parameter.
		/// </summary>
		static MethodBase Match(IEnumerable<MethodBase> candidates, object[] args, out object[] converted)
		{
			MethodBase best = null;
			int bestScore = -1;
			converted = null;
			foreach (MethodBase candidate in candidates)
			{
				ParameterInfo[] parameters = candidate.GetParameters();
				object[] values = new object[parameters.Length];
				int score = 0;
				bool fits = parameters.Length == args.Length;
				for (int i = 0; fits && i < args.Length; i++)
				{
					fits = TryConvertArgument(args[i], parameters[i].ParameterType, out values[i], ref score);
				}
				if (!fits && parameters.Length == 1 && parameters[0].ParameterType.IsArray)
				{
					Type elementType = parameters[0].ParameterType.GetElementType();
					Array packed = Array.CreateInstance(elementType, args.Length);
					fits = true;
					score = 0;
					for (int i = 0; fits && i < args.Length; i++)
					{
						object value;
						fits = TryConvertArgument(args[i], elementType, out value, ref score);
						if (fits)
						{
							packed.SetValue(value, i);
						}
					}
					values[0] = packed;
				}
				if (fits && score > bestScore)
				{
					best = candidate;
					bestScore = score;
					converted = values;
				}
			}
			return best;
		}

		static bool TryConvertArgument(object arg, Type target, out object value, ref int score)
		{
			AndroidJavaObject wrapped = arg as AndroidJavaObject;
			if (wrapped != null)
			{
				arg = wrapped._instance;
			}
			value = arg;
			if (arg == null)
			{
				return !target.IsValueType;
			}
			if (target.IsInstanceOfType(arg))
			{
				score += arg.GetType() == target ? 2 : 1;
				return true;
			}
			if (IsNumeric(arg.GetType()) && IsNumeric(target))
			{
				value = Convert.ChangeType(arg, target, CultureInfo.InvariantCulture);
				return true;
			}
			return false;
		}

		static bool IsNumeric(Type type)
		{
			return type == typeof(int) || type == typeof(long) || type == typeof(short) || type == typeof(byte)
				|| type == typeof(float) || type == typeof(double);
		}

		/// <summary>Converts a returned value for Call&lt;T&gt;: objects are wrapped, arrays converted item by item.</summary>
		static object ConvertValue(object result, Type target)
		{
			if (target == typeof(AndroidJavaObject))
			{
				return result == null ? null : (result as AndroidJavaObject ?? new AndroidJavaObject(result));
			}
			if (result == null)
			{
				return target.IsValueType ? Activator.CreateInstance(target) : null;
			}
			if (target.IsInstanceOfType(result))
			{
				return result;
			}
			if (target.IsArray && result is Array)
			{
				Array source = (Array)result;
				Type elementType = target.GetElementType();
				Array array = Array.CreateInstance(elementType, source.Length);
				for (int i = 0; i < source.Length; i++)
				{
					array.SetValue(ConvertValue(source.GetValue(i), elementType), i);
				}
				return array;
			}
			return Convert.ChangeType(result, target, CultureInfo.InvariantCulture);
		}

		static string DescribeArgs(object[] args)
		{
			if (args == null)
			{
				return "";
			}
			List<string> names = new List<string>();
			foreach (object arg in args)
			{
				names.Add(arg == null ? "null" : arg.GetType().Name);
			}
			return string.Join(", ", names);
		}
		#endregion
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(true, className)
		{
		}
	}
}
