/*
 * A page of the debug game center's fake leaderboard: up to maxResults rows, taken from the top of
 * the board, or for the "around me" filters from a window centred on the local player (from the
 * top while the player has no score). Friends filters keep the player and friends. The span is
 * not used: the fake scores have no date.
 */
using System.Collections.Generic;

namespace Valbezo
{
	public class DebugRankingReaderPage : RankingReaderPage
	{
		private List<RankingRow> _rows;
		private int _totalSize;

		public DebugRankingReaderPage(UserGameCenterFakeRankings rankings, RankingReaderFilter filter, int maxResults)
		{
			bool friendsOnly = filter.Population == ERankingReaderPopulationFilter.FriendsAroundMe || filter.Population == ERankingReaderPopulationFilter.FriendsTop;
			bool aroundMe = filter.Population == ERankingReaderPopulationFilter.FriendsAroundMe || filter.Population == ERankingReaderPopulationFilter.WorldAroundMe;
			List<RankingRow> allRows = rankings.GetSortedRows(friendsOnly);
			_totalSize = allRows.Count;

			int start = 0;
			int meIndex = allRows.FindIndex(r => r.userLinkType == EUserLinkType.Me);
			if (aroundMe && meIndex >= 0)
			{
				start = System.Math.Max(0, System.Math.Min(meIndex - maxResults / 2, allRows.Count - maxResults));
			}
			_rows = allRows.GetRange(start, System.Math.Min(maxResults, allRows.Count - start));
		}

		public int PageSize
		{
			get { return _rows.Count; }
		}

		public int LeaderboardTotalSize
		{
			get { return _totalSize; }
		}

		public bool GetRow(int index, out RankingRow rowData)
		{
			if (index < 0 || index >= _rows.Count)
			{
				rowData = null;
				return false;
			}
			rowData = _rows[index];
			return true;
		}

		public void ReadMore(int maxResults, ERankingReaderDirection direction, System.Action<EUserGameCenterResult, RankingReaderPage> completionCallback)
		{
			ValbezoDebug.LogWarning("[DebugRankingReaderPage] ReadMore is not supported");
			if (completionCallback != null)
			{
				completionCallback(EUserGameCenterResult.ErrorFeatureNotSupported, null);
			}
		}
	}
}
