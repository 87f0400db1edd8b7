/*
 * Owns the single UserSettings object the game reads and writes, and decides where it is stored.
 * The first access to Instance or CurrentSave builds the system, which picks a JSON file or
 * PlayerPrefs store from build config, pairs it with the matching legacy reader and loads at once.
 * Load tries the current store and falls back to legacy data only when no current save exists;
 * Save writes only while the settings are marked updated.
 */
using System;
using UnityEngine;

namespace Valbezo
{
    public class UserSettingsSystem : ISystem
    {
        private const float DELAY_WARNING = 5;
        #region ISystem implementation
		
        public event System.Action OnUserSettingsReloaded;
		

        public void Initialize(System.Action callback)
        {
            // Only sets a flag and calls back; loading has already happened in the constructor.
            if(!_bHasBeenInit)
            {
                _bHasBeenInit = true;
            }

            if(callback != null)
                callback();
        }

        public bool IsEnable
        {
            get{ return true; }
        }
        #endregion

        #region Singleton
        // Our instance
        static UserSettingsSystem _instance;
        public static UserSettingsSystem Instance
        {
            get
            {
                if(_instance == null)
                {
                    _instance = new UserSettingsSystem();
                }
                return _instance;
            }
        }
        #endregion

        UserSettings _currentSave;
        public static UserSettings CurrentSave
        { 
            get{ return Instance._currentSave; }
            // Setting through this property marks the data updated and raises
            // OnUserSettingsReloaded; Load assigns the field directly, so it raises no event.
            private set
            {
                Instance._currentSave = value;
                Instance._currentSave.Updated = true;
                if(Instance.OnUserSettingsReloaded != null)
                    Instance.OnUserSettingsReloaded();
            }
        }

        // Provider

        IUserSettingsSerializer _localSaveProvider;
        IUserSettingsSerializer _legacySaveProvider;

        // Save

        public UserSettingsSystem()
        {
            if(BuildConfigVariables.Instance.GetVariableAsBool("valbezo.usersettings.saveToFile") )
            {
                string saveFilePath = BuildConfigVariables.Instance.GetVariable("valbezo.usersettings.pathToSaveDir");
                if(string.IsNullOrEmpty(saveFilePath))
                {
                    // With no configured directory the file is UserSettings.json under
                    // persistentDataPath; a configured directory gets "/UserSettings.json"
                    // appended, so "saves" becomes "saves/UserSettings.json".
                    saveFilePath = UnityEngine.Application.persistentDataPath + "/UserSettings.json";
                }
                else
                {
                     saveFilePath += "/UserSettings.json";
                }

                ValbezoDebug.Log("[UserSettingsSystem] Saving data to " + saveFilePath);
                _localSaveProvider = new UserSettingsSerializerLocalFile(saveFilePath);
                _legacySaveProvider = new UserSettingsSerializerLegacy(false);
            }
            else
            {
                _localSaveProvider = new UserSettingsSerializerPlayerPrefs();
                _legacySaveProvider = new UserSettingsSerializerLegacy(true);
            }

            // Stays in place only if Load throws; otherwise Load replaces it, with an empty
            // UserSettings when loading fails.
            _currentSave = new UserSettings();

            try
            {
                EUserSettingsResult eLoadResult = this.Load();
                if(eLoadResult != EUserSettingsResult.Success)
                {
                    ValbezoDebug.LogError("[UserSettingsSystem] Could not load saved data. Returned error is: " + eLoadResult.ToString());
                }
            }
            catch (Exception e)
            {
                ValbezoDebug.LogError("[UserSettingsSystem] Load failed : " + e.Message);
            }

        }

        /// <summary>
        /// -1 means no save yet. The check only warns: saves at 10.0 and 12.5 seconds log a warning
        /// because 2.5 is under DELAY_WARNING, and both still run.
        /// </summary>
        private static float _lastSaveTime = -1;

        public EUserSettingsResult Save()
        {
            if(_lastSaveTime != -1 && Time.time - _lastSaveTime < DELAY_WARNING)
            {
                ValbezoDebug.LogWarning("[UserSettingsSystem] Last Save occured in the last " + DELAY_WARNING + " sec");
            }
            _lastSaveTime = Time.time;

            if (_currentSave.Updated)
            {
                // The save time is stamped just before writing, so it becomes part of the stored
                // data; Updated is cleared only on success, so after a failed save the next Save
                // call writes again.
                _currentSave.SetStoredValue(EEnvDict.Version, "saveTime", DateTime.UtcNow.ToBinary());
                EUserSettingsResult eResult = _localSaveProvider.Save(_currentSave);
                if (eResult == EUserSettingsResult.Success)
                {
                    _currentSave.Updated = false;
                }
                return eResult;
            }

            return EUserSettingsResult.Success;
        }

        public EUserSettingsResult SaveWithNewData(UserSettings newSaveData)
        {
            CurrentSave = newSaveData;
            return Save();
        }

        private static float _lastloadTime = -1;
        public EUserSettingsResult Load()
        {
            if(_lastloadTime != -1 && Time.time - _lastloadTime < DELAY_WARNING)
            {
                ValbezoDebug.LogWarning("[UserSettingsSystem] Last Load occured in the last " + DELAY_WARNING + " sec");
            }
            _lastloadTime = Time.time;

            UserSettings newUserSettings;
            EUserSettingsResult resultedError = _localSaveProvider.Load(out newUserSettings);
            // Only FileNotExist triggers the fallback; an unreadable current save returns its
            // error and leaves empty settings.
            if(resultedError == EUserSettingsResult.FileNotExist && _legacySaveProvider != null)
            {
                resultedError = _legacySaveProvider.Load(out newUserSettings);
                // A migrated legacy save is written in the current format by the next Save.
                newUserSettings.Updated = resultedError == EUserSettingsResult.Success;
            }
            _currentSave = newUserSettings;
            return resultedError;
        }
        
        public void CleanSave()
        {
            // Only the current store is cleared and legacy data stays, so a later Load finds no
            // current save and migrates the legacy one again.
            _localSaveProvider.CleanSave();
        }

        bool _bHasBeenInit = false;
    }
}
