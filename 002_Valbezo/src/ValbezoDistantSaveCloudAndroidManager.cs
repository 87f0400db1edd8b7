/*
 * Receives result signals from the Java plugin for Google Play saved-game calls. It passes each
 * signal to the one callback that DistantUserSettingsProviderGooglePlay stored before making its
 * request. The static fields are shared with that provider, so only one request can be awaited at
 * a time. Each handler invokes the callback once and then clears it, and a signal that arrives
 * with no callback is only logged.
 */
using System.Text;
using UnityEngine;
using Valbezo;
using System;

public class ValbezoDistantSaveCloudAndroidManager : MonoBehaviour
{

    public static Action<DistantUserSettingsResult> _onComplete;

    public static DistantUserSettingsProviderGooglePlay _driver;

    public static AndroidJavaObject _javaInstance;

    public void OnStateConflict(string versionToken)
    {
        ValbezoDebug.Log("OnStateConflict, version token: " + versionToken);

        if (_onComplete != null)
        {
            DistantUserSettingsResult res = new DistantUserSettingsResult(EUserSettingsResult.Conflicting, null, null);
            res.resultToken = versionToken;
            // The returned bytes are decoded as UTF-8, the same encoding the provider uses when it
            // saves.
            byte[] result = _javaInstance.Call<byte[]>("retrieveConflictState", new object[1] { 1 });
            string serverSettings = Encoding.UTF8.GetString(result);
            res.distantSave = new UserSettings(serverSettings);
            _onComplete(res);
            _onComplete = null;
        }
        else
        {
            ValbezoDebug.LogError("OnStateConflict, received a signal but no delegate registered!");
        }
    }

    public void OnStateRetrieved(string status)
    {
        ValbezoDebug.Log("OnStateRetrieved, status: " + status);

        if (_onComplete != null)
        {
            UserSettings distantSave = null;
            int statusCode;
            // A status that fails to parse leaves statusCode at 0 and is handled like status 0.
            // Only status 0 reads the stored state; every other code leaves distantSave null.
            int.TryParse(status, out statusCode);

            if (statusCode == 0)
            {
                byte[] result = _javaInstance.Call<byte[]>("retrieveState");
                string serverSettings = Encoding.UTF8.GetString(result);
                distantSave = new UserSettings(serverSettings);
            }

            // The code is cast to the plugin's result enum and mapped to the generic result. A
            // code that is missing from the map throws KeyNotFoundException.
            DistantUserSettingsResult res = new DistantUserSettingsResult(DistantUserSettingsProviderGooglePlay._mapCloudResult[(EDistantUserSettingsGooglePlayResult)statusCode], null, null);
            res.distantSave = distantSave;

            _onComplete(res);
            _onComplete = null;
        }
        else
        {
            ValbezoDebug.LogError("OnStateRetrieved, received a signal but no delegate registered!");
        }
    }
}
