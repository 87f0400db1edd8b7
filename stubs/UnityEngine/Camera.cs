/*
 * Stand-in for UnityEngine.Camera of the Unity 4 engine: a holder of its settings with a simple
 * pinhole (or orthographic) projection for the screen/viewport/world conversions, over the
 * camera's pixel rectangle on the fixed-size Screen. Camera.main is the first enabled camera
 * tagged "MainCamera" on an active object, else the first enabled one.
 */
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Camera : Behaviour
	{
		#region Settings
		float _aspect = -1f;

		public float fieldOfView { get; set; } = 60f;

		public float nearClipPlane { get; set; } = 0.3f;

		public bool orthographic { get; set; }

		public float orthographicSize { get; set; } = 5f;

		public float depth { get; set; }

		public int cullingMask { get; set; } = -1;

		public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);

		/// <summary>The viewport rectangle, in 0..1 of the screen.</summary>
		public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);

		public Rect pixelRect
		{
			get
			{
				Rect r = rect;
				return new Rect(r.x * Screen.width, r.y * Screen.height, r.width * Screen.width, r.height * Screen.height);
			}
		}

		public float pixelWidth
		{
			get { return pixelRect.width; }
		}

		public float pixelHeight
		{
			get { return pixelRect.height; }
		}

		/// <summary>Width over height of the pixel rectangle unless set.</summary>
		public float aspect
		{
			get { return _aspect > 0f ? _aspect : (pixelHeight > 0f ? pixelWidth / pixelHeight : 1f); }
			set { _aspect = value; }
		}
		#endregion

		#region Cameras
		static IEnumerable<Camera> Enabled()
		{
			foreach(Component component in World.EngineComponents.ToArray())
			{
				Camera camera = component as Camera;
				if((object)camera != null && !camera._destroyed && camera._enabledSent)
					yield return camera;
			}
		}

		public static Camera main
		{
			get
			{
				Camera first = null;
				foreach(Camera camera in Enabled())
				{
					if(camera.gameObject.CompareTag("MainCamera"))
						return camera;
					if((object)first == null)
						first = camera;
				}
				return first;
			}
		}

		public static Camera[] allCameras
		{
			get { return new List<Camera>(Enabled()).ToArray(); }
		}
		#endregion

		#region Projection
		/// <summary>Half the view's width and height at distance 1 (perspective) or in world units (orthographic).</summary>
		Vector2 HalfExtents(float distance)
		{
			float halfHeight = orthographic ? orthographicSize : (float)Math.Tan(fieldOfView * 0.5f * Math.PI / 180.0) * distance;
			return new Vector2(halfHeight * aspect, halfHeight);
		}

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			Vector2 half = HalfExtents(position.z);
			Vector3 local = new Vector3((position.x * 2f - 1f) * half.x, (position.y * 2f - 1f) * half.y, position.z);
			return transform.position + transform.rotation * local;
		}

		public Vector3 ScreenToViewportPoint(Vector3 position)
		{
			Rect r = pixelRect;
			return new Vector3(r.width != 0f ? (position.x - r.x) / r.width : 0f, r.height != 0f ? (position.y - r.y) / r.height : 0f, position.z);
		}

		public Ray ViewportPointToRay(Vector3 position)
		{
			Vector3 near = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
			Vector3 direction = orthographic ? transform.forward : near - transform.position;
			return new Ray(near, direction);
		}

		public Ray ScreenPointToRay(Vector3 position)
		{
			return ViewportPointToRay(ScreenToViewportPoint(position));
		}
		#endregion
	}
}
