/*
 * Opens the system achievements screen.
 */
namespace Valbezo
{
    internal interface IUserAchievementsExternalUI
    {
        void ShowAchievementsUI();
    }
}
