/*
 * One fake leaderboard of the debug game center: a number of made-up players (every tenth one a
 * friend) with fixed scores, and the local player once a score has been submitted. Kept in memory
 * for the session only.
 */
using System.Collections.Generic;

namespace Valbezo
{
	public class UserGameCenterFakeRankings
	{
		private class FakePlayer
		{
			public string name;
			public long score;
			public EUserLinkType linkType;
		}

		private const string _localPlayerName = "Me";
		private List<FakePlayer> _players = new List<FakePlayer>();
		private FakePlayer _localPlayer = null;

		public UserGameCenterFakeRankings(int numberOfFakePlayers)
		{
			// A fixed seed, so the fake players and scores are the same from one run to the next.
			System.Random random = new System.Random(numberOfFakePlayers);
			for (int i = 0; i < numberOfFakePlayers; i++)
			{
				FakePlayer player = new FakePlayer();
				player.linkType = (i % 10 == 0) ? EUserLinkType.Friend : EUserLinkType.Other;
				player.name = (player.linkType == EUserLinkType.Friend ? "Friend " : "Player ") + (i + 1).ToString("000");
				player.score = random.Next(50, 5000);
				_players.Add(player);
			}
		}

		/// <summary>
		/// Keeps the best score the local player has submitted.
		/// </summary>
		public void SubmitUserScore(long score)
		{
			if (_localPlayer == null)
			{
				_localPlayer = new FakePlayer();
				_localPlayer.name = _localPlayerName;
				_localPlayer.score = score;
				_localPlayer.linkType = EUserLinkType.Me;
				_players.Add(_localPlayer);
			}
			else if (score > _localPlayer.score)
			{
				_localPlayer.score = score;
			}
		}

		/// <summary>
		/// The board best score first, ranked from 1; friendsOnly keeps the local player and friends.
		/// The local player ranks before others of equal score.
		/// </summary>
		public List<RankingRow> GetSortedRows(bool friendsOnly)
		{
			List<FakePlayer> players = _players.FindAll(p => !friendsOnly || p.linkType != EUserLinkType.Other);
			List<FakePlayer> sorted = new List<FakePlayer>();
			foreach (FakePlayer player in players)
			{
				int index = sorted.FindIndex(p => p.score < player.score || (p.score == player.score && player.linkType == EUserLinkType.Me));
				sorted.Insert(index < 0 ? sorted.Count : index, player);
			}

			List<RankingRow> rows = new List<RankingRow>();
			for (int i = 0; i < sorted.Count; i++)
			{
				RankingRow row = new RankingRow();
				row.rank = (uint)(i + 1);
				row.displayRank = row.rank.ToString();
				row.username = sorted[i].name;
				row.rating = sorted[i].score.ToString();
				row.userLinkType = sorted[i].linkType;
				row.imageUri = string.Empty;
				rows.Add(row);
			}
			return rows;
		}
	}
}
