/*
 * Base of the popups shown by NotificationsManager. The manager instantiates the popup prefab,
 * calls ShowPopup with the caller's arguments and sends it the back input; the popup calls
 * OnFinish when it is done, which destroys it and lets the manager show the next one.
 */
using UnityEngine;

public abstract class AbstractValbezoPopup : MonoBehaviour, IValbezoMenu
{
	private bool _finished = false;

	#region Popup

	public virtual void ShowPopup(object[] args)
	{
	}

	/// <summary>
	/// The manager calls this form; by default it hands the array on to ShowPopup(object[]).
	/// </summary>
	public virtual void ShowPopup(PopupArguments args)
	{
		ShowPopup(args != null ? args.Arguments : null);
	}

	/// <summary>
	/// Only the first call counts: a second click in the same frame does not close twice.
	/// </summary>
	protected void OnFinish()
	{
		if (_finished)
		{
			return;
		}
		_finished = true;

		Destroy(gameObject);
		NotificationsManager.OnPopupFinished(this);
	}

	#endregion

	#region IValbezoMenu

	/// <summary>
	/// By default the back input closes the popup.
	/// </summary>
	public virtual void OnBackActionCalled()
	{
		OnFinish();
	}

	#endregion
}
