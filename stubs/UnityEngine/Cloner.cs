/*
 * Part of the Unity 4 engine stand-in (UnityEngine): Object.Instantiate. A GameObject or Component
 * original gives a clone of its whole hierarchy as a new root; the fields the engine serializes
 * (public or [SerializeField], deep through [Serializable] classes, arrays and List<T>) are copied,
 * references into the cloned hierarchy point to the clones, other references are kept, and the
 * other fields keep their initializers. An active clone gets Awake and OnEnable during the call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

#pragma warning disable SYSLIB0050 // NotSerialized and Serializable are the engine's own serialization marks

namespace UnityEngine
{
	internal static class Cloner
	{
		const BindingFlags DeclaredInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly Dictionary<Type, FieldInfo[]> s_serializedFields = new Dictionary<Type, FieldInfo[]>();
		static readonly Dictionary<Type, FieldInfo[]> s_engineFields = new Dictionary<Type, FieldInfo[]>();

		internal static Object Clone(Object original, Vector3? position, Quaternion? rotation)
		{
			GameObject go = original as GameObject;
			Component component = original as Component;
			if((object)component != null)
				go = component._gameObject;
			if((object)go != null)
				return CloneHierarchy(go, component, position, rotation);
			if(original is ScriptableObject)
				return CloneAsset((ScriptableObject)original);
			return CloneEngineObject(original);
		}

		#region Hierarchies
		static Object CloneHierarchy(GameObject original, Component wanted, Vector3? position, Quaternion? rotation)
		{
			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceComparer.Instance);
			List<GameObject> created = new List<GameObject>();
			GameObject root = CreateObjects(original, null, map, created);
			root.name = original.name + "(Clone)";
			Transform rootTransform = root._transform;
			rootTransform.localPosition = position ?? original._transform.position;
			rootTransform.localRotation = rotation ?? original._transform.rotation;
			rootTransform.localScale = original._transform.localScale;

			foreach(KeyValuePair<Object, Object> pair in new List<KeyValuePair<Object, Object>>(map))
			{
				Component source = pair.Key as Component;
				if((object)source == null || source is Transform)
					continue;
				Component target = (Component)pair.Value;
				CopyComponent(source, target, map);
			}
			foreach(KeyValuePair<Object, Object> pair in new List<KeyValuePair<Object, Object>>(map))
			{
				if(pair.Key is Component && !(pair.Key is Transform))
					((Component)pair.Value).AfterClone((Component)pair.Key, map);
			}

			foreach(GameObject go in created)
			{
				World.Register(go);
				foreach(Component component in go._components)
					World.ListComponent(component);
			}
			if(root._activeSelf)
				World.HierarchyActiveChanged(root, true);
			return (object)wanted != null ? map[wanted] : root;
		}

		static GameObject CreateObjects(GameObject original, Transform parent, Dictionary<Object, Object> map, List<GameObject> created)
		{
			GameObject clone = new GameObject(true);
			clone.name = original.name;
			clone.layer = original.layer;
			clone.tag = original.tag;
			clone.isStatic = original.isStatic;
			clone._activeSelf = original._activeSelf;
			map[original] = clone;
			created.Add(clone);
			foreach(Component component in original._components)
			{
				if(component._destroyed)
					continue;
				Component copy;
				if(component is Transform)
				{
					Transform transform = new Transform();
					Transform source = (Transform)component;
					transform.localPosition = source.localPosition;
					transform.localRotation = source.localRotation;
					transform.localScale = source.localScale;
					clone._transform = transform;
					copy = transform;
				}
				else
				{
					copy = (Component)Activator.CreateInstance(component.GetType(), true);
				}
				clone.AttachComponent(copy);
				map[component] = copy;
			}
			if((object)parent != null)
				clone._transform.LinkParent(parent);
			foreach(Transform child in original._transform._children)
				CreateObjects(child._gameObject, clone._transform, map, created);
			return clone;
		}

		static void CopyComponent(Component source, Component target, Dictionary<Object, Object> map)
		{
			Behaviour sourceBehaviour = source as Behaviour;
			if((object)sourceBehaviour != null)
				((Behaviour)target)._enabled = sourceBehaviour._enabled;
			for(Type type = source.GetType(); type != typeof(MonoBehaviour) && type != typeof(Behaviour) && type != typeof(Component); type = type.BaseType)
			{
				if(IsEngineType(type))
				{
					foreach(FieldInfo field in EngineFields(type))
						field.SetValue(target, Remap(field.GetValue(source), map));
				}
				else
				{
					foreach(FieldInfo field in SerializedFields(type))
						field.SetValue(target, CopyValue(field.GetValue(source), field.FieldType, map, 0));
				}
			}
		}
		#endregion

		#region Other objects
		static Object CloneAsset(ScriptableObject original)
		{
			ScriptableObject clone = (ScriptableObject)Activator.CreateInstance(original.GetType(), true);
			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceComparer.Instance);
			map[original] = clone;
			for(Type type = original.GetType(); type != typeof(ScriptableObject); type = type.BaseType)
			{
				foreach(FieldInfo field in SerializedFields(type))
					field.SetValue(clone, CopyValue(field.GetValue(original), field.FieldType, map, 0));
			}
			clone.name = original.name + "(Clone)";
			ScriptableObject.Created(clone);
			return clone;
		}

		static Object CloneEngineObject(Object original)
		{
			Object clone = original is Material ? new Material((Material)original) : (Object)CloneMemberwise(original);
			clone.RenewInstanceId();
			clone.name = original.name + "(Clone)";
			return clone;
		}

		static readonly MethodInfo s_memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

		static object CloneMemberwise(object original)
		{
			return s_memberwiseClone.Invoke(original, null);
		}
		#endregion

		#region Fields
		static bool IsEngineType(Type type)
		{
			return type.Namespace == "UnityEngine" && type.Assembly == typeof(Object).Assembly;
		}

		/// <summary>Every instance field of an engine component type, copied as is.</summary>
		static FieldInfo[] EngineFields(Type type)
		{
			FieldInfo[] fields;
			if(!s_engineFields.TryGetValue(type, out fields))
			{
				List<FieldInfo> list = new List<FieldInfo>();
				foreach(FieldInfo field in type.GetFields(DeclaredInstance))
				{
					if(!field.IsInitOnly)
						list.Add(field);
				}
				fields = list.ToArray();
				s_engineFields[type] = fields;
			}
			return fields;
		}

		/// <summary>The fields the engine serializes: public or [SerializeField], not static, const, readonly or [NonSerialized].</summary>
		static FieldInfo[] SerializedFields(Type type)
		{
			FieldInfo[] fields;
			if(!s_serializedFields.TryGetValue(type, out fields))
			{
				List<FieldInfo> list = new List<FieldInfo>();
				foreach(FieldInfo field in type.GetFields(DeclaredInstance))
				{
					if(field.IsInitOnly || field.IsNotSerialized)
						continue;
					if(!field.IsPublic && !field.IsDefined(typeof(SerializeField), true))
						continue;
					if(IsSerializableType(field.FieldType))
						list.Add(field);
				}
				fields = list.ToArray();
				s_serializedFields[type] = fields;
			}
			return fields;
		}

		static bool IsSerializableType(Type type)
		{
			if(type.IsArray)
				return type.GetArrayRank() == 1 && IsSerializableElement(type.GetElementType());
			if(type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
				return IsSerializableElement(type.GetGenericArguments()[0]);
			return IsSerializableElement(type);
		}

		static bool IsSerializableElement(Type type)
		{
			// IsPrimitive also admits IntPtr and UIntPtr, and decimal is accepted by name; Unity's
			// serializer copies neither decimal nor IntPtr fields, so Instantiate there leaves
			// them uncopied.
			if(type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal))
				return true;
			if(typeof(Object).IsAssignableFrom(type))
				return true;
			if(type.Namespace == "UnityEngine" && type.Assembly == typeof(Object).Assembly)
				return type.IsValueType || type == typeof(AnimationCurve);
			if(type.IsAbstract || type.IsInterface || type.IsGenericType || typeof(Delegate).IsAssignableFrom(type))
				return false;
			// The engine serializes the game's own [Serializable] types, not the class library's.
			if(type.Namespace != null && type.Namespace.StartsWith("System"))
				return false;
			return (type.Attributes & TypeAttributes.Serializable) != 0;
		}

		/// <summary>An engine field value: references into the clone remapped, the rest shared.</summary>
		static object Remap(object value, Dictionary<Object, Object> map)
		{
			Object reference = value as Object;
			Object mapped;
			if((object)reference != null && map.TryGetValue(reference, out mapped))
				return mapped;
			return value;
		}

		/// <summary>Nesting depth of [Serializable] classes the engine follows.</summary>
		const int MaxDepth = 7;

		/// <summary>A serialized value copied the way the engine does it (null strings, arrays, lists and classes come out empty).</summary>
		static object CopyValue(object value, Type type, Dictionary<Object, Object> map, int depth)
		{
			if(typeof(Object).IsAssignableFrom(type))
				return Remap(value, map);
			if(type == typeof(string))
				return value ?? "";
			if(type.IsPrimitive || type.IsEnum || type == typeof(decimal))
				return value;
			if(type.IsArray)
			{
				Type element = type.GetElementType();
				Array source = value as Array ?? Array.CreateInstance(element, 0);
				Array copy = Array.CreateInstance(element, source.Length);
				for(int i = 0; i < source.Length; ++i)
					copy.SetValue(CopyValue(source.GetValue(i), element, map, depth + 1), i);
				return copy;
			}
			if(type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				Type element = type.GetGenericArguments()[0];
				IList copy = (IList)Activator.CreateInstance(type);
				if(value != null)
				{
					foreach(object item in (IList)value)
						copy.Add(CopyValue(item, element, map, depth + 1));
				}
				return copy;
			}
			if(type == typeof(AnimationCurve))
				return value == null ? new AnimationCurve() : new AnimationCurve(((AnimationCurve)value).keys);
			if(type.Namespace == "UnityEngine" && type.IsValueType)
				return value;
			// A [Serializable] class or struct: a new instance (initializers run) with the serialized fields copied.
			if(depth > MaxDepth)
				return value == null || type.IsValueType ? value : null;
			object result = NewInstance(type);
			if(value == null)
				return result;
			for(Type t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
			{
				foreach(FieldInfo field in SerializedFields(t))
					field.SetValue(result, CopyValue(field.GetValue(value), field.FieldType, map, depth + 1));
			}
			return result;
		}

		static object NewInstance(Type type)
		{
			if(type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
				return Activator.CreateInstance(type, true);
			return RuntimeHelpers.GetUninitializedObject(type);
		}
		#endregion

		sealed class ReferenceComparer : IEqualityComparer<Object>
		{
			public static readonly ReferenceComparer Instance = new ReferenceComparer();

			public bool Equals(Object x, Object y)
			{
				return ReferenceEquals(x, y);
			}

			public int GetHashCode(Object obj)
			{
				return RuntimeHelpers.GetHashCode(obj);
			}
		}
	}
}
