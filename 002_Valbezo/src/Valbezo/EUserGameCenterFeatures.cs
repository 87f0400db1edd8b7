/*
 * Game center capabilities a back end may offer: the service itself, reading and writing
 * achievements and leaderboards, reading more rows, and system screens.
 */
namespace Valbezo
{
    public enum EUserGameCenterFeatures
    {
        GameCenter,
        AchievementsWriter,
        LeaderboardsWriter,
        AchievementsReader,
        LeaderboardsReader,
        LeaderboardsReaderGetMore,
        AchievementsSystemUI,
        LeaderboardsSystemUI,
        GameCenterSystemUI,
        OnlyOneLeaderboardSystemUI
    }
}
