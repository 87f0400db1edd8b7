/*
 * A page of ranking rows: page and leaderboard sizes, a bool-returning row lookup by index, and
 * reading more rows up or down.
 */
namespace Valbezo
{
    public interface RankingReaderPage
    {
        int PageSize { get; }
        int LeaderboardTotalSize { get; }
        bool GetRow(int index, out RankingRow rowData);
        void ReadMore(int maxResults, ERankingReaderDirection direction, System.Action<EUserGameCenterResult, RankingReaderPage> completionCallback);
    }
}
