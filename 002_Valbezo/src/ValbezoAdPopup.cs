/*
 * Shows the studio's own "more games" advert; a click on it opens the url given by the caller
 * ([0] url) and closes the popup, the close button or the back action only closes it.
 */
using UnityEngine;

public class ValbezoAdPopup : AbstractValbezoPopup
{
	private string _url = string.Empty;

	public override void ShowPopup(object[] args)
	{
		if (args == null || args.Length < 1 || !(args[0] is string))
		{
			ValbezoDebug.LogError("[ValbezoAdPopup] I need an url");
			return;
		}

		_url = (string)args[0];
	}

	public override void OnBackActionCalled()
	{
		this.OnClickClose();
	}

	void OnClickAd()
	{
		if (!string.IsNullOrEmpty(_url))
		{
			Application.OpenURL(_url);
		}

		this.OnFinish();
	}

	void OnClickClose()
	{
		this.OnFinish();
	}
}
