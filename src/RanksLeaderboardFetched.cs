/// <summary>
/// Social network event that carries one fetched ranks LeaderboardManager.Leaderboard in a public
/// field.
/// </summary>
public class RanksLeaderboardFetched : SocialNetworkEvent
{
	public LeaderboardManager.Leaderboard Leaderboard;
}
