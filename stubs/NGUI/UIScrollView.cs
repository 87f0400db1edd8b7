// Stands in for NGUI 3.x UIScrollView, UIDragScrollView and UICenterOnChild (no dragging: the content moves only when code asks).
using UnityEngine;

/// <summary>
/// A clipped panel whose content is moved by shifting the panel's local position and, the other
/// way, its clip offset. ResetPosition puts it back where it started.
/// </summary>
public class UIScrollView : MonoBehaviour
{
	public enum Movement
	{
		Horizontal,
		Vertical,
		Unrestricted,
		Custom,
	}

	public Movement movement = Movement.Horizontal;

	UIPanel mPanel;
	bool mHasStart = false;
	Vector3 mStartPosition;
	Vector2 mStartClipOffset;

	public UIPanel panel
	{
		get
		{
			if (mPanel == null)
			{
				mPanel = GetComponent<UIPanel>();
			}
			return mPanel;
		}
	}

	void Awake()
	{
		KeepStart();
	}

	void KeepStart()
	{
		if (mHasStart)
		{
			return;
		}
		mHasStart = true;
		mStartPosition = transform.localPosition;
		mStartClipOffset = panel != null ? panel.clipOffset : Vector2.zero;
	}

	/// <summary>Moves the content back to where it started.</summary>
	public void ResetPosition()
	{
		KeepStart();
		transform.localPosition = mStartPosition;
		if (panel != null)
		{
			panel.clipOffset = mStartClipOffset;
		}
	}

	/// <summary>Moves the content by a local offset, keeping the clip window where it is on screen.</summary>
	public void MoveRelative(Vector3 relative)
	{
		KeepStart();
		transform.localPosition += relative;
		if (panel != null)
		{
			Vector2 co = panel.clipOffset;
			co.x -= relative.x;
			co.y -= relative.y;
			panel.clipOffset = co;
		}
	}
}

/// <summary>Links a draggable item to the scroll view it drags.</summary>
public class UIDragScrollView : MonoBehaviour
{
	public UIScrollView scrollView;

	void OnEnable()
	{
		if (scrollView == null)
		{
			scrollView = NGUITools.FindInParents<UIScrollView>(gameObject);
		}
	}
}

/// <summary>Moves the scroll view above it so that a child sits in the middle of the clip window.</summary>
public class UICenterOnChild : MonoBehaviour
{
	public void CenterOn(Transform target)
	{
		UIScrollView scrollView = NGUITools.FindInParents<UIScrollView>(gameObject);
		if (target == null || scrollView == null)
		{
			return;
		}
		UIPanel panel = scrollView.panel;
		Transform st = scrollView.transform;
		Vector4 clip = panel != null ? panel.finalClipRegion : Vector4.zero;
		Vector3 centre = new Vector3(clip.x, clip.y, 0f);
		Vector3 local = st.InverseTransformPoint(target.position);
		Vector3 offset = local - centre;
		if (scrollView.movement == UIScrollView.Movement.Horizontal)
		{
			offset.y = 0f;
		}
		else if (scrollView.movement == UIScrollView.Movement.Vertical)
		{
			offset.x = 0f;
		}
		offset.z = 0f;
		scrollView.MoveRelative(-offset);
	}
}
