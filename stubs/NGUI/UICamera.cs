// Stands in for NGUI 3.x UICamera: turns the mouse pointer into OnHover/OnPress/OnClick messages on the object under it.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Placed on the UI camera. The first enabled UICamera reads the pointer each frame: the object
/// whose enabled collider is under it becomes hoveredObject (OnHover false/true on a change), a
/// press sends OnPress(true), a release OnPress(false) and then OnClick() when still over the
/// pressed object. All messages go through SendMessage (DontRequireReceiver) to active objects.
/// </summary>
public class UICamera : MonoBehaviour
{
	#region Statics
	/// <summary>Enabled UI cameras, the first one handles the events.</summary>
	public static List<UICamera> list = new List<UICamera>();

	/// <summary>Object under the pointer, or null.</summary>
	public static GameObject hoveredObject;

	/// <summary>Pointer position in pixels at the last event update.</summary>
	public static Vector2 lastTouchPosition = Vector2.zero;

	/// <summary>UICamera and Camera sending the current event.</summary>
	public static UICamera current = null;
	public static Camera currentCamera = null;

	static GameObject mSelected;
	static GameObject mPressed;
	static Vector2 mLastPointer = new Vector2(float.NaN, float.NaN);
	#endregion

	#region Inspector fields
	/// <summary>Layers whose colliders receive events.</summary>
	public LayerMask eventReceiverMask = -1;

	/// <summary>Ray length used when picking.</summary>
	public float rangeDistance = -1f;

	public bool useMouse = true;
	#endregion

	#region Properties
	public Camera cachedCamera
	{
		get { return camera; }
	}

	/// <summary>The camera that handles the events this frame.</summary>
	public static UICamera eventHandler
	{
		get { return list.Count > 0 ? list[0] : null; }
	}

	/// <summary>Current selection (keyboard focus); a change sends OnSelect(false) then OnSelect(true).</summary>
	public static GameObject selectedObject
	{
		get { return mSelected; }
		set
		{
			if (mSelected == value)
			{
				return;
			}
			GameObject before = mSelected;
			mSelected = value;
			Notify(before, "OnSelect", false);
			Notify(mSelected, "OnSelect", true);
		}
	}
	#endregion

	#region Lifecycle
	protected virtual void OnEnable()
	{
		if (!list.Contains(this))
		{
			list.Add(this);
		}
	}

	protected virtual void OnDisable()
	{
		list.Remove(this);
	}

	protected virtual void Update()
	{
		if (eventHandler != this || !useMouse)
		{
			return;
		}
		current = this;
		currentCamera = cachedCamera;

		Vector3 mouse = Input.mousePosition;
		Vector2 pointer = new Vector2(mouse.x, mouse.y);
		bool down = Input.GetMouseButtonDown(0);
		bool up = Input.GetMouseButtonUp(0);
		lastTouchPosition = pointer;

		// Pick again only when something may have changed: the pointer moved, a button changed or
		// the hovered object went away.
		bool moved = pointer.x != mLastPointer.x || pointer.y != mLastPointer.y;
		mLastPointer = pointer;
		if (moved || down || up || (hoveredObject != null && !hoveredObject.activeInHierarchy) || ((object)hoveredObject != null && hoveredObject == null))
		{
			SetHovered(Raycast(mouse));
		}

		if (down)
		{
			mPressed = hoveredObject;
			Notify(mPressed, "OnPress", true);
			selectedObject = mPressed;
		}
		if (up)
		{
			GameObject pressed = mPressed;
			mPressed = null;
			Notify(pressed, "OnPress", false);
			if (pressed != null && pressed == hoveredObject)
			{
				Notify(pressed, "OnClick", null);
			}
		}

		current = null;
		currentCamera = null;
	}
	#endregion

	#region Events
	static void SetHovered(GameObject go)
	{
		if (hoveredObject == go)
		{
			return;
		}
		GameObject before = hoveredObject;
		hoveredObject = go;
		Notify(before, "OnHover", false);
		Notify(go, "OnHover", true);
	}

	/// <summary>Sends a message to an active object; nothing for a null, destroyed or inactive one.</summary>
	public static void Notify(GameObject go, string funcName, object obj)
	{
		if (go == null || !go.activeInHierarchy)
		{
			return;
		}
		if (obj == null)
		{
			go.SendMessage(funcName, SendMessageOptions.DontRequireReceiver);
		}
		else
		{
			go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
		}
	}

	/// <summary>
	/// A full click on an object, for the host: OnHover(true), OnPress(true), OnPress(false), OnClick().
	/// The object becomes the hovered one. As a ray would miss it, an object whose collider is
	/// disabled (a button turned off) gets nothing.
	/// </summary>
	public static void SimulateClick(GameObject go)
	{
		if (go == null || (go.collider != null && !go.collider.enabled))
		{
			return;
		}
		SetHovered(go);
		Notify(go, "OnPress", true);
		selectedObject = go;
		Notify(go, "OnPress", false);
		Notify(go, "OnClick", null);
	}
	#endregion

	#region Picking
	/// <summary>
	/// Object of the topmost enabled collider under a screen position (pixels from the bottom-left),
	/// over every enabled UICamera: highest widget depth first, then the nearest hit.
	/// </summary>
	public static GameObject Raycast(Vector3 screenPos)
	{
		GameObject best = null;
		int bestDepth = int.MinValue;
		float bestDistance = float.MaxValue;
		Object[] colliders = Object.FindObjectsOfType(typeof(Collider));

		foreach (UICamera uic in list)
		{
			Camera cam = uic.cachedCamera;
			if (cam == null || !uic.enabled)
			{
				continue;
			}
			Ray ray = cam.ScreenPointToRay(screenPos);
			float dist = uic.rangeDistance > 0f ? uic.rangeDistance : 100000f;
			int mask = cam.cullingMask & uic.eventReceiverMask.value;

			foreach (Object o in colliders)
			{
				Collider col = o as Collider;
				if (col == null || !col.enabled || !col.gameObject.activeInHierarchy || (mask & (1 << col.gameObject.layer)) == 0)
				{
					continue;
				}
				RaycastHit hit;
				if (!col.Raycast(ray, out hit, dist))
				{
					continue;
				}
				float d = hit.distance;
				UIWidget widget = col.GetComponent<UIWidget>();
				int depth = widget != null ? widget.depth : 0;
				if (depth > bestDepth || (depth == bestDepth && d < bestDistance))
				{
					best = col.gameObject;
					bestDepth = depth;
					bestDistance = d;
				}
			}
			if (best != null)
			{
				break;
			}
		}
		return best;
	}
	#endregion
}
