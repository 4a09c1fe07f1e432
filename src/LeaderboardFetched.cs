/// <summary>
/// Social network event that carries one fetched LeaderboardManager.Leaderboard in a public field.
/// </summary>
public class LeaderboardFetched : SocialNetworkEvent
{
	public LeaderboardManager.Leaderboard Leaderboard;
}
