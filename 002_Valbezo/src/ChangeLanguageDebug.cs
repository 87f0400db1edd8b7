using UnityEngine;

/// <summary>
/// Debug settings for forcing a language: when enabled, Awake switches the texts to it.
/// </summary>
public class ChangeLanguageDebug : MonoBehaviour {
	
	// Test Language
	public bool enableForceLanguage= false;
	public SystemLanguage forcedLanguage= SystemLanguage.French;

	void Awake()
	{
		if (enableForceLanguage)
		{
			Valbezo.ValbezoLocManager.ForceCurrentLanguage(forcedLanguage, true);
		}
	}
}
