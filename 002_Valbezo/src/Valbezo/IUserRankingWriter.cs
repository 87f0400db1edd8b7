/*
 * Submits a score to a leaderboard with an aggregation rule, and reports the result through a
 * callback.
 */
using System;

namespace Valbezo
{
    internal interface IUserRankingWriter
    {
        void SubmitRanking(string leaderboardId, long score, ERankingAggregation rankingAggregation, Action<EUserGameCenterResult> completionCallback);
    }
}
