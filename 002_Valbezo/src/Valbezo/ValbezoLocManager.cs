/*
 * The localised texts of the game, read once from the resource "Localization.json"
 * (Resources/Localization.json.txt): {"English": {"Key": "Text", ...}, ...}, one table per
 * language named as SystemLanguage. UILabelValbezo shows them and re-reads them on a language
 * change.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Valbezo
{
    public static class ValbezoLocManager
    {
        private static readonly string _resourcePath = "Localization.json";

        private static Dictionary<SystemLanguage, Dictionary<string, string>> _tables = null;
        private static SystemLanguage _currentLanguage = SystemLanguage.English;

        /// <summary>
        /// Raised when the language changes, so shown labels can take the new texts.
        /// </summary>
        public static event Action OnLanguageChanged;

        /// <summary>
        /// The languages the table holds.
        /// </summary>
        public static IEnumerable<SystemLanguage> listLanguagesDisplayed
        {
            get
            {
                Load();
                return _tables.Keys;
            }
        }

        /// <summary>
        /// The text of key in the current language, or null when the key is unknown.
        /// </summary>
        public static string GetLocalisation(string key)
        {
            Load();
            if (string.IsNullOrEmpty(key))
            {
                return null;
            }

            Dictionary<string, string> table;
            string text;
            if (_tables.TryGetValue(_currentLanguage, out table) && table.TryGetValue(key, out text))
            {
                return text;
            }
            return null;
        }

        /// <summary>
        /// Switches to a language the table holds; with notifyLabels the shown labels take the new
        /// texts at once.
        /// </summary>
        public static void ForceCurrentLanguage(SystemLanguage language, bool notifyLabels)
        {
            Load();
            if (!_tables.ContainsKey(language))
            {
                ValbezoDebug.LogWarning("[ValbezoLocManager] No texts for language " + language + ", keeping " + _currentLanguage + ".");
                return;
            }

            _currentLanguage = language;
            ValbezoDebug.Log("[ValbezoLocManager] Language forced to " + language + ".");

            if (notifyLabels && OnLanguageChanged != null)
            {
                OnLanguageChanged();
            }
        }

        private static void Load()
        {
            if (_tables != null)
            {
                return;
            }
            _tables = new Dictionary<SystemLanguage, Dictionary<string, string>>();

            TextAsset asset = Resources.Load(_resourcePath) as TextAsset;
            if (asset == null)
            {
                ValbezoDebug.LogError("[ValbezoLocManager] Missing resource " + _resourcePath + "!");
                return;
            }

            Dictionary<string, object> languages = MiniJSON.Json.Deserialize(asset.text) as Dictionary<string, object>;
            if (languages == null)
            {
                ValbezoDebug.LogError("[ValbezoLocManager] Resource " + _resourcePath + " is not a JSON object!");
                return;
            }

            foreach (KeyValuePair<string, object> languageEntry in languages)
            {
                SystemLanguage language;
                Dictionary<string, object> texts = languageEntry.Value as Dictionary<string, object>;
                if (!Enum.TryParse(languageEntry.Key, out language) || texts == null)
                {
                    ValbezoDebug.LogWarning("[ValbezoLocManager] Skipping entry " + languageEntry.Key + ".");
                    continue;
                }

                Dictionary<string, string> table = new Dictionary<string, string>();
                foreach (KeyValuePair<string, object> text in texts)
                {
                    table[text.Key] = text.Value as string;
                }
                _tables[language] = table;
            }

            if (!_tables.ContainsKey(_currentLanguage))
            {
                foreach (SystemLanguage language in _tables.Keys)
                {
                    _currentLanguage = language;
                    break;
                }
            }
        }
    }
}
