/*
 * Unlocks an achievement by id and returns the result code directly.
 */
namespace Valbezo
{
    internal interface IUserAchievementWriter
    {
        EUserGameCenterResult UnlockAchievement(string achievementId);
    }
}
