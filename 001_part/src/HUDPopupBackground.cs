/*
 * Fades the panel toward opaque while NotificationsManager reports a popup and back toward
 * transparent otherwise, clamped to 0..1.
 */
using UnityEngine;

[RequireComponent(typeof(UIPanel))]
public class HUDPopupBackground : MonoBehaviour {

	[SerializeField]
	private UISprite _blackSprite;
	
	
	[SerializeField]
	private float _alphaSpeed = 1f;
	
	private void OnEnable()
	{
		_blackSprite.enabled = true;
	}
	
	// Update is called once per frame
	private void Update () 
	{
		UIPanel panel = GetComponent<UIPanel>();
		// Alpha change per second; at the default 1 a full fade takes one second.
		float alphaToAdd = _alphaSpeed * Time.deltaTime;
		if(NotificationsManager.DisplayingPopup)
		{
			panel.alpha = Mathf.Min(1f, panel.alpha + alphaToAdd);
		}
		else
		{
			panel.alpha = Mathf.Max(0f, panel.alpha - alphaToAdd);
		}
	}
}
