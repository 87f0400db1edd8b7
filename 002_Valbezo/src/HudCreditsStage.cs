/*
 * Scrolling credits. On init it reads the UIRoot active height and builds one label per
 * CreditsEntry in the "Credits" XML resource. Labels stack downward from y = 0 by a per-type
 * spacing. The panel clip is sized to the screen. On entering, the panel starts half a screen
 * below. Update scrolls it up at _movingSpeed units per second until the last entry has passed the
 * top, then restarts. It moves the clip region the opposite way so the visible window stays in
 * place.
 */
using UnityEngine;
using Valbezo.Utils;
using Valbezo;

public class HUDCreditsStage : MenuStage 
{
    [SerializeField]							private UIPanel							_creditsPanel		= null;
	[SerializeField]							private Font							_font				= null;
	private float											_yPos				= 0.0f;
	[SerializeField]							private float							_scaleName			= 1.0f;
	[SerializeField]							private float							_scaleTitle			= 1.0f;
	[SerializeField]							private float							_scaleSubTitle		= 1.0f;
	[SerializeField]							private float							_scaleLegalMention	= 1.0f;
	[SerializeField]							private float							_spaceBetweenName	= 30.0f;
	[SerializeField]							private float							_spaceBetweenTitle	= 50.0f;
	[SerializeField]							private float							_spaceBetweenSubTitle= 40.0f;
	[SerializeField]							private float							_spaceBetweenLegalMention= 30.0f;
	[SerializeField]							private Color							_nameColor			= Color.black;
	[SerializeField]							private Color							_titleColor			= Color.black;
	[SerializeField]							private Color							_subTitleColor		= Color.black;
	[SerializeField]							private Color							_legalMentionColor	= Color.black;

	[SerializeField]							private float							_movingSpeed		= 60;
	[SerializeField]							private UILabel.Effect					_textEffect			= UILabel.Effect.Shadow;

	private float									_uiHeight			= 1080;

	private Vector3 HalfScreenSize
	{
		// Half the UI height plus a 20-unit margin. For example, a height of 1080 gives 560.
		get { return new Vector3(0, (_uiHeight / 2) + 20, 0); }
	}

	// --- LIFECYCLE
	// Use this for initialization
	protected override bool OnInit()
	{
		// Requires a UIRoot above this object.
		_uiHeight = GetComponentInParent<UIRoot>().activeHeight;

		_yPos = 0;
		LoadConfigXml();

		// Clip width is height times aspect. It is evaluated left to right as a float, so 1080 ×
		// 1920 / 1080 gives 1920 with no integer division.
		GetComponent<UIPanel>().baseClipRegion = new Vector4(0f, 0f, _uiHeight * Screen.width / Screen.height, _uiHeight);

		return true;
	}

	// Called when entering stage
	protected override void OnEnterStage()
	{
		base.OnEnterStage();

		_creditsPanel.transform.localPosition = - HalfScreenSize;
	}

	// Update is called once per frame
	void Update()
	{
		// _yPos is minus the sum of all spacings. With 600 in total, the panel climbs until y
		// exceeds 1160, when the last label sits 20 units above the top edge, and then it
		// restarts.
		if (_creditsPanel.transform.localPosition.y <= - _yPos + HalfScreenSize.y)
		{
			_creditsPanel.transform.localPosition += new Vector3(0,_movingSpeed * Time.deltaTime,0);	
		}
		else
		{
			_creditsPanel.transform.localPosition = - HalfScreenSize;
		}
		// The clip center is offset by minus the panel's y, so the clipped area stays fixed
		// relative to the parent while the content moves.
		_creditsPanel.baseClipRegion = new Vector4(0, -_creditsPanel.transform.localPosition.y, _uiHeight * Screen.width / Screen.height, _uiHeight);
	}
	
	// --- PRIVATE API
	
	// Create an HUD element
	private void CreateElement(string sType, string sValue)
	{
		UILabel label = NGUITools.AddWidget<UILabel>(_creditsPanel.gameObject);
		// An unknown type keeps spacing 0 and default color and scale, so the next entry is placed
		// at the same height.
		int spaceBetweenLine = 0;
		label.trueTypeFont = _font;
		label.name = "CreditsLabel_" + sType + "_" + sValue;

		if(sType.Equals("Name"))
		{
			label.color = _nameColor;
			// Spacing is cast to int, which drops any fraction.
			spaceBetweenLine = (int)_spaceBetweenName;
			label.transform.localScale = new Vector3(_scaleName, _scaleName, 1);
		}
		if(sType.Equals("Title"))
		{
			label.color = _titleColor;
			spaceBetweenLine = (int)_spaceBetweenTitle;
			label.transform.localScale = new Vector3(_scaleTitle, _scaleTitle, 1);
		}
		if(sType.Equals("SubTitle"))
		{
			label.color = _subTitleColor;
			spaceBetweenLine = (int)_spaceBetweenSubTitle;
			label.transform.localScale = new Vector3(_scaleSubTitle, _scaleSubTitle, 1);
		}
		if(sType.Equals("LegalMention"))
		{
			label.color = _legalMentionColor;
			spaceBetweenLine = (int)_spaceBetweenLegalMention;
			label.transform.localScale = new Vector3(_scaleLegalMention, _scaleLegalMention, 1);
		}

		label.overflowMethod = UILabel.Overflow.ResizeFreely;
		label.text = sValue;
		// Each label goes at the current running height, one unit forward on z.
		label.transform.localPosition = new Vector3(0, _yPos, -1);

		label.effectColor = Color.black;
		label.effectDistance = new Vector2( 2, 2 );
		label.effectStyle = _textEffect;
		
		// Spacing is applied after placement, so a type's spacing is the gap below its own line.
		_yPos -= spaceBetweenLine;		
	}
	
	// Load the credits config XML 
	private void LoadConfigXml()
	{
		// Loads the TextAsset named Credits from Resources.
		TextAsset configXml = (TextAsset)Resources.Load("Credits");
		XMLParser xmlParser = new XMLParser( configXml.text );
		XMLElement creditsConfig = xmlParser.Parse();
		if( creditsConfig == null )
		{
			ValbezoDebug.LogError("[Credits] Unable to find or load the credits XML file!");
			return;
		}
		foreach( IXMLNode node in creditsConfig.Children )
		{
			string sType = null;
			string sValue = null;
			// Only CreditsEntry children are used. Others are logged and skipped.
			if( !node.value.Equals("CreditsEntry") )
			{
				ValbezoDebug.LogWarning("[Credits] Unexpected entry: " + node.value );
				continue;
			}
			foreach( XMLAttribute attribute in node.Attributes )
			{
				// Other attribute names are ignored. If an attribute repeats, the last value wins.
				if( attribute.name.Equals("type") )
				{
					sType = attribute.value;
				}
				else if( attribute.name.Equals("value") )
				{
					sValue = attribute.value;
				}
			}
			// Both type and value are required. An entry missing either one is skipped.
			if( sType == null || sValue == null )
			{
				ValbezoDebug.LogError("[Credits] Could not find required attributes 'type' and 'value' in CreditsEntry." );
				continue;
			}
			
			CreateElement( sType, sValue );
		}
	}
}
