/*
 * Runs only in the editor: it shows and sizes two side strips when the screen is wider than 16:9,
 * and destroys itself in play mode.
 */
using UnityEngine;

[ExecuteInEditMode]
public class BlackStripController : MonoBehaviour
{
	[SerializeField]	private UISprite	_stripLeft	= null;
	[SerializeField]	private UISprite	_stripRight	= null;

	void LateUpdate()
	{
		if (Application.isPlaying)
		{
			Destroy (gameObject);
		}
		else
		{
			float aspectRatio = (float)Screen.width / (float)Screen.height;
			// 1.7777778 equals 1920/1080, so strips appear only on screens wider than that ratio.
			bool enableStrips = aspectRatio > 1.7777778f;
			NGUITools.SetActive (_stripLeft.gameObject, enableStrips);
			NGUITools.SetActive (_stripRight.gameObject, enableStrips);
			
			float margin = 20;
			if (enableStrips)
			{
				int targetHeight = Mathf.CeilToInt (1080f + margin * 2);
				// Width is half of the excess width in 1080-high units, plus the margin. For
				// example, at an aspect of 2.0 it is (2160 - 1920) × 0.5 + 20 = 140, and the
				// height is 1080 + 40 = 1120.
				int targetWidth = Mathf.CeilToInt ((1080f * aspectRatio - 1920f) * 0.5f + margin);
				_stripLeft.height = targetHeight;
				_stripLeft.width = targetWidth;
				_stripLeft.transform.localPosition = Vector3.left * margin;
				
				_stripRight.height = targetHeight;
				_stripRight.width = targetWidth;
				_stripRight.transform.localPosition = Vector3.right * margin;
			}
		}
	}
}
