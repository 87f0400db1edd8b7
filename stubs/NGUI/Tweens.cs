// Stands in for NGUI 3.x tween components: TweenPosition, TweenRotation, TweenScale, TweenAlpha and TweenColor.
using UnityEngine;

/// <summary>A tween of the object's transform, which it keeps at hand.</summary>
public abstract class TransformTweener : UITweener
{
	Transform mTrans;

	public Transform cachedTransform
	{
		get
		{
			if (mTrans == null)
			{
				mTrans = transform;
			}
			return mTrans;
		}
	}
}

/// <summary>Tweens the local position from "from" to "to".</summary>
public class TweenPosition : TransformTweener
{
	public Vector3 from;
	public Vector3 to;

	public Vector3 value
	{
		get { return cachedTransform.localPosition; }
		set { cachedTransform.localPosition = value; }
	}

	protected override void OnUpdate(float factor, bool isFinished)
	{
		value = from * (1f - factor) + to * factor;
	}

	public static TweenPosition Begin(GameObject go, float duration, Vector3 pos)
	{
		TweenPosition comp = UITweener.Begin<TweenPosition>(go, duration);
		comp.from = comp.value;
		comp.to = pos;
		return FinishIfInstant(comp, duration);
	}
}

/// <summary>Tweens the local rotation between two sets of Euler angles (degrees, interpolated per axis).</summary>
public class TweenRotation : TransformTweener
{
	public Vector3 from;
	public Vector3 to;

	public Quaternion value
	{
		get { return cachedTransform.localRotation; }
		set { cachedTransform.localRotation = value; }
	}

	protected override void OnUpdate(float factor, bool isFinished)
	{
		value = Quaternion.Euler(new Vector3(
			Mathf.Lerp(from.x, to.x, factor),
			Mathf.Lerp(from.y, to.y, factor),
			Mathf.Lerp(from.z, to.z, factor)));
	}

	public static TweenRotation Begin(GameObject go, float duration, Quaternion rot)
	{
		TweenRotation comp = UITweener.Begin<TweenRotation>(go, duration);
		comp.from = comp.value.eulerAngles;
		comp.to = rot.eulerAngles;
		return FinishIfInstant(comp, duration);
	}
}

/// <summary>Tweens the local scale.</summary>
public class TweenScale : TransformTweener
{
	public Vector3 from = Vector3.one;
	public Vector3 to = Vector3.one;

	public Vector3 value
	{
		get { return cachedTransform.localScale; }
		set { cachedTransform.localScale = value; }
	}

	protected override void OnUpdate(float factor, bool isFinished)
	{
		// NGUI's TweenScale can also tell a parent UITable to reposition after each step; this one
		// only sets the local scale.
		value = from * (1f - factor) + to * factor;
	}

	public static TweenScale Begin(GameObject go, float duration, Vector3 scale)
	{
		TweenScale comp = UITweener.Begin<TweenScale>(go, duration);
		comp.from = comp.value;
		comp.to = scale;
		return FinishIfInstant(comp, duration);
	}
}

/// <summary>Tweens the alpha of the UIRect on the object (or the first one below it).</summary>
public class TweenAlpha : UITweener
{
	[Range(0f, 1f)] public float from = 1f;
	[Range(0f, 1f)] public float to = 1f;

	UIRect mRect;

	public UIRect cachedRect
	{
		get
		{
			if (mRect == null)
			{
				mRect = GetComponent<UIRect>();
				if (mRect == null)
				{
					mRect = GetComponentInChildren<UIRect>();
				}
			}
			return mRect;
		}
	}

	public float value
	{
		get { return cachedRect != null ? cachedRect.alpha : 1f; }
		set
		{
			if (cachedRect != null)
			{
				cachedRect.alpha = value;
			}
		}
	}

	protected override void OnUpdate(float factor, bool isFinished)
	{
		value = Mathf.Lerp(from, to, factor);
	}

	public static TweenAlpha Begin(GameObject go, float duration, float alpha)
	{
		TweenAlpha comp = UITweener.Begin<TweenAlpha>(go, duration);
		comp.from = comp.value;
		comp.to = alpha;
		return FinishIfInstant(comp, duration);
	}
}

/// <summary>Tweens the colour of the UIWidget on the object.</summary>
public class TweenColor : UITweener
{
	public Color from = Color.white;
	public Color to = Color.white;

	UIWidget mWidget;

	public UIWidget cachedWidget
	{
		get
		{
			if (mWidget == null)
			{
				// Only a UIWidget on the object itself is looked for here, whereas NGUI's
				// TweenColor also falls back to a sprite renderer, a renderer's material or a
				// light, so on an object without a widget this tween changes nothing.
				mWidget = GetComponent<UIWidget>();
			}
			return mWidget;
		}
	}

	public Color value
	{
		get { return cachedWidget != null ? cachedWidget.color : Color.white; }
		set
		{
			if (cachedWidget != null)
			{
				cachedWidget.color = value;
			}
		}
	}

	protected override void OnUpdate(float factor, bool isFinished)
	{
		value = Color.Lerp(from, to, factor);
	}

	public static TweenColor Begin(GameObject go, float duration, Color color)
	{
		TweenColor comp = UITweener.Begin<TweenColor>(go, duration);
		comp.from = comp.value;
		comp.to = color;
		return FinishIfInstant(comp, duration);
	}
}
