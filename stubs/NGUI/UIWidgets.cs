// Stands in for NGUI 3.x widgets: UIRect, UIWidget, UIBasicSprite, UISprite, UITexture, UILabel, UIAtlas and UIFont (value holders, nothing is drawn).
using UnityEngine;

/// <summary>Base of widgets and panels: something with an alpha.</summary>
public abstract class UIRect : MonoBehaviour
{
	public abstract float alpha { get; set; }

	/// <summary>Kept for the calls of NGUITools.MarkParentAsChanged; nothing is cached here.</summary>
	public virtual void ParentHasChanged()
	{
	}
}

/// <summary>A rectangle with a colour, a size, a pivot and a draw depth.</summary>
public class UIWidget : UIRect
{
	public enum Pivot
	{
		TopLeft,
		Top,
		TopRight,
		Left,
		Center,
		Right,
		BottomLeft,
		Bottom,
		BottomRight,
	}

	#region Serialized values
	[SerializeField] protected Color mColor = Color.white;
	[SerializeField] protected Pivot mPivot = Pivot.Center;
	[SerializeField] protected int mWidth = 100;
	[SerializeField] protected int mHeight = 100;
	[SerializeField] protected int mDepth = 0;
	#endregion

	#region Properties
	public Color color
	{
		get { return mColor; }
		set
		{
			mColor = value;
			MarkAsChanged();
		}
	}

	/// <summary>The colour's alpha, kept within 0..1.</summary>
	public override float alpha
	{
		get { return mColor.a; }
		set
		{
			mColor.a = Mathf.Clamp01(value);
			MarkAsChanged();
		}
	}

	public Pivot pivot
	{
		get { return mPivot; }
		set { mPivot = value; }
	}

	public int width
	{
		get { return mWidth; }
		set { mWidth = value; }
	}

	public int height
	{
		get { return mHeight; }
		set { mHeight = value; }
	}

	public int depth
	{
		get { return mDepth; }
		set { mDepth = value; }
	}

	/// <summary>Width and height.</summary>
	public Vector2 localSize
	{
		get { return new Vector2(mWidth, mHeight); }
	}
	#endregion

	/// <summary>Nothing is drawn, so nothing needs rebuilding.</summary>
	public virtual void MarkAsChanged()
	{
	}

	public virtual void MakePixelPerfect()
	{
	}
}

/// <summary>Base of the sprite widgets.</summary>
public abstract class UIBasicSprite : UIWidget
{
	public enum Type
	{
		Simple,
		Sliced,
		Tiled,
		Filled,
		Advanced,
	}

	[SerializeField] protected Type mType = Type.Simple;
	[SerializeField] protected float mFillAmount = 1f;

	public virtual Type type
	{
		get { return mType; }
		set { mType = value; }
	}

	/// <summary>Filled part, 0..1.</summary>
	public float fillAmount
	{
		get { return mFillAmount; }
		set { mFillAmount = Mathf.Clamp01(value); }
	}
}

/// <summary>A sprite from an atlas, named.</summary>
public class UISprite : UIBasicSprite
{
	[SerializeField] UIAtlas mAtlas;
	[SerializeField] string mSpriteName;

	public UIAtlas atlas
	{
		get { return mAtlas; }
		set { mAtlas = value; }
	}

	public string spriteName
	{
		get { return mSpriteName; }
		set { mSpriteName = value; }
	}
}

/// <summary>A widget showing a whole texture.</summary>
public class UITexture : UIBasicSprite
{
	[SerializeField] Texture mTexture;

	public Texture mainTexture
	{
		get { return mTexture; }
		set { mTexture = value; }
	}
}

/// <summary>A text widget; the text is stored and read back.</summary>
public class UILabel : UIWidget
{
	public enum Effect
	{
		None,
		Shadow,
		Outline,
	}

	public enum Overflow
	{
		ShrinkContent,
		ClampContent,
		ResizeFreely,
		ResizeHeight,
	}

	#region Serialized values
	[SerializeField] protected string mText = "";
	[SerializeField] protected Font mTrueTypeFont;
	[SerializeField] protected int mFontSize = 16;
	[SerializeField] protected Effect mEffectStyle = Effect.None;
	[SerializeField] protected Color mEffectColor = Color.black;
	[SerializeField] protected Vector2 mEffectDistance = Vector2.one;
	[SerializeField] protected Overflow mOverflow = Overflow.ShrinkContent;
	#endregion

	#region Properties
	/// <summary>The label's text; null is stored as "".</summary>
	public virtual string text
	{
		get { return mText; }
		set
		{
			mText = value ?? "";
			MarkAsChanged();
		}
	}

	public Font trueTypeFont
	{
		get { return mTrueTypeFont; }
		set { mTrueTypeFont = value; }
	}

	public int fontSize
	{
		get { return mFontSize; }
		set { mFontSize = value; }
	}

	public Effect effectStyle
	{
		get { return mEffectStyle; }
		set { mEffectStyle = value; }
	}

	public Color effectColor
	{
		get { return mEffectColor; }
		set { mEffectColor = value; }
	}

	public Vector2 effectDistance
	{
		get { return mEffectDistance; }
		set { mEffectDistance = value; }
	}

	public Overflow overflowMethod
	{
		get { return mOverflow; }
		set { mOverflow = value; }
	}
	#endregion
}

/// <summary>A sprite atlas asset (no sprites are kept).</summary>
public class UIAtlas : MonoBehaviour
{
}
