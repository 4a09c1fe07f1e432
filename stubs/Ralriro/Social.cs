// Stand-in for the SDK's friends, social requests and leaderboards: the signed-in account's Facebook
// friends are StandInAccounts.Friends while the stand-in Facebook user is linked, none otherwise.
using System;
using System.Collections.Generic;

namespace Ralriro
{
	public class Friends
	{
		public enum IsConnectedError { IsConnectedErrorNotLoggedIn, IsConnectedErrorNotConnected }
		public enum ConnectError { ConnectErrorFailed }
	}

	public class ServiceFriends : Friends
	{
		public delegate void IsConnectedSuccessCallback(User.SocialNetwork network, User.SocialNetworkProfile profileInIdentity, User.SocialNetworkProfile profileInDevice);
		public delegate void IsConnectedErrorCallback(User.SocialNetwork network, User.SocialNetworkProfile profileInIdentity, User.SocialNetworkProfile profileInDevice, IsConnectedError error);
		public delegate void ConnectSuccessCallback(User.SocialNetwork network, User.SocialNetworkProfile profile);
		public delegate void ConnectFailureCallback(User.SocialNetwork network, ConnectError error);
		public delegate void GetFriendsSuccessCallback(Users friends);
		public delegate void GetFriendsErrorCallback(int error);

		readonly ServiceIdentity m_identity;
		/// <summary>The linked profile whose friends this device has connected; a new Facebook login needs Connect again.</summary>
		User.SocialNetworkProfile m_connected;

		internal ServiceFriends(ServiceIdentity identity) { m_identity = identity; }

		public void IsConnected(User.SocialNetwork network, IsConnectedSuccessCallback success, IsConnectedErrorCallback error)
		{
			SdkQueue.Post(() =>
			{
				User.SocialNetworkProfile profile = m_identity.FacebookProfile;
				if (profile != null && profile == m_connected)
				{
					success(network, profile, m_connected);
				}
				else
				{
					error(network, profile, m_connected, m_identity.AccountId == null ? IsConnectedError.IsConnectedErrorNotLoggedIn : IsConnectedError.IsConnectedErrorNotConnected);
				}
			});
		}

		/// <summary>Connects the friends of the linked network; fails while no Facebook login is linked.</summary>
		public void Connect(User.SocialNetwork network, ConnectSuccessCallback success, ConnectFailureCallback failure)
		{
			SdkQueue.Post(() =>
			{
				m_connected = m_identity.FacebookProfile;
				if (m_connected != null) success(network, m_connected);
				else failure(network, ConnectError.ConnectErrorFailed);
			});
		}

		public void GetFriends(GetFriendsSuccessCallback success, GetFriendsErrorCallback error)
		{
			SdkQueue.Post(() =>
			{
				if (m_identity.AccountId == null) error(ServiceIdentity.ErrorNotLoggedIn);
				else success(m_identity.Friends());
			});
		}
	}

	/// <summary>The friends list as last fetched; Initialize reports it fetched on a later frame.</summary>
	public class ServiceFriendsCache
	{
		readonly ServiceIdentity m_identity;

		internal ServiceFriendsCache(ServiceIdentity identity) { m_identity = identity; }
		public void Initialize(Action onFriendsChanged) { SdkQueue.Post(onFriendsChanged); }
		public Users GetFriends() { return m_identity.Friends(); }
	}

	public class Social
	{
		public enum Service { ServiceFacebook }

		public class AppRequest
		{
			public enum UserInteractionMode { PromptConfirmationSuggested, NoConfirmation }

			public string Title;
			public string Message;
			public StringList UserIds;
			public UserInteractionMode InteractionMode;
		}

		public class Response
		{
			public enum ResultType { Success, Cancelled, Failed }

			public ResultType Result;
		}

		public delegate void AppRequestCallback(Response response);

		readonly ServiceIdentity m_identity;
		static string[] s_picked;

