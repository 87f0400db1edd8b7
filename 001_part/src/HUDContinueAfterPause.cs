/*
 * Runs the countdown shown before play resumes after a pause. OnEnterStage resets the timer and
 * hides the sprites. The countdown starts only once the entry transition finishes. Each Update
 * then lowers the timer, fades the background and animates each sprite on a curve offset by its
 * index. It plays a tick whenever the rounded second changes, or the Go sound at 0. When time runs
 * out it calls ReallyResume on the parent stage, which the cast requires to be a
 * CoumpoundInGameStageOceansRun.
 */
using System.Collections.Generic;
using UnityEngine;

public class HUDContinueAfterPause : MenuStage
{
	#region Unity/ Properties
	[SerializeField]
	private HUDInGameMenusBackground _background = null;

	[SerializeField]
	private AudioClip _soundCountDown;
	[SerializeField]
	private AudioClip _soundGo;
	[SerializeField]
	private float _waitTime = 3.5f;
	[SerializeField]
	private List<UISprite> _sprites = new List<UISprite> ();
	[SerializeField]
	private AnimationCurve _scaleCurve = new AnimationCurve ();
	[SerializeField]
	private AnimationCurve _alphaCurve = new AnimationCurve ();
	[SerializeField]
	private AnimationCurve _scaleCurveGo = new AnimationCurve ();
	[SerializeField]
	private AnimationCurve _alphaCurveGo = new AnimationCurve ();

	//\Unity/ Properties
	#endregion //Unity/ Properties
	
	#region Internals
	private float _timer = 0f;
	private bool _countDown = false;
	/// <summary>
	/// Starting at 5 makes the first Update play a tick: with a 3.5 s wait, the counter is
	/// (int)(3.5 + 0.5) = 4, which differs from 5.
	/// </summary>
	private int _currentCounter = 5;

	//\Internals
	#endregion //Internals
	
	#region Methods/ Private

	private void PlaySound(AudioClip soundToPlay)
	{
		if (soundToPlay != null)
		{
			OceanRunSoundManager.Instance.PlaySound(soundToPlay);
		}
	}

	//\Methods/ Private
	#endregion //Methods/ Private
	
	#region Methods/ Protected

	protected override void OnEnterStage ()
	{
		base.OnEnterStage ();

		_timer = _waitTime;
		_countDown = false;
		_currentCounter = 5;

		for (int i = 0; i < _sprites.Count; ++i) {
			_sprites[i].alpha = 0f;
		}
	}

	protected override void OnEnterStageAfterTransition ()
	{
		_countDown = true;
	}

	private void Update()
	{
		if (_countDown == false) {
			return;
		}

		// Rounds to the nearest second before this frame's time is subtracted; for example, 2.6
		// gives 3 and 2.4 gives 2, so 0 is reached once the timer drops below 0.5.
		int counter = (int)(_timer+0.5f);
		_timer -= Time.deltaTime;

		// Resumes the parent and stops counting; sprites and the background are not updated on
		// this final frame.
		if (_timer <= 0f) {
			((CoumpoundInGameStageOceansRun)ParentStage).ReallyResume ();
			_countDown = false;
			return;
		}

		if (_background != null) {
			// The background alpha falls linearly from 1 to 0 over the wait time.
			_background.AlphaRatio = _timer / _waitTime;
		}

		for (int i = 0; i < _sprites.Count; ++i) {
			// Sprite i's curve time is 0 when the timer equals i + 1 and 1 when it equals i; for
			// example, at 2.3 sprite 1 is at 0.7 and sprite 2 at -0.3. Sprite 0 uses the Go
			// curves.
			float time = 1f - (_timer - i ); // From 0 to 1 (but true timer can go over 1
			float a = (i == 0 ? _alphaCurveGo : _alphaCurve).Evaluate(time);
			float s = (i == 0 ? _scaleCurveGo : _scaleCurve).Evaluate(time);
			_sprites[i].alpha = a;

			_sprites[i].transform.localScale = new Vector3(s, s, 1f);
		}

		if (counter != _currentCounter) {
			_currentCounter = counter;
			// A counter of 0 plays the Go sound, and any other new counter value plays the
			// countdown tick.
			PlaySound (counter == 0 ? _soundGo : _soundCountDown);
		}
	}
	
	//\Methods/ Protected
	#endregion //Methods/ Protected
	
}
