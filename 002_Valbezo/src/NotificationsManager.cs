/*
 * Shows the popups one at a time. AskForPopup queues a popup prefab with its arguments; the first
 * in the queue is instantiated under the popup anchor (AnchorPopup) and shown, and the next one
 * when the shown popup calls OnFinish. While a popup is shown, the back input goes to it
 * (OnBackActionCalled) and keyboard navigation stays inside it (KeyboardNavigation).
 */
using UnityEngine;
using System.Collections.Generic;

public static class NotificationsManager
{
	private class PendingPopup
	{
		public AbstractValbezoPopup prefab;
		public PopupArguments arguments;
	}

	/// <summary>
	/// The manager's frame loop, made by Initialize: it routes the back input to the shown popup.
	/// </summary>
	private class NotificationsManagerLoop : MonoBehaviour
	{
		private void Update()
		{
			// A popup destroyed by someone else (a level load) never called OnFinish.
			if (!PopupIsShown && _pendingPopups.Count > 0)
			{
				ShowNextPopup();
			}
		}

		private void LateUpdate()
		{
			RouteBackInput();
		}
	}

	#region State

	private static Queue<PendingPopup> _pendingPopups = new Queue<PendingPopup>();

	private static AbstractValbezoPopup _currentPopup = null;
	private static bool _currentPopupFinished = false;
	private static int _currentPopupFrame = -1;

	private static bool _inputDisabled = false;
	private static NotificationsManagerLoop _loop = null;

	#endregion

	#region Public API

	/// <summary>
	/// The popup shown, or null. A popup that has just called OnFinish stays current until its
	/// object is destroyed at the end of the frame, so the input that closed it does not also
	/// reach the menu behind it this frame.
	/// </summary>
	public static AbstractValbezoPopup CurrentPopup
	{
		get { return _currentPopup != null ? _currentPopup : null; }
	}

	public static bool DisplayingPopup
	{
		get { return _currentPopup != null; }
	}

	/// <summary>
	/// Set while something else owns the input (an interstitial ad): keyboard navigation and the
	/// popups' back input are ignored.
	/// </summary>
	public static bool InputDisabled
	{
		get { return _inputDisabled; }
		set { _inputDisabled = value; }
	}

	public static void Initialize()
	{
		if (_loop == null)
		{
			GameObject loopObject = new GameObject("NotificationsManager");
			Object.DontDestroyOnLoad(loopObject);
			_loop = loopObject.AddComponent<NotificationsManagerLoop>();
		}
		ValbezoDebug.Log("[NotificationsManager] Initialized.");
	}

	/// <summary>
	/// Queues popupPrefab; it is shown at once when no other popup is. The arguments go to its
	/// ShowPopup (an object[] converts to PopupArguments; null is allowed). The last flag is
	/// accepted from every caller and has no effect.
	/// </summary>
	public static void AskForPopup(AbstractValbezoPopup popupPrefab, PopupArguments args, bool flag = false)
	{
		if (popupPrefab == null)
		{
			ValbezoDebug.LogError("[NotificationsManager] AskForPopup with a null popup!");
			return;
		}

		PendingPopup pending = new PendingPopup();
		pending.prefab = popupPrefab;
		pending.arguments = args;
		_pendingPopups.Enqueue(pending);

		if (!PopupIsShown)
		{
			ShowNextPopup();
		}
	}

	/// <summary>
	/// Floating texts are not queued here (nothing asks for one), so there is nothing to show next.
	/// </summary>
	public static void OnFloatingTextFinished()
	{
		ValbezoDebug.Log("[NotificationsManager] Floating text finished.");
	}

	/// <summary>
	/// Called by AbstractValbezoPopup.OnFinish.
	/// </summary>
	public static void OnPopupFinished(AbstractValbezoPopup popup)
	{
		if (popup != _currentPopup)
		{
			ValbezoDebug.LogWarning("[NotificationsManager] A popup that is not the current one finished: " + popup.name);
			return;
		}

		ValbezoDebug.Log("[NotificationsManager] Popup \"" + popup.name + "\" finished.");
		_currentPopupFinished = true;
		ShowNextPopup();
	}

	#endregion

	#region Internals

	private static bool PopupIsShown
	{
		get { return _currentPopup != null && !_currentPopupFinished; }
	}

	private static void ShowNextPopup()
	{
		while (_pendingPopups.Count > 0)
		{
			PendingPopup pending = _pendingPopups.Dequeue();
			if (pending.prefab == null)
			{
				ValbezoDebug.LogWarning("[NotificationsManager] A queued popup was destroyed before it could be shown.");
				continue;
			}

			AnchorPopup anchor = AnchorPopup.GetLastAnchorPopup();
			GameObject popupObject;
			if (anchor != null)
			{
				popupObject = NGUITools.AddChild(anchor.gameObject, pending.prefab.gameObject);
			}
			else
			{
				popupObject = Object.Instantiate(pending.prefab.gameObject) as GameObject;
			}
			popupObject.SetActive(true);

			_currentPopup = popupObject.GetComponent<AbstractValbezoPopup>();
			_currentPopupFinished = false;
			_currentPopupFrame = Time.frameCount;

			ValbezoDebug.Log("[NotificationsManager] Show popup \"" + popupObject.name + "\".");
			// ShowPopup may call OnFinish at once, which shows the next popup from inside this call.
			_currentPopup.ShowPopup(pending.arguments);
			return;
		}
	}

	/// <summary>
	/// KeyboardNavigation leaves the back input alone while a popup is shown: it goes to the popup.
	/// A popup shown this frame waits for the next one, so the back input that opened it does not
	/// close it.
	/// </summary>
	private static void RouteBackInput()
	{
		if (!PopupIsShown || _currentPopupFrame == Time.frameCount || _inputDisabled)
		{
			return;
		}

		// A registered back handler (an interstitial ad) takes the back input.
		if (KeyboardNavigation.backNavigationHandler != null || !KeyboardNavigation.EnableKeyboardBack)
		{
			return;
		}

		bool back = KeyboardNavigation.Instance != null
			? KeyboardNavigation.Instance.GetMenuInput(KeyboardNavigation.MenuInput.BACK)
			: Input.GetKeyDown(KeyCode.Escape);

		if (back)
		{
			ValbezoDebug.Log("[NotificationsManager] Back on popup \"" + _currentPopup.name + "\".");
			_currentPopup.OnBackActionCalled();
		}
	}

	#endregion
}
