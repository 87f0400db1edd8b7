/*
 * Fills the title, description, sprite and button label from a shop entry. Tags are used when
 * present; otherwise defaults are built from the entry name. Each widget is optional and is
 * skipped when unassigned. A Sprite tag holds comma-separated name, x, y, z, width and height.
 */
using UnityEngine;
using System.Globalization;

public class BuyItemInfoDisplayer : AbstractShopDisplayer
{
	[SerializeField]							private UILabelValbezo			_title		= null;
	[SerializeField]							private UILabelValbezo			_desc		= null;
	[SerializeField]							private UISprite				_sprite		= null;
	[SerializeField]							private UILabelValbezo			_buttonLabel = null;
	[SerializeField]							private GameObject				_buttonBuy	= null;

	public GameObject ButtonBuy
	{
		get { return _buttonBuy; }
	}

	/// <summary>
	/// The "_Sprite" name is used only when the entry has no Sprite tag.
	/// </summary>
	protected override void OnSetShopEntry(Valbezo.ShopEntry shopEntry)
	{
		// back compatibility
		SetShopEntryName(shopEntry, shopEntry.Name + "_Sprite");
	}

	public void SetShopEntryName(Valbezo.ShopEntry shopEntry, string spriteName)
	{
		// check properties exist to avoid break
		if (_title != null)
		{
			if (shopEntry.HasTag("TitleKeyLoc"))
			{
				_title.KeyLoc = shopEntry.GetTagValue("TitleKeyLoc");
			}
			else
			{
				// For example, an entry named "Gem" uses the key "Gem_Title".
				_title.KeyLoc = shopEntry.Name + "_Title";
			}
		}

		if (_desc != null)
		{
			if (shopEntry.HasTag("DescriptionKeyLoc"))
			{
				_desc.KeyLoc = shopEntry.GetTagValue("DescriptionKeyLoc");
			}
			else
			{
				_desc.KeyLoc = shopEntry.Name + "_Desc";
			}
		}

		if (_sprite != null)
		{
			if( shopEntry.HasTag("Sprite") )
			{
				SafeSetActive(_sprite.gameObject, true);
				// For example, "Icon,10,-5,0,128,64" gives sprite Icon at (10, -5, 0) with size
				// 128×64.
				string[] splitTag = shopEntry.GetTagValue("Sprite").Split(',');
				_sprite.spriteName = GetSpriteName(splitTag);
				_sprite.transform.localPosition = GetSpriteLocalPosition(splitTag);
				// Size is parsed once per axis. Missing or unparsable parts give 0.
				_sprite.width = (int)GetSpriteDimensions(splitTag).x;
				_sprite.height = (int)GetSpriteDimensions(splitTag).y;
			}
			else
			{
				_sprite.spriteName = spriteName;
			}	
		}

		if (_buttonLabel != null)
		{
			if (shopEntry.HasTag("ButtonKeyLoc"))
			{
				_buttonLabel.KeyLoc = shopEntry.GetTagValue("ButtonKeyLoc");
			}
			else
			{
				ValbezoDebug.LogWarning( "[BuyPopup] " + shopEntry.Name + " has no tag \"ButtonKeyLoc\"" );
				// Without a ButtonKeyLoc tag the label is blanked instead of getting a default
				// key.
				_buttonLabel.text = string.Empty;
			}
		}
	}

	private string GetSpriteName(string [] splitTag)
	{
		return splitTag[0];
	}

	private float ParseFloat(string s)
	{
		// NumberStyles.Any with the invariant culture reads "." as the decimal point whatever the
		// device locale is.
		return float.Parse( s, NumberStyles.Any, CultureInfo.InvariantCulture );
	}
	
	private Vector3 GetSpriteLocalPosition(string [] splitTag)
	{
		try
		{
			// Missing parts throw IndexOutOfRange, which the catch turns into the zero position.
			return new Vector3(ParseFloat(splitTag[1]), ParseFloat(splitTag[2]),ParseFloat(splitTag[3]));
		}
		catch(System.Exception )
		{
			ValbezoDebug.LogError("[InAppPopUp] unable to parse local position...");
			return Vector3.zero;
		}
	}
	
	private Vector2 GetSpriteDimensions(string [] splitTag)
	{
		try
		{
			// int.Parse uses the current culture with integer style only, so a value such as
			// "128.5" lands in the catch.
			return new Vector2(int.Parse(splitTag[4]), int.Parse(splitTag[5]));
		}
		catch(System.Exception )
		{
			ValbezoDebug.LogError("[InAppPopUp] unable to parse dimension...");
			// Vector3.zero converts implicitly to a zero Vector2.
			return Vector3.zero;
		}
	}
	
	private void SafeSetActive(GameObject go, bool active)
	{
		if (go != null)
		{
			NGUITools.SetActive(go, active);
		}
	}
}
