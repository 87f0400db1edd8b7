/*
 * Opens all leaderboards with a default one selected, or a single given leaderboard.
 */
namespace Valbezo
{
    internal interface IUserLeaderboardsExternalUI
    {
        void ShowAllLeaderboardsUI(string defaultLeaderboardId);
        void ShowLeaderboardsUI(string leaderboard);
    }
}
