/*
 * Stores the most recently awakened instance in a static field so other code can reach its
 * UIAnchor.
 */
using UnityEngine;

public class AnchorPopup : MonoBehaviour {

	static AnchorPopup _lastAnchorPopup;
	public static AnchorPopup GetLastAnchorPopup()
	{
		return _lastAnchorPopup;
	}
	
	public UIAnchor Anchor
	{
		get { return GetComponent<UIAnchor>();	}
	}

	
	void Awake()
	{
		_lastAnchorPopup = this;
	}
}
