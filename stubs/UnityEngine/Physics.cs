/*
 * Stand-in for the colliders and layers of the Unity 4 engine (UnityEngine): Collider with
 * BoxCollider, SphereCollider and CapsuleCollider shapes placed by their transform, Collider.Raycast
 * against one collider, LayerMask with a fixed layer table, Physics.IgnoreLayerCollision (the layer
 * collision matrix), and the trigger pass: at each fixed step, each pair of enabled colliders on
 * active objects, at least one a trigger, at least one with an attached Rigidbody (on its object
 * or an ancestor) and not both on the same one, on layers that collide, whose shapes start to
 * overlap sends OnTriggerEnter(other) to the behaviours of both objects.
 */
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Collider : Component
	{
		bool _enabled = true;
		bool _isTrigger;

		public bool enabled
		{
			get { return _enabled; }
			set { _enabled = value; }
		}

		public bool isTrigger
		{
			get { return _isTrigger; }
			set { _isTrigger = value; }
		}

		/// <summary>The world-space box around the shape.</summary>
		public Bounds bounds
		{
			get
			{
				Vector3 min, max;
				Shape().GetAabb(out min, out max);
				Bounds result = new Bounds();
				result.SetMinMax(min, max);
				return result;
			}
		}

		internal virtual WorldShape Shape()
		{
			return WorldShape.Sphere(transform.position, 0f);
		}

		public bool Raycast(Ray ray, out RaycastHit hitInfo, float distance)
		{
			hitInfo = new RaycastHit();
			if(!_enabled || !gameObject.activeInHierarchy)
				return false;
			float t;
			Vector3 normal;
			if(!Shape().Raycast(ray.origin, ray.direction, out t, out normal) || t > distance)
				return false;
			hitInfo.point = ray.origin + ray.direction * t;
			hitInfo.normal = normal;
			hitInfo.distance = t;
			hitInfo.collider = this;
			return true;
		}
	}

	public sealed class BoxCollider : Collider
	{
		Vector3 _center = Vector3.zero;
		Vector3 _size = Vector3.one;

		public Vector3 center
		{
			get { return _center; }
			set { _center = value; }
		}

		public Vector3 size
		{
			get { return _size; }
			set { _size = value; }
		}

		internal override WorldShape Shape()
		{
			Transform t = transform;
			Vector3 scale = t.lossyScale;
			Vector3 half = new Vector3(Math.Abs(_size.x * scale.x), Math.Abs(_size.y * scale.y), Math.Abs(_size.z * scale.z)) * 0.5f;
			return WorldShape.Box(t.TransformPoint(_center), t.rotation, half);
		}
	}

	public sealed class SphereCollider : Collider
	{
		Vector3 _center = Vector3.zero;
		float _radius = 0.5f;

		public Vector3 center
		{
			get { return _center; }
			set { _center = value; }
		}

		public float radius
		{
			get { return _radius; }
			set { _radius = value; }
		}

		internal override WorldShape Shape()
		{
			Transform t = transform;
			Vector3 scale = t.lossyScale;
			float factor = Math.Max(Math.Abs(scale.x), Math.Max(Math.Abs(scale.y), Math.Abs(scale.z)));
			return WorldShape.Sphere(t.TransformPoint(_center), Math.Abs(_radius) * factor);
		}
	}

	public sealed class CapsuleCollider : Collider
	{
		Vector3 _center = Vector3.zero;
		float _radius = 0.5f;
		float _height = 2f;
		int _direction = 1;

		public Vector3 center
		{
			get { return _center; }
			set { _center = value; }
		}

		public float radius
		{
			get { return _radius; }
			set { _radius = value; }
		}

		public float height
		{
			get { return _height; }
			set { _height = value; }
		}

		/// <summary>The axis of the capsule: 0 = X, 1 = Y, 2 = Z.</summary>
		public int direction
		{
			get { return _direction; }
			set { _direction = value; }
		}

		internal override WorldShape Shape()
		{
			Transform t = transform;
			Vector3 scale = t.lossyScale;
			float[] s = { Math.Abs(scale.x), Math.Abs(scale.y), Math.Abs(scale.z) };
			int axis = Mathf.Clamp(_direction, 0, 2);
			float radius = Math.Abs(_radius) * Math.Max(s[(axis + 1) % 3], s[(axis + 2) % 3]);
			float halfSegment = Math.Max(0f, Math.Abs(_height) * s[axis] * 0.5f - radius);
			Vector3 localAxis = axis == 0 ? Vector3.right : axis == 1 ? Vector3.up : Vector3.forward;
			Vector3 worldAxis = t.rotation * localAxis;
			Vector3 center = t.TransformPoint(_center);
			return WorldShape.Capsule(center - worldAxis * halfSegment, center + worldAxis * halfSegment, radius);
		}
	}

	/// <summary>A collider's shape in world space: an oriented box, or a capsule (a sphere when both ends meet).</summary>
	internal struct WorldShape
	{
		public bool IsBox;
		public Vector3 Center;
		public Vector3 AxisX, AxisY, AxisZ;
		public Vector3 Half;
		public Vector3 A, B;
		public float Radius;

		public static WorldShape Box(Vector3 center, Quaternion rotation, Vector3 half)
		{
			return new WorldShape
			{
				IsBox = true,
				Center = center,
				AxisX = rotation * Vector3.right,
				AxisY = rotation * Vector3.up,
				AxisZ = rotation * Vector3.forward,
				Half = half,
			};
		}

		public static WorldShape Sphere(Vector3 center, float radius)
		{
			return Capsule(center, center, radius);
		}

		public static WorldShape Capsule(Vector3 a, Vector3 b, float radius)
		{
			return new WorldShape { A = a, B = b, Radius = radius, Center = (a + b) * 0.5f };
		}

		Vector3 Axis(int i)
		{
			return i == 0 ? AxisX : i == 1 ? AxisY : AxisZ;
		}

		static float Component(Vector3 v, int i)
		{
			return i == 0 ? v.x : i == 1 ? v.y : v.z;
		}

		public void GetAabb(out Vector3 min, out Vector3 max)
		{
			if(IsBox)
			{
				Vector3 extent = Vector3.zero;
				for(int i = 0; i < 3; ++i)
				{
					Vector3 axis = Axis(i) * Component(Half, i);
					extent += new Vector3(Math.Abs(axis.x), Math.Abs(axis.y), Math.Abs(axis.z));
				}
				min = Center - extent;
				max = Center + extent;
				return;
			}
			Vector3 r = new Vector3(Radius, Radius, Radius);
			min = Vector3.Min(A, B) - r;
			max = Vector3.Max(A, B) + r;
		}

		#region Overlap
		public static bool Overlap(WorldShape s1, WorldShape s2)
		{
			if(s1.IsBox && s2.IsBox)
				return BoxBox(s1, s2);
			if(s1.IsBox)
				return CapsuleBox(s2, s1);
			if(s2.IsBox)
				return CapsuleBox(s1, s2);
			float reach = s1.Radius + s2.Radius;
			return MinOnSegment(s1.A, s1.B, p => DistanceToSegment(p, s2.A, s2.B)) <= reach;
		}

		static bool CapsuleBox(WorldShape capsule, WorldShape box)
		{
			return MinOnSegment(capsule.A, capsule.B, p => box.DistanceToBox(p)) <= capsule.Radius;
		}

		/// <summary>The least value of a convex function along a segment (ternary search).</summary>
		static float MinOnSegment(Vector3 a, Vector3 b, Func<Vector3, float> f)
		{
			if((b - a).sqrMagnitude < 1e-12f)
				return f(a);
			float lo = 0f, hi = 1f;
			for(int i = 0; i < 60; ++i)
			{
				float m1 = lo + (hi - lo) / 3f;
				float m2 = hi - (hi - lo) / 3f;
				if(f(a + (b - a) * m1) <= f(a + (b - a) * m2))
					hi = m2;
				else
					lo = m1;
			}
			return f(a + (b - a) * ((lo + hi) * 0.5f));
		}

		static float DistanceToSegment(Vector3 p, Vector3 a, Vector3 b)
		{
			Vector3 ab = b - a;
			float lengthSquared = ab.sqrMagnitude;
			float t = lengthSquared < 1e-12f ? 0f : Mathf.Clamp01(Vector3.Dot(p - a, ab) / lengthSquared);
			return (p - (a + ab * t)).magnitude;
		}

		float DistanceToBox(Vector3 p)
		{
			Vector3 d = p - Center;
			float sum = 0f;
			for(int i = 0; i < 3; ++i)
			{
				float local = Vector3.Dot(d, Axis(i));
				float half = Component(Half, i);
				float outside = Math.Abs(local) - half;
				if(outside > 0f)
					sum += outside * outside;
			}
			return (float)Math.Sqrt(sum);
		}

		/// <summary>Separating-axis test of two oriented boxes.</summary>
		static bool BoxBox(WorldShape a, WorldShape b)
		{
			float[,] r = new float[3, 3];
			float[,] absR = new float[3, 3];
			for(int i = 0; i < 3; ++i)
			{
				for(int j = 0; j < 3; ++j)
				{
					r[i, j] = Vector3.Dot(a.Axis(i), b.Axis(j));
					absR[i, j] = Math.Abs(r[i, j]) + 1e-6f;
				}
			}
			Vector3 d = b.Center - a.Center;
			float[] t = { Vector3.Dot(d, a.AxisX), Vector3.Dot(d, a.AxisY), Vector3.Dot(d, a.AxisZ) };
			float[] ea = { a.Half.x, a.Half.y, a.Half.z };
			float[] eb = { b.Half.x, b.Half.y, b.Half.z };
			for(int i = 0; i < 3; ++i)
			{
				float rb = eb[0] * absR[i, 0] + eb[1] * absR[i, 1] + eb[2] * absR[i, 2];
				if(Math.Abs(t[i]) > ea[i] + rb)
					return false;
			}
			for(int j = 0; j < 3; ++j)
			{
				float ra = ea[0] * absR[0, j] + ea[1] * absR[1, j] + ea[2] * absR[2, j];
				float tj = t[0] * r[0, j] + t[1] * r[1, j] + t[2] * r[2, j];
				if(Math.Abs(tj) > ra + eb[j])
					return false;
			}
			for(int i = 0; i < 3; ++i)
			{
				int i1 = (i + 1) % 3, i2 = (i + 2) % 3;
				for(int j = 0; j < 3; ++j)
				{
					int j1 = (j + 1) % 3, j2 = (j + 2) % 3;
					float ra = ea[i1] * absR[i2, j] + ea[i2] * absR[i1, j];
					float rb = eb[j1] * absR[i, j2] + eb[j2] * absR[i, j1];
					float tij = t[i2] * r[i1, j] - t[i1] * r[i2, j];
					if(Math.Abs(tij) > ra + rb)
						return false;
				}
			}
			return true;
		}
		#endregion

		#region Raycast
		/// <summary>The first hit of a ray (unit direction) from outside the shape.</summary>
		public bool Raycast(Vector3 origin, Vector3 direction, out float distance, out Vector3 normal)
		{
			return IsBox ? RaycastBox(origin, direction, out distance, out normal) : RaycastCapsule(origin, direction, out distance, out normal);
		}

		bool RaycastBox(Vector3 origin, Vector3 direction, out float distance, out Vector3 normal)
		{
			distance = 0f;
			normal = Vector3.zero;
			float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
			int hitAxis = 0;
			float hitSign = 1f;
			Vector3 d = origin - Center;
			for(int i = 0; i < 3; ++i)
			{
				Vector3 axis = Axis(i);
				float o = Vector3.Dot(d, axis);
				float v = Vector3.Dot(direction, axis);
				float half = Component(Half, i);
				if(Math.Abs(v) < 1e-9f)
				{
					if(Math.Abs(o) > half)
						return false;
					continue;
				}
				float t1 = (-half - o) / v, t2 = (half - o) / v;
				float sign = -1f;
				if(t1 > t2)
				{
					float swap = t1;
					t1 = t2;
					t2 = swap;
					sign = 1f;
				}
				if(t1 > tMin)
				{
					tMin = t1;
					hitAxis = i;
					hitSign = sign;
				}
				tMax = Math.Min(tMax, t2);
				if(tMin > tMax)
					return false;
			}
			if(tMin < 0f)
				return false;
			distance = tMin;
			normal = Axis(hitAxis) * hitSign;
			return true;
		}

		bool RaycastCapsule(Vector3 origin, Vector3 direction, out float distance, out Vector3 normal)
		{
			distance = float.PositiveInfinity;
			normal = Vector3.zero;
			if(DistanceToSegment(origin, A, B) <= Radius)
				return false;
			float t;
			if(RaySphere(origin, direction, A, out t) && t < distance)
				distance = t;
			if(RaySphere(origin, direction, B, out t) && t < distance)
				distance = t;
			Vector3 axis = B - A;
			float length = axis.magnitude;
			if(length > 1e-6f)
			{
				axis /= length;
				Vector3 m = origin - A;
				Vector3 dPerp = direction - axis * Vector3.Dot(direction, axis);
				Vector3 mPerp = m - axis * Vector3.Dot(m, axis);
				float qa = dPerp.sqrMagnitude, qb = 2f * Vector3.Dot(dPerp, mPerp), qc = mPerp.sqrMagnitude - Radius * Radius;
				float disc = qb * qb - 4f * qa * qc;
				if(qa > 1e-12f && disc >= 0f)
				{
					t = (-qb - (float)Math.Sqrt(disc)) / (2f * qa);
					float along = Vector3.Dot(m + direction * t, axis);
					if(t >= 0f && along >= 0f && along <= length && t < distance)
						distance = t;
				}
			}
			if(float.IsPositiveInfinity(distance))
				return false;
			Vector3 point = origin + direction * distance;
			Vector3 onAxis = A;
			Vector3 ab = B - A;
			if(ab.sqrMagnitude > 1e-12f)
				onAxis = A + ab * Mathf.Clamp01(Vector3.Dot(point - A, ab) / ab.sqrMagnitude);
			normal = (point - onAxis).normalized;
			return true;
		}

		bool RaySphere(Vector3 origin, Vector3 direction, Vector3 center, out float t)
		{
			Vector3 m = origin - center;
			float b = Vector3.Dot(m, direction);
			float c = m.sqrMagnitude - Radius * Radius;
			float disc = b * b - c;
			t = 0f;
			if(disc < 0f)
				return false;
			t = -b - (float)Math.Sqrt(disc);
			return t >= 0f;
		}
		#endregion
	}

	public struct LayerMask
	{
		/// <summary>
		/// The layer names are a fixed table here, unlike Unity, which reads them from the
		/// project's tag and layer settings.
		/// </summary>
		static readonly string[] s_names = BuildNames();

		static string[] BuildNames()
		{
			string[] names = new string[32];
			names[0] = "Default";
			names[1] = "TransparentFX";
			names[2] = "Ignore Raycast";
			names[4] = "Water";
			names[5] = "UI";
			names[8] = "MainCharacter";
			names[9] = "Surf";
			names[10] = "BossFish";
			names[11] = "MagneticField";
			names[12] = "PickUpSensor";
			return names;
		}

		int m_Mask;

		public int value
		{
			get { return m_Mask; }
			set { m_Mask = value; }
		}

		public static implicit operator int(LayerMask mask)
		{
			return mask.m_Mask;
		}

		public static implicit operator LayerMask(int intVal)
		{
			LayerMask mask;
			mask.m_Mask = intVal;
			return mask;
		}

		/// <summary>The layer of that name, or -1.</summary>
		public static int NameToLayer(string layerName)
		{
			return Array.IndexOf(s_names, layerName);
		}
	}

	public static class Physics
	{
		/// <summary>
		/// Here the matrix only filters the trigger pass, since this stub resolves no solid
		/// collisions, unlike Unity, where ignored layers also let solid colliders pass through
		/// each other.
		/// </summary>
		public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
		{
			Triggers.IgnoreLayers(layer1, layer2, ignore);
			Triggers.IgnoreLayers(layer2, layer1, ignore);
		}
	}

	/// <summary>The trigger pass run at each fixed step.</summary>
	internal static class Triggers
	{
		static HashSet<long> s_overlapping = new HashSet<long>();
		/// <summary>Per layer, the mask of the layers its colliders ignore.</summary>
		static readonly int[] s_ignoredLayers = new int[32];

		internal static void Reset()
		{
			s_overlapping.Clear();
			Array.Clear(s_ignoredLayers, 0, s_ignoredLayers.Length);
		}

		internal static void IgnoreLayers(int layer, int other, bool ignore)
		{
			if(ignore)
				s_ignoredLayers[layer] |= 1 << other;
			else
				s_ignoredLayers[layer] &= ~(1 << other);
		}

		/// <summary>The nearest Rigidbody on the collider's object or its ancestors, or null.</summary>
		static Rigidbody AttachedRigidbody(Collider collider)
		{
			for(Transform t = collider._gameObject._transform; (object)t != null; t = t._parent)
			{
				Rigidbody body = t.GetComponent<Rigidbody>();
				if((object)body != null && !body._destroyed)
					return body;
			}
			return null;
		}

		/// <summary>
		/// Only OnTriggerEnter is sent; unlike Unity, no OnTriggerStay or OnTriggerExit follows
		/// while a pair keeps overlapping or separates, though s_overlapping still tracks which
		/// pairs overlap.
		/// </summary>
		internal static void Step()
		{
			List<Collider> colliders = new List<Collider>();
			foreach(Component component in World.EngineComponents)
			{
				Collider collider = component as Collider;
				if((object)collider != null && !collider._destroyed && collider.enabled && collider._gameObject.activeInHierarchy)
					colliders.Add(collider);
			}
			int count = colliders.Count;
			WorldShape[] shapes = new WorldShape[count];
			Vector3[] mins = new Vector3[count], maxs = new Vector3[count];
			Rigidbody[] bodies = new Rigidbody[count];
			for(int i = 0; i < count; ++i)
			{
				bodies[i] = AttachedRigidbody(colliders[i]);
				shapes[i] = colliders[i].Shape();
				shapes[i].GetAabb(out mins[i], out maxs[i]);
			}
			HashSet<long> overlapping = new HashSet<long>();
			List<KeyValuePair<Collider, Collider>> entered = new List<KeyValuePair<Collider, Collider>>();
			for(int i = 0; i < count; ++i)
			{
				for(int j = i + 1; j < count; ++j)
				{
					Collider a = colliders[i], b = colliders[j];
					if(!a.isTrigger && !b.isTrigger || (object)a._gameObject == b._gameObject)
						continue;
					if((object)bodies[i] == null ? (object)bodies[j] == null : (object)bodies[i] == bodies[j])
						continue;
					if((s_ignoredLayers[a._gameObject.layer] & (1 << b._gameObject.layer)) != 0)
						continue;
					if(mins[i].x > maxs[j].x || mins[j].x > maxs[i].x || mins[i].y > maxs[j].y || mins[j].y > maxs[i].y || mins[i].z > maxs[j].z || mins[j].z > maxs[i].z)
						continue;
					if(!WorldShape.Overlap(shapes[i], shapes[j]))
						continue;
					long key = PairKey(a, b);
					overlapping.Add(key);
					if(!s_overlapping.Contains(key))
						entered.Add(new KeyValuePair<Collider, Collider>(a, b));
				}
			}
			s_overlapping = overlapping;
			foreach(KeyValuePair<Collider, Collider> pair in entered)
			{
				Send(pair.Key, pair.Value);
				Send(pair.Value, pair.Key);
			}
		}

		static long PairKey(Collider a, Collider b)
		{
			long x = a.GetInstanceID(), y = b.GetInstanceID();
			return x < y ? (x << 32) | (uint)y : (y << 32) | (uint)x;
		}

		/// <summary>OnTriggerEnter(other) to every behaviour of the collider's object, disabled ones included.</summary>
		static void Send(Collider receiver, Collider other)
		{
			if(receiver._destroyed || !receiver._gameObject.activeInHierarchy)
				return;
			foreach(Component component in receiver._gameObject._components.ToArray())
			{
				MonoBehaviour behaviour = component as MonoBehaviour;
				if((object)behaviour != null && !behaviour._destroyed)
					Messages.Call(behaviour, "OnTriggerEnter", other);
			}
		}
	}
}
