/*
 * Resolves a conflict between local and distant saves, and passes back a result and the chosen
 * settings.
 */
using System;

namespace Valbezo
{
    public interface IUserSettingsConflictResolver
    {
        void SolveConflict(Action<EUserSettingsResult, UserSettings> onComplete, UserSettings localSave, UserSettings distantSave);
    }
}
