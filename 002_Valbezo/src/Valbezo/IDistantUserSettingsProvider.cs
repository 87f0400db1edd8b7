/*
 * Server-side save contract. Initialize registers a callback for changes detected from outside,
 * and saving, loading, resolving with a conflict token and cleaning all report through callbacks.
 * Cleaning reports an EUserSettingsResult instead.
 */
using System;

namespace Valbezo
{
    internal interface IDistantUserSettingsProvider
    {
        void Initialize(Action<DistantUserSettingsResult> onExternalChangeDetected);
        void SaveOnServer(UserSettings saveData, Action<DistantUserSettingsResult> onComplete);
        void LoadFromServer(Action<DistantUserSettingsResult> onComplete);
        void ResolveConflict(UserSettings resolvedSave, string conflictToken, Action<DistantUserSettingsResult> onComplete);
        void CleanSave(Action<EUserSettingsResult> onComplete);
    }
}
