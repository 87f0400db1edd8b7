using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Valbezo
{
    /// <summary>
    /// User settingsdriver for Google Play
    /// Implements the specificities of the Savegame Data Store feature (User settingsdata store in the cloud)
    /// See GS documentation here: https://developers.google.com/games/services/common/concepts/state
    /// </summary>
    public class DistantUserSettingsProviderGooglePlay : IDistantUserSettingsProvider
    {
        /// <summary>
        /// This map is static and rebuilt in each constructor. Clear comes first so that building a
        /// second provider does not throw on duplicate keys.
        /// </summary>
        internal static Dictionary<EDistantUserSettingsGooglePlayResult, EUserSettingsResult> _mapCloudResult = new Dictionary<EDistantUserSettingsGooglePlayResult, EUserSettingsResult>();

        AndroidJavaObject _javaInstance;
        GameObject _gameObject;

        //init the drivers:
        public DistantUserSettingsProviderGooglePlay()
        {
            using (AndroidJavaClass ajc = new AndroidJavaClass("com.valbezo.googleplaygameservice.GooglePlayGameServicePlugin"))
            {
                _javaInstance = ajc.CallStatic<AndroidJavaObject>("instance");
            }

            // The Java plugin sends its callbacks to this object by name, so the name must be the
            // manager's type name, and DontDestroyOnLoad keeps it alive across scene loads.
            _gameObject = new GameObject(typeof(ValbezoDistantSaveCloudAndroidManager).Name);
            _gameObject.AddComponent<ValbezoDistantSaveCloudAndroidManager>();
            Object.DontDestroyOnLoad(_gameObject);

            // The statics let the manager's callback methods reach the Java instance, and the
            // newest provider wins.
            ValbezoDistantSaveCloudAndroidManager._driver = this;
            ValbezoDistantSaveCloudAndroidManager._javaInstance = _javaInstance;

            //create a map for all results returned by the driver Google Play
            _mapCloudResult.Clear();
            _mapCloudResult.Add(EDistantUserSettingsGooglePlayResult.Success, EUserSettingsResult.Success);
            _mapCloudResult.Add(EDistantUserSettingsGooglePlayResult.FeatureUnavailable, EUserSettingsResult.FeatureUnavailable);
            _mapCloudResult.Add(EDistantUserSettingsGooglePlayResult.NotConnected, EUserSettingsResult.NotConnected);
            // NoDriver is reported to callers in the same way as FeatureUnavailable.
            _mapCloudResult.Add(EDistantUserSettingsGooglePlayResult.NoDriver, EUserSettingsResult.FeatureUnavailable);
            _mapCloudResult.Add(EDistantUserSettingsGooglePlayResult.UnknownError, EUserSettingsResult.UnknowError);
        }

        public void Initialize(System.Action<DistantUserSettingsResult> OnConflictDetectedByDistantSaveProvider)
        {
            //no need to check the player connection (c2s) for Google Play (Google Play Game module handles it).
            //and don't check the network connection (c2s)
            //and don't use the OnConflictDetectedByDistantSaveProvider event, Cloud uses a pull scheme (platform ask to player the resolution, and we are informed about this resolution), not a push scheme (server require the intervention on the client)
        }

        public void SaveOnServer(UserSettings saveData, System.Action<DistantUserSettingsResult> onComplete)
        {
            ValbezoDebug.Log("[Save] GooglePlay. Save");
            if (_javaInstance != null)
            {
                // The callback is stored before the Java call is made, so that a reply that comes
                // back at once still finds it.
                ValbezoDistantSaveCloudAndroidManager._onComplete = onComplete;

                //save on the cloud
                string json = saveData.ToJson();
                _javaInstance.Call("save", new object[1] { Encoding.UTF8.GetBytes(json) });
            }
            else
            {
                if (onComplete != null)
                    onComplete(new DistantUserSettingsResult(EUserSettingsResult.UnknowError));
            }
        }

        public void LoadFromServer(System.Action<DistantUserSettingsResult> onComplete)
        {
            ValbezoDebug.Log("[Save] GooglePlay. GetDistantSave");
            if (_javaInstance != null)
            {
                ValbezoDistantSaveCloudAndroidManager._onComplete = onComplete;
                _javaInstance.Call("getDistantSave");
            }
            else
            {
                if (onComplete != null)
                    onComplete(new DistantUserSettingsResult(EUserSettingsResult.UnknowError));
            }
        }

        public void ResolveConflict(UserSettings resolvedSave, string conflictToken, System.Action<DistantUserSettingsResult> onComplete)
        {
            ValbezoDebug.Log("[Save] GooglePlay. ResolveConflict");
            // Resolving needs the token from an earlier conflict result. Without it the call fails
            // at once instead of reaching the plugin.
            if (string.IsNullOrEmpty(conflictToken) || _javaInstance == null)
            {
                ValbezoDebug.LogError("[Save] GooglePlay. ResolveConflict: wrong conflict identity! Abort resolution");
                if (onComplete != null)
                    onComplete(new DistantUserSettingsResult(EUserSettingsResult.UnknowError));
            }
            else
            {
                ValbezoDistantSaveCloudAndroidManager._onComplete = onComplete;
                _javaInstance.Call("resolveConflict", new object[2] { Encoding.UTF8.GetBytes(resolvedSave.ToJson()), conflictToken });
            }
        }

        public void CleanSave(System.Action<EUserSettingsResult> onComplete)
        {
            // onComplete is called here with no null check, unlike in the other methods.
            onComplete(EUserSettingsResult.FeatureUnavailable);//not available on the Snapshots Google Play Game Service
        }
    }
}
