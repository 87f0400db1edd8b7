/*
 * Reads achievements with a result callback, and answers whether one is unlocked by id.
 */
using System;

namespace Valbezo
{
    internal interface IUserAchievementsReader
    {
        void ReadAchievements(Action<EUserGameCenterResult> completionCallback);
        bool IsAchievementUnlocked(string achievementId);
    }
}
