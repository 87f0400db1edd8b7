/*
 * One row of a leaderboard page: the player's rank, name, score and relation to the local player.
 */
namespace Valbezo
{
	public class RankingRow
	{
		public uint rank;
		public string displayRank;
		public string username;
		public string rating;
		public EUserLinkType userLinkType;
		public string imageUri;
	}
}
