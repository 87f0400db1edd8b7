using UnityEngine;

[RequireComponent(typeof(UIPanel))]
public class PanelRatioClamper : MonoBehaviour
{
	private void Start () {
		Clamp();
	}

	private void Clamp()
	{
		// If we are at an aspect ratio bigger than 16:9, as we don't want to display anything that is 
		// behind the UI, we will set the clipping as soft but with a specified clipping base region.
		// If not, we don't clip anything because we don't want to reduce the visible gameplay zone.
		float camRatio = Camera.allCameras [0].aspect;

		UIPanel panel = GetComponent<UIPanel>();
		const float BaseHeight = 1080.0f;
		// Wider than 16:9 clips to a 16:9 area of 1920x1080, so content behind the UI on the sides
		// is hidden.
		if (camRatio > (16.0f/9.0f)) {
			panel.clipping = UIDrawCall.Clipping.SoftClip;
			panel.baseClipRegion = new Vector4 (0.0f, 0.0f, BaseHeight * (16.0f/9.0f), BaseHeight);
			// Zero softness gives a hard edge even with SoftClip.
			panel.clipSoftness = Vector2.zero;
		} else {
			panel.clipping = UIDrawCall.Clipping.SoftClip;
			// At or below 16:9 the region follows the camera, e.g. 4:3 gives 1440x1080.
			panel.baseClipRegion = new Vector4 (0.0f, 0.0f, BaseHeight * (camRatio), BaseHeight);
			panel.clipSoftness = Vector2.zero;
		}

	}
}
