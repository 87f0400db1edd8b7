/*
 * Dims in-game menus with a background sprite whose alpha is capped at _maxAlpha and reset to that
 * cap on entry.
 */
using UnityEngine;

public class HUDInGameMenusBackground : MenuStage
{
	[SerializeField] private UISprite _backgroundSprite;
	[SerializeField] private float _maxAlpha = 200.0f / 255.0f;

	/// <summary>
	/// Ratio is relative to the cap: 0.5 gives alpha 0.5 × 200/255 ≈ 0.39.
	/// </summary>
	public float AlphaRatio
	{
		get { return _backgroundSprite.alpha / _maxAlpha; }
		set { _backgroundSprite.alpha = value * _maxAlpha; }
	}

	protected override void OnEnterStage()
	{
		base.OnEnterStage();
		_backgroundSprite.alpha = _maxAlpha;
	}
}
