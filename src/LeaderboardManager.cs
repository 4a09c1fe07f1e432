using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// The friends' scores on the SDK's leaderboards, by board name: one board per level (its level
/// data name), the map board (the last unlocked level index) and the stars board (all stars). A
/// fetched board is fresh until a login change; a fetch sends MapLeaderboardFetched or
/// RanksLeaderboardFetched for those two boards, and LeaderboardFetched for every board. Nothing
/// else asks for the map board, so it is fetched here whenever the social network connects or the
/// friends refresh.
/// </summary>
public class LeaderboardManager : SingletonMonoBehaviour<LeaderboardManager, SingletonPolicyDontDestroy>
{
	public const string MAP_LEADERBOARD_NAME = "map";
	public const string STARS_LEADERBOARD_NAME = "stars";

	public class Leaderboard
	{
		/// <summary>Highest first.</summary>
		public List<LeaderboardScore> Scores { get; set; }
		public bool IsFresh { get; set; }
		public string LevelDataName { get; set; }
	}

	public class LeaderboardScore
	{
		public int Score { get; set; }
		public string AccountId { get; set; }
		public string Name { get; set; }
		public bool IsPlayer { get; set; }

		/// <summary>The player's scores are those of the SDK account or of the signed-in social user.</summary>
		public LeaderboardScore(int score, string accountId)
		{
			Score = score;
			AccountId = accountId;
			Ralriro.UserProfile profile = Hatch.ServiceIdentity.GetUserProfile();
			IsPlayer = !string.IsNullOrEmpty(accountId)
				&& ((profile != null && accountId == profile.GetSharedAccountId())
					|| accountId == SingletonMonoBehaviour<SocialFriends, SingletonPolicyDontDestroy>.Instance.CurrentUserId());
		}

		/// <summary>Null when the account is not among the current friends.</summary>
		public static SocialFriend GetSocialFriendByAccountId(string accountId)
		{
			return SingletonMonoBehaviour<SocialFriends, SingletonPolicyDontDestroy>.Instance.AllFriends.Find(f => f.Id == accountId);
		}
	}

	Dictionary<string, Leaderboard> m_leaderboards = new Dictionary<string, Leaderboard>();

	protected override void Awake()
	{
		base.Awake();
		EventManager.Connect<SocialNetworkConnected>(OnSocialNetworkEvent);
		EventManager.Connect<SocialNetworkIsConnected>(OnSocialNetworkEvent);
		EventManager.Connect<SocialFriendsRefreshed>(OnSocialNetworkEvent);
	}

	protected override void OnDestroy()
	{
		EventManager.Disconnect<SocialNetworkConnected>(OnSocialNetworkEvent);
		EventManager.Disconnect<SocialNetworkIsConnected>(OnSocialNetworkEvent);
		EventManager.Disconnect<SocialFriendsRefreshed>(OnSocialNetworkEvent);
		base.OnDestroy();
	}

	void OnSocialNetworkEvent(SocialNetworkEvent e)
	{
		if (e.IsSuccess)
		{
			FetchScores(MAP_LEADERBOARD_NAME, "level");
		}
	}

	/// <summary>Null until the board has been fetched (or after ClearAllLeaderboards).</summary>
	public Leaderboard GetLeaderboard(string name)
	{
		Leaderboard leaderboard;
		return m_leaderboards.TryGetValue(name, out leaderboard) ? leaderboard : null;
	}

	public bool IsLeaderboardReadyToShow(string name)
	{
		Leaderboard leaderboard = GetLeaderboard(name);
		return leaderboard != null && leaderboard.IsFresh;
	}

	/// <summary>True while nobody but the player has a score on the board.</summary>
	public bool IsLeaderboardEmpty(string name)
	{
		Leaderboard leaderboard = GetLeaderboard(name);
		return leaderboard == null || !leaderboard.Scores.Exists(s => !s.IsPlayer);
	}

	/// <summary>
	/// Asks the SDK for the board's scores (the player's and the friends'). The type names the kind
	/// of board; every board the game has is a "level" board, and the SDK knows boards by name.
	/// </summary>
	public void FetchScores(string name, string type)
	{
		Hatch.ServiceLeaderboard.FetchScores(name,
			(board, entries) =>
			{
				Leaderboard leaderboard = new Leaderboard
				{
					Scores = new List<LeaderboardScore>(),
					IsFresh = true,
					LevelDataName = name,
				};
				StringBuilder text = new StringBuilder(name);
				foreach (Ralriro.LeaderboardEntry entry in entries)
				{
					leaderboard.Scores.Add(new LeaderboardScore(entry.Score, entry.AccountId) { Name = entry.Name });
					text.Append('\n').Append(entry.AccountId).Append(' ').Append(entry.Name).Append(' ').Append(entry.Score);
				}
				m_leaderboards[name] = leaderboard;
				DebugPanel.s_lastHatchLeaderboardData = text.ToString();
				SendFetched(name, leaderboard, null);
			},
			(error, message) =>
			{
				Debug.LogWarning("LeaderboardManager: fetching " + name + " failed: " + error + " " + message);
				SendFetched(name, null, message);
			});
	}

	static void SendFetched(string name, Leaderboard leaderboard, string error)
	{
		bool isSuccess = leaderboard != null;
		if (name == MAP_LEADERBOARD_NAME)
		{
			EventManager.SendEvent(new MapLeaderboardFetched { IsSuccess = isSuccess, Error = error, Leaderboard = leaderboard });
		}
		else if (name == STARS_LEADERBOARD_NAME)
		{
			EventManager.SendEvent(new RanksLeaderboardFetched { IsSuccess = isSuccess, Error = error, Leaderboard = leaderboard });
		}
		EventManager.SendEvent(new LeaderboardFetched { IsSuccess = isSuccess, Error = error, Leaderboard = leaderboard });
	}

	/// <summary>The SDK keeps the best score the player submitted to each board.</summary>
	public void SubmitScore(string name, int score)
	{
		Hatch.ServiceLeaderboard.SubmitScore(name, score,
			(board, bestScore) => { },
			(error, message) => Debug.LogWarning("LeaderboardManager: submitting to " + name + " failed: " + error + " " + message));
	}

	/// <summary>
	/// A new best on a level: submitted, and put into the level's board at once (if fetched), so the
	/// board shows it before the next fetch.
	/// </summary>
	public void AddMyScoresToLeaderboard(string levelDataName, int score)
	{
		SubmitScore(levelDataName, score);
		Leaderboard leaderboard = GetLeaderboard(levelDataName);
		if (leaderboard == null)
		{
			return;
		}
		LeaderboardScore mine = leaderboard.Scores.Find(s => s.IsPlayer);
		if (mine == null)
		{
			Ralriro.UserProfile profile = Hatch.ServiceIdentity.GetUserProfile();
			mine = new LeaderboardScore(score, profile != null ? profile.GetSharedAccountId() : SocialFriends.Instance.CurrentUserId());
			leaderboard.Scores.Add(mine);
		}
		mine.Score = Mathf.Max(mine.Score, score);
		leaderboard.Scores.Sort((a, b) => b.Score.CompareTo(a.Score));
	}

	/// <summary>After a login change: each board is fetched again before it shows.</summary>
	public void MarkAllLeaderboardsAsNotFresh()
	{
		foreach (Leaderboard leaderboard in m_leaderboards.Values)
		{
			leaderboard.IsFresh = false;
		}
	}

	public void ClearAllLeaderboards()
	{
		m_leaderboards.Clear();
	}
}
