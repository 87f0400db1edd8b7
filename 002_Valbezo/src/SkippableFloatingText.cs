/*
 * Slides a notification label in, holds it, then fades it out and destroys it. MoveIn sets the
 * text and adds a position tween whose completion starts the fade. The fade's completion calls
 * Finish, which destroys the object and tells NotificationsManager. MoveOut instead slides the
 * label off from wherever it currently is.
 */
using Valbezo.Extensions;
using UnityEngine;

public class SkippableFloatingText : MonoBehaviour
{
	#region Animation settings

	[SerializeField]
    protected UILabel _text;
    [SerializeField]
    private UISprite _background;

	private UITweener _moveInTweener;
	private UITweener _fadeTweener;
	private UITweener _moveOutTweener;

	[SerializeField]
	private float _moveInDuration = 0.5f;
	[SerializeField]
	private Vector3 _inPosition = new Vector3(-2000, 500, -20);

	[SerializeField]
	private float _durationBeforeFade = 2;

	[SerializeField]
	private float _fadeDuration = 0.5f;

	[SerializeField]
	private Vector3 _stayposition = new Vector3(0, 500, -20);

	[SerializeField]
	private float _moveOutDuration = 0.5f;
	[SerializeField]
	private Vector3 _outPosition = new Vector3(2000, 500, -20);
	#endregion

	public void MoveIn(object[] args)
	{
		Init(args);
		InitAndLaunchTweeners();
	}
	
	protected virtual void Init(object[] args)
	{
		// Only a single string argument is used, and the localization key is cleared before the
		// raw text is written; any other argument count leaves the label as configured.
		if (args.Length == 1 && args[0].GetType().IsDerivedFromType<string>())
		{
            this._text.GetComponent<UILabelValbezo>().KeyLoc = string.Empty;
			this._text.text = (string)args[0];
        }
	}


	private void InitAndLaunchTweeners()
	{
		TweenPosition moveInTweener = this.gameObject.AddComponent<TweenPosition>();
		moveInTweener.from = _inPosition;
		moveInTweener.to = _stayposition;
		moveInTweener.duration = _moveInDuration;
		// callWhenFinished is a method name resolved on eventReceiver, so renaming MoveInDone
		// breaks the chain.
		moveInTweener.eventReceiver = this.gameObject;
		moveInTweener.callWhenFinished = "MoveInDone";
		_moveInTweener = moveInTweener;
	}

	private void MoveInDone()
	{
		GameObject.Destroy(this._moveInTweener);
		this._moveInTweener = null;

		TweenAlpha fadeOutTweener = this.gameObject.AddComponent<TweenAlpha>();
		fadeOutTweener.from = 1;
		fadeOutTweener.to = 0;
		fadeOutTweener.duration = _fadeDuration;
		// With the defaults the text holds for 2 s at the stay position, then fades over 0.5 s.
		fadeOutTweener.delay = _durationBeforeFade;
		fadeOutTweener.eventReceiver = this.gameObject;
		fadeOutTweener.callWhenFinished = "Finish";

		if (_background != null)
		{
			fadeOutTweener = _background.gameObject.AddComponent<TweenAlpha>();
			fadeOutTweener.from = 1;
			fadeOutTweener.to = 0;
			fadeOutTweener.duration = _fadeDuration;
			fadeOutTweener.delay = _durationBeforeFade;
			// The background tween has no completion callback, so Finish runs only once, from the
			// label's fade.
			fadeOutTweener.eventReceiver = _background.gameObject;
		}

		this._fadeTweener = fadeOutTweener;
	}

	private void Finish()
	{
		GameObject.Destroy(this.gameObject);
        NotificationsManager.OnFloatingTextFinished();
	}

	private void MoveOut()
	{
		if (_moveOutTweener != null)
		{
			ValbezoDebug.LogError("[SkippableFloatingText] already moving out");
			return;
		}

		if (_moveInTweener != null)
		{
			GameObject.Destroy(this._moveInTweener);
			this._moveInTweener = null;
		}

		TweenPosition moveOutTweener = this.gameObject.AddComponent<TweenPosition>();
		// Starts from the current position, so a label interrupted mid-slide leaves from where it
		// is rather than snapping back.
		moveOutTweener.from = this.transform.localPosition;
		moveOutTweener.to = _outPosition;
		moveOutTweener.duration = _moveOutDuration;
		moveOutTweener.eventReceiver = this.gameObject;
		moveOutTweener.callWhenFinished = "Finish";

		_moveOutTweener = moveOutTweener;
	}
}
