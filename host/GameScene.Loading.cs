/*
 * The loading screen (HUDLoadingOceanRun) shown during the boot and before each run: a tip (sprite
 * and localised text, changing every few seconds) and the animated loading feedback. The tips are
 * data, as the scene held them.
 */
using System.Collections.Generic;
using UnityEngine;

public static partial class GameScene
{
	/// <summary>The loading tips: sprite, text key, and the level (from 1) that must be unlocked, -1 for none.</summary>
	public static readonly object[][] Tips =
	{
		new object[] { "TipJump", "Menu_TipsDesc_Jump", -1 },
		new object[] { "TipCrouch", "Menu_TipsDesc_Crouch", -1 },
		new object[] { "TipLives", "Menu_TipsDesc_Lives", 2 },
	};

	static partial void BuildLoading(HUDLoadingOceanRun loading)
	{
		loading.transform.parent = UiRoot;
		loading.gameObject.AddComponent<UIPanel>();
		Transform t = loading.transform;

		Scene.Set(loading, "_tipsImage", Widget<UISprite>("TipsImage", t, 0f, 100f));
		Scene.Set(loading, "_tipsDescription", Label("TipsDescription", t, 0f, -150f, null));

		GameObject feedback = Scene.Object("LoadingFeedback", t);
		feedback.transform.localPosition = new Vector3(0f, -400f, 0f);
		LoadingFeedback loadingFeedback = feedback.AddComponent<LoadingFeedback>();
		List<UISprite> dots = new List<UISprite>();
		for (int i = 0; i < 4; ++i)
			dots.Add(Widget<UISprite>("LoadingDot" + i, feedback.transform, (i - 1.5f) * 40f, 0f));
		Scene.Set(loadingFeedback, "_sprites", dots);
		Scene.Set(loadingFeedback, "_alphaAnimationCurve", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.5f, 1f), new Keyframe(1f, 0f)));
		Scene.Set(loadingFeedback, "_scaleAnimationCurve", new AnimationCurve(new Keyframe(0f, 0.5f), new Keyframe(0.5f, 1f), new Keyframe(1f, 0.5f)));
		feedback.SetActive(true);
		Scene.Set(loading, "_loadingFeedback", feedback.transform);
		Transform withTips = Scene.Object("LoadingFeedbackPosWithTips", t).transform;
		withTips.localPosition = new Vector3(400f, -400f, 0f);
		Scene.Set(loading, "_loadingFeedbackPosWithTips", withTips);

		List<TipsData> tips = new List<TipsData>();
		foreach (object[] tip in Tips)
		{
			TipsData data = new TipsData();
			data.SpriteName = (string)tip[0];
			data.DescKeyLoc = (string)tip[1];
			data.UnlockLevel = (int)tip[2];
			tips.Add(data);
		}
		Scene.Set(loading, "_tipsData", tips);
	}
}
