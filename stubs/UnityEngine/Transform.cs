/*
 * Stand-in for UnityEngine.Transform of the Unity 4 engine: an ordered tree of local TRS poses; the
 * world pose is the parent chain applied to the local one. The parent setter keeps the world pose
 * and (de)activates the object when the new parent's active state differs. foreach gives the
 * direct children.
 */
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		#region Fields
		internal Transform _parent;
		internal readonly List<Transform> _children = new List<Transform>();
		Vector3 _localPosition = Vector3.zero;
		Quaternion _localRotation = Quaternion.identity;
		Vector3 _localScale = Vector3.one;
		#endregion

		internal Transform()
		{
		}

		#region Local pose
		public Vector3 localPosition
		{
			get { return _localPosition; }
			set { _localPosition = value; }
		}

		public Quaternion localRotation
		{
			get { return _localRotation; }
			set { _localRotation = value; }
		}

		public Vector3 localScale
		{
			get { return _localScale; }
			set { _localScale = value; }
		}
		#endregion

		#region World pose
		public Vector3 position
		{
			get { return (object)_parent == null ? _localPosition : _parent.TransformPoint(_localPosition); }
			set { _localPosition = (object)_parent == null ? value : _parent.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return (object)_parent == null ? _localRotation : _parent.rotation * _localRotation; }
			set { _localRotation = (object)_parent == null ? value : Quaternion.Inverse(_parent.rotation) * value; }
		}

		public Vector3 eulerAngles
		{
			get { return rotation.eulerAngles; }
			set { rotation = Quaternion.Euler(value); }
		}

		/// <summary>
		/// The scales along the parent chain are multiplied axis by axis and rotation is ignored.
		/// Under a rotated parent with non-uniform scale the result can differ from Unity, which
		/// derives lossyScale from the world matrix. SetParent also reads this value to keep the
		/// scale when the world pose stays.
		/// </summary>
		public Vector3 lossyScale
		{
			get
			{
				Vector3 scale = _localScale;
				for(Transform t = _parent; (object)t != null; t = t._parent)
					scale = Multiply(scale, t._localScale);
				return scale;
			}
		}

		public Vector3 forward
		{
			get { return rotation * Vector3.forward; }
			set { rotation = Quaternion.LookRotation(value); }
		}

		public Vector3 right
		{
			get { return rotation * Vector3.right; }
		}

		public Vector3 up
		{
			get { return rotation * Vector3.up; }
		}

		public Matrix4x4 localToWorldMatrix
		{
			get
			{
				Matrix4x4 local = Matrix4x4.TRS(_localPosition, _localRotation, _localScale);
				return (object)_parent == null ? local : _parent.localToWorldMatrix * local;
			}
		}

		public Matrix4x4 worldToLocalMatrix
		{
			get { return localToWorldMatrix.inverse; }
		}
		#endregion

		#region Conversions
		Vector3 LocalToParent(Vector3 point)
		{
			return _localPosition + _localRotation * Multiply(point, _localScale);
		}

		Vector3 ParentToLocal(Vector3 point)
		{
			return Divide(Quaternion.Inverse(_localRotation) * (point - _localPosition), _localScale);
		}

		public Vector3 TransformPoint(Vector3 position)
		{
			for(Transform t = this; (object)t != null; t = t._parent)
				position = t.LocalToParent(position);
			return position;
		}

		public Vector3 TransformPoint(float x, float y, float z)
		{
			return TransformPoint(new Vector3(x, y, z));
		}

		public Vector3 InverseTransformPoint(Vector3 position)
		{
			if((object)_parent != null)
				position = _parent.InverseTransformPoint(position);
			return ParentToLocal(position);
		}

		public Vector3 InverseTransformPoint(float x, float y, float z)
		{
			return InverseTransformPoint(new Vector3(x, y, z));
		}

		public Vector3 TransformDirection(Vector3 direction)
		{
			return rotation * direction;
		}

		public Vector3 TransformDirection(float x, float y, float z)
		{
			return TransformDirection(new Vector3(x, y, z));
		}

		public Vector3 InverseTransformDirection(Vector3 direction)
		{
			return Quaternion.Inverse(rotation) * direction;
		}

		public Vector3 InverseTransformDirection(float x, float y, float z)
		{
			return InverseTransformDirection(new Vector3(x, y, z));
		}

		static Vector3 Multiply(Vector3 a, Vector3 b)
		{
			return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
		}

		static Vector3 Divide(Vector3 a, Vector3 b)
		{
			return new Vector3(b.x != 0f ? a.x / b.x : 0f, b.y != 0f ? a.y / b.y : 0f, b.z != 0f ? a.z / b.z : 0f);
		}
		#endregion

		#region Moves
		public void Translate(Vector3 translation)
		{
			position += TransformDirection(translation);
		}

		public void Translate(float x, float y, float z)
		{
			Translate(new Vector3(x, y, z));
		}

		public void Rotate(Vector3 eulerAngles)
		{
			_localRotation = _localRotation * Quaternion.Euler(eulerAngles);
		}

		public void Rotate(float xAngle, float yAngle, float zAngle)
		{
			Rotate(new Vector3(xAngle, yAngle, zAngle));
		}

		public void Rotate(Vector3 axis, float angle)
		{
			_localRotation = _localRotation * Quaternion.AngleAxis(angle, axis);
		}

		public void LookAt(Vector3 worldPosition)
		{
			LookAt(worldPosition, Vector3.up);
		}

		public void LookAt(Vector3 worldPosition, Vector3 worldUp)
		{
			Vector3 direction = worldPosition - position;
			if(direction.sqrMagnitude > 0f)
				rotation = Quaternion.LookRotation(direction, worldUp);
		}

		public void LookAt(Transform target)
		{
			if((object)target != null)
				LookAt(target.position, Vector3.up);
		}
		#endregion

		#region Hierarchy
		public Transform parent
		{
			get { return _parent; }
			set { SetParent(value, true); }
		}

		public void SetParent(Transform parent)
		{
			SetParent(parent, true);
		}

		public void SetParent(Transform parent, bool worldPositionStays)
		{
			if((object)parent == (object)_parent)
				return;
			for(Transform t = parent; (object)t != null; t = t._parent)
			{
				if((object)t == this)
				{
					Debug.LogError("[Transform] " + name + " cannot become a child of its own descendant " + parent.name);
					return;
				}
			}
			Vector3 worldPosition = position;
			Quaternion worldRotation = rotation;
			Vector3 worldScale = lossyScale;
			bool wasActive = _gameObject.activeInHierarchy;
			if((object)_parent != null)
				_parent._children.Remove(this);
			_parent = parent;
			if((object)parent != null)
				parent._children.Add(this);
			if(worldPositionStays)
			{
				position = worldPosition;
				rotation = worldRotation;
				_localScale = (object)parent == null ? worldScale : Divide(worldScale, parent.lossyScale);
			}
			bool isActive = _gameObject.activeInHierarchy;
			if(wasActive != isActive)
				World.HierarchyActiveChanged(_gameObject, isActive);
		}

		/// <summary>Links a clone under its parent without touching poses or activation.</summary>
		internal void LinkParent(Transform parent)
		{
			_parent = parent;
			parent._children.Add(this);
		}

		/// <summary>Removes this transform from its parent, for destruction.</summary>
		internal void Unlink()
		{
			if((object)_parent != null)
				_parent._children.Remove(this);
			_parent = null;
		}

		public Transform root
		{
			get
			{
				Transform t = this;
				while((object)t._parent != null)
					t = t._parent;
				return t;
			}
		}

		public bool IsChildOf(Transform parent)
		{
			for(Transform t = this; (object)t != null; t = t._parent)
			{
				if((object)t == (object)parent)
					return true;
			}
			return false;
		}

		/// <summary>A child by name, or by a path of names separated by '/', inactive ones included.</summary>
		public Transform Find(string name)
		{
			Transform current = this;
			foreach(string part in name.Split('/'))
			{
				if(part.Length == 0)
					continue;
				Transform next = null;
				foreach(Transform child in current._children)
				{
					if(child.name == part)
					{
						next = child;
						break;
					}
				}
				if((object)next == null)
					return null;
				current = next;
			}
			return current;
		}

		public IEnumerator GetEnumerator()
		{
			return _children.ToArray().GetEnumerator();
		}
		#endregion
	}
}
