/// <summary>
/// Social network event that carries one fetched map LeaderboardManager.Leaderboard in a public
/// field.
/// </summary>
public class MapLeaderboardFetched : SocialNetworkEvent
{
	public LeaderboardManager.Leaderboard Leaderboard;
}
