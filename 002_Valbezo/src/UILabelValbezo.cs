/*
 * A label that shows the localised text of its key (KeyLoc), or the key itself when the table
 * does not know it, and takes the new text when the language changes. With an empty key the label
 * keeps whatever text it is given.
 */
using UnityEngine;
using Valbezo;

public class UILabelValbezo : UILabel
{
	[SerializeField]
	private string _keyLoc = string.Empty;

	public string KeyLoc
	{
		get { return _keyLoc; }
		set
		{
			_keyLoc = value;
			Localise();
		}
	}

	private void OnEnable()
	{
		ValbezoLocManager.OnLanguageChanged += Localise;
		Localise();
	}

	private void OnDisable()
	{
		ValbezoLocManager.OnLanguageChanged -= Localise;
	}

	private void Localise()
	{
		if (string.IsNullOrEmpty(_keyLoc))
		{
			return;
		}

		string localised = ValbezoLocManager.GetLocalisation(_keyLoc);
		text = localised != null ? localised : _keyLoc;
	}
}
