/*
 * Leaderboard reader contract. It lists the population and span filters it supports and whether it
 * can handle multiple requests, and reads a page of up to maxResults rows through a callback.
 */
using System;
using System.Collections.Generic;

namespace Valbezo
{
    internal interface IUserRankingReader
    {
        List<ERankingReaderPopulationFilter> AvailablePopulationFilter { get; }
        List<ERankingReaderSpanFilter> AvailableSpanFilter { get; }
        bool RankingReaderCanHandleMultipleRequests { get; }
        void ReadRankingPage(string leaderboardName, RankingReaderFilter rankingFilter, int maxResults, Action<EUserGameCenterResult, RankingReaderPage> completionCallback);
    }
}
