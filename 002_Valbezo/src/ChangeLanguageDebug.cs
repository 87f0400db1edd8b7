using UnityEngine;

/// <summary>
/// Debug settings for forcing a language; nothing here reads them.
/// </summary>
public class ChangeLanguageDebug : MonoBehaviour {
	
	// Test Language
	public bool enableForceLanguage= false;
	public SystemLanguage forcedLanguage= SystemLanguage.French;
}
