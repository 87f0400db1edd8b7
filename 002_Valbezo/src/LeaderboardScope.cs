/// <summary>
/// Leaderboard ranges: global all time, week or day, or friends all time.
/// </summary>
public enum LeaderboardScope
{
	GlobalAllTime,
	GlobalWeek,
	GlobalDay,
	FriendsAllTime
}
