// Stands in for NGUI 3.x UIGrid: lays its children out in cells of cellWidth × cellHeight.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Places its direct children on a grid, in rows (Horizontal) or columns (Vertical) of maxPerLine
/// cells (0 = one line), in child order or sorted by name. repositionNow = true lays them out on
/// the next Update.
/// </summary>
public class UIGrid : UIWidgetContainer
{
	public enum Arrangement
	{
		Horizontal,
		Vertical,
	}

	public enum Sorting
	{
		None,
		Alphabetic,
		Horizontal,
		Vertical,
	}

	#region Inspector fields
	public Arrangement arrangement = Arrangement.Horizontal;
	public Sorting sorting = Sorting.None;
	public int maxPerLine = 0;
	public float cellWidth = 200f;
	public float cellHeight = 200f;
	public bool hideInactive = true;

	/// <summary>NGUI 2 form of sorting = Alphabetic.</summary>
	public bool sorted = false;
	#endregion

	bool mReposition = false;
	bool mStarted = false;

	public bool repositionNow
	{
		get { return mReposition; }
		set
		{
			if (value)
			{
				mReposition = true;
				enabled = true;
			}
		}
	}

	protected virtual void Start()
	{
		mStarted = true;
		Reposition();
	}

	protected virtual void Update()
	{
		if (mReposition)
		{
			Reposition();
		}
	}

	/// <summary>The children to lay out, in layout order.</summary>
	public List<Transform> GetChildList()
	{
		List<Transform> children = new List<Transform>();
		foreach (Transform child in transform)
		{
			if (!hideInactive || child.gameObject.activeSelf)
			{
				children.Add(child);
			}
		}
		if (sorted || sorting == Sorting.Alphabetic)
		{
			children.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
		}
		else if (sorting == Sorting.Horizontal)
		{
			children.Sort((a, b) => a.localPosition.x.CompareTo(b.localPosition.x));
		}
		else if (sorting == Sorting.Vertical)
		{
			children.Sort((a, b) => b.localPosition.y.CompareTo(a.localPosition.y));
		}
		return children;
	}

	/// <summary>Moves every child to its cell: x grows right, y grows down.</summary>
	public void Reposition()
	{
		mReposition = false;
		if (!mStarted)
		{
			mReposition = true;
			return;
		}
		int x = 0;
		int y = 0;
		foreach (Transform t in GetChildList())
		{
			float depth = t.localPosition.z;
			t.localPosition = arrangement == Arrangement.Horizontal
				? new Vector3(cellWidth * x, -cellHeight * y, depth)
				: new Vector3(cellWidth * y, -cellHeight * x, depth);
			if (++x >= maxPerLine && maxPerLine > 0)
			{
				x = 0;
				++y;
			}
		}
	}
}