		static Social() { UnityEngine.Engine.OnReset += () => s_picked = null; }
		internal Social(ServiceIdentity identity) { m_identity = identity; }

		/// <summary>A test's own call: the friends the user picks when the next requests ask (until the engine is reset).</summary>
		public static void StandInPickFriends(params string[] facebookIds) { s_picked = facebookIds; }

		/// <summary>
		/// Fails without a linked Facebook login. Without recipients the network asks the user to
		/// pick friends; unless a test has given the pick, nobody is there and it ends as cancelled.
		/// </summary>
		public void SendAppRequest(AppRequest request, Service service, AppRequestCallback callback)
		{
			Response response = new Response { Result = Response.ResultType.Success };
			if (m_identity.FacebookProfile == null)
			{
				response.Result = Response.ResultType.Failed;
			}
			else if ((request.UserIds == null || request.UserIds.Count == 0) && (s_picked == null || s_picked.Length == 0))
			{
				response.Result = Response.ResultType.Cancelled;
			}
			SdkQueue.Post(() => callback(response));
		}
	}

	public class LeaderboardEntry
	{
		public string AccountId { get; internal set; }
		public string Name { get; internal set; }
		public int Score { get; internal set; }
	}

	/// <summary>
	/// Named score boards on the maker's backend, which keeps each account's best score per board
	/// for the life of the process. A stand-in friend that has not submitted to a board scores from
	/// its account id and the board's name.
	/// </summary>
	public class ServiceLeaderboard
	{
		public delegate void SubmitSuccessCallback(string board, int bestScore);
		public delegate void FetchSuccessCallback(string board, List<LeaderboardEntry> scores);
		public delegate void ErrorCallback(int error, string message);

		static readonly Dictionary<string, int> s_best = new Dictionary<string, int>();
		readonly ServiceIdentity m_identity;

		internal ServiceLeaderboard(ServiceIdentity identity) { m_identity = identity; }

		/// <summary>A test's own call: another account's game submits its score (e.g. a friend's last level to the map board).</summary>
		public static void StandInSubmitScore(string accountId, string board, int score) { Submit(board + "\n" + accountId, score); }

		static void Submit(string key, int score)
		{
			int best;
			s_best[key] = s_best.TryGetValue(key, out best) ? Math.Max(best, score) : score;
		}

		public void SubmitScore(string board, int score, SubmitSuccessCallback success, ErrorCallback error)
		{
			SdkQueue.Post(() =>
			{
				if (m_identity.AccountId == null)
				{
					error(ServiceIdentity.ErrorNotLoggedIn, "not logged in");
					return;
				}
				string key = board + "\n" + m_identity.AccountId;
				Submit(key, score);
				success(board, s_best[key]);
			});
		}

		/// <summary>The best scores submitted by the player and the linked friends, highest first.</summary>
		public void FetchScores(string board, FetchSuccessCallback success, ErrorCallback error)
		{
			SdkQueue.Post(() =>
			{
				if (m_identity.AccountId == null)
				{
					error(ServiceIdentity.ErrorNotLoggedIn, "not logged in");
					return;
				}
				List<LeaderboardEntry> scores = new List<LeaderboardEntry>();
				int best;
				if (s_best.TryGetValue(board + "\n" + m_identity.AccountId, out best))
				{
					scores.Add(new LeaderboardEntry { AccountId = m_identity.AccountId, Name = m_identity.GetUserProfile().DisplayName, Score = best });
				}
				foreach (User friend in m_identity.Friends())
				{
					string id = friend.GetAccountId();
					if (s_best.TryGetValue(board + "\n" + id, out best))
					{
						scores.Add(new LeaderboardEntry { AccountId = id, Name = friend.GetName(User.Type.TypeSocial), Score = best });
					}
				}
				scores.Sort((a, b) => b.Score.CompareTo(a.Score));
				success(board, scores);
			});
		}
	}
}
