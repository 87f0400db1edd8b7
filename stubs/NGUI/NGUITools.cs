// Stands in for NGUI 3.x NGUITools: activation, child creation, lookup and UI sound helpers.
using UnityEngine;

public static class NGUITools
{
	#region Sound
	static float mGlobalVolume = 1f;
	static AudioListener mListener;

	/// <summary>Volume of UI sounds, 0..1.</summary>
	public static float soundVolume
	{
		get { return mGlobalVolume; }
		set { mGlobalVolume = value; }
	}

	public static AudioSource PlaySound(AudioClip clip)
	{
		return PlaySound(clip, 1f, 1f);
	}

	public static AudioSource PlaySound(AudioClip clip, float volume)
	{
		return PlaySound(clip, volume, 1f);
	}

	/// <summary>Plays the clip once on the listener's object (a listener is added to a camera when there is none); null when silent.</summary>
	public static AudioSource PlaySound(AudioClip clip, float volume, float pitch)
	{
		volume *= soundVolume;
		if (clip == null || volume <= 0.01f)
		{
			return null;
		}
		if (mListener == null || !mListener.enabled || !mListener.gameObject.activeInHierarchy)
		{
			mListener = Object.FindObjectOfType(typeof(AudioListener)) as AudioListener;
			if (mListener == null)
			{
				Camera cam = Camera.main;
				if (cam == null)
				{
					cam = Object.FindObjectOfType(typeof(Camera)) as Camera;
				}
				if (cam == null)
				{
					return null;
				}
				mListener = cam.gameObject.AddComponent<AudioListener>();
			}
		}
		AudioSource source = mListener.audio;
		if (source == null)
		{
			source = mListener.gameObject.AddComponent<AudioSource>();
		}
		source.pitch = pitch;
		source.PlayOneShot(clip, volume);
		return source;
	}
	#endregion

	#region Activation
	/// <summary>
	/// Deactivates, or activates the object and, when all its direct children are inactive, each
	/// child by the same rule. Nothing for a null or destroyed object.
	/// </summary>
	public static void SetActive(GameObject go, bool state)
	{
		if (go == null)
		{
			return;
		}
		if (state)
		{
			Activate(go.transform);
		}
		else
		{
			go.SetActive(false);
		}
	}

	static void Activate(Transform t)
	{
		t.gameObject.SetActive(true);
		foreach (Transform child in t)
		{
			if (child.gameObject.activeSelf)
			{
				return;
			}
		}
		foreach (Transform child in t)
		{
			Activate(child);
		}
	}
	#endregion

	#region Hierarchy
	/// <summary>A new empty child, at the local origin, on the parent's layer.</summary>
	public static GameObject AddChild(GameObject parent)
	{
		GameObject go = new GameObject();
		if (parent != null)
		{
			Attach(go.transform, parent);
		}
		return go;
	}

	/// <summary>A clone of the prefab under the parent, at the local origin with unit scale, on the parent's layer.</summary>
	public static GameObject AddChild(GameObject parent, GameObject prefab)
	{
		GameObject go = Object.Instantiate(prefab) as GameObject;
		if (go != null && parent != null)
		{
			Attach(go.transform, parent);
		}
		return go;
	}

	static void Attach(Transform t, GameObject parent)
	{
		t.parent = parent.transform;
		t.localPosition = Vector3.zero;
		t.localRotation = Quaternion.identity;
		t.localScale = Vector3.one;
		t.gameObject.layer = parent.layer;
	}

	/// <summary>A new child named after T, carrying a T.</summary>
	public static T AddChild<T>(GameObject parent) where T : Component
	{
		GameObject go = AddChild(parent);
		go.name = typeof(T).Name;
		return go.AddComponent<T>();
	}

	/// <summary>A new child with a widget T of 100 × 100, drawn above the widgets already under the parent.</summary>
	public static T AddWidget<T>(GameObject go) where T : UIWidget
	{
		int depth = CalculateNextDepth(go);
		T widget = AddChild<T>(go);
		widget.width = 100;
		widget.height = 100;
		widget.depth = depth;
		return widget;
	}

	/// <summary>One above the highest widget depth under the object (0 when there is none).</summary>
	public static int CalculateNextDepth(GameObject go)
	{
		int depth = -1;
		foreach (UIWidget w in go.GetComponentsInChildren<UIWidget>())
		{
			depth = Mathf.Max(depth, w.depth);
		}
		return depth + 1;
	}

	/// <summary>Tells the UIRects below the object that a parent changed.</summary>
	public static void MarkParentAsChanged(GameObject go)
	{
		foreach (UIRect rect in go.GetComponentsInChildren<UIRect>())
		{
			rect.ParentHasChanged();
		}
	}

	/// <summary>The first T on the object or its ancestors.</summary>
	public static T FindInParents<T>(GameObject go) where T : Component
	{
		if (go == null)
		{
			return null;
		}
		for (Transform t = go.transform; t != null; t = t.parent)
		{
			T comp = t.GetComponent<T>();
			if (comp != null)
			{
				return comp;
			}
		}
		return null;
	}

	/// <summary>Destroys the object at the end of the frame, taking a GameObject out of its parent at once.</summary>
	public static void Destroy(Object obj)
	{
		if (obj == null)
		{
			return;
		}
		GameObject go = obj as GameObject;
		if (go != null)
		{
			go.transform.parent = null;
		}
		Object.Destroy(obj);
	}
	#endregion
}
