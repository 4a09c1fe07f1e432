// Stand-in for Google Play Games: a sign-in and achievements service that signs in at once and keeps what is reported.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames.BasicApi
{
	public enum UIStatus { Valid = 1, NotAuthorized = -3 }
}

namespace GooglePlayGames
{
	using GooglePlayGames.BasicApi;

	public class PlayGamesLocalUser : ILocalUser
	{
		public string userName { get { return "Play Games Player"; } }
		public string id { get { return "g01"; } }
		public bool authenticated { get; internal set; }
	}

	public class PlayGamesAchievement : IAchievement
	{
		public string id { get; set; }
		public double percentCompleted { get; set; }
		public bool completed { get { return percentCompleted >= 100.0; } }
	}

	public class PlayGamesPlatform : ISocialPlatform
	{
		static PlayGamesPlatform s_instance;

		static PlayGamesPlatform()
		{
			Engine.OnReset += () => s_instance = null;
		}

		public static bool DebugLogEnabled { get; set; }

		public static PlayGamesPlatform Instance
		{
			get { return s_instance ?? (s_instance = new PlayGamesPlatform()); }
		}

		/// <summary>Makes this platform the one UnityEngine.Social forwards to.</summary>
		public static PlayGamesPlatform Activate()
		{
			Social.Active = Instance;
			return Instance;
		}

		readonly PlayGamesLocalUser m_user = new PlayGamesLocalUser();
		readonly Dictionary<string, string> m_idMap = new Dictionary<string, string>();
		readonly Dictionary<string, PlayGamesAchievement> m_achievements = new Dictionary<string, PlayGamesAchievement>();

		/// <summary>Every progress report (by service id) and score report, in order.</summary>
		public readonly List<KeyValuePair<string, double>> ReportedProgress = new List<KeyValuePair<string, double>>();
		public readonly List<KeyValuePair<string, long>> ReportedScores = new List<KeyValuePair<string, long>>();
		/// <summary>The screens shown to a signed-in player: "achievements", or a leaderboard id ("leaderboards" for all).</summary>
		public readonly List<string> ShownUI = new List<string>();

		public ILocalUser localUser { get { return m_user; } }

		/// <summary>Signs in, silently or not; the callback runs at once with the result.</summary>
		public void Authenticate(Action<bool> callback, bool silent = false)
		{
			m_user.authenticated = true;
			if (callback != null) callback(true);
		}

		/// <summary>Reports made with fromId go to the service as toId.</summary>
		public void AddIdMapping(string fromId, string toId)
		{
			m_idMap[fromId] = toId;
		}

		public void ShowAchievementsUI(Action<UIStatus> callback)
		{
			if (m_user.authenticated) ShownUI.Add("achievements");
			if (callback != null) callback(m_user.authenticated ? UIStatus.Valid : UIStatus.NotAuthorized);
		}

		public void ShowLeaderboardUI(string leaderboardId, Action<UIStatus> callback)
		{
			if (m_user.authenticated) ShownUI.Add(leaderboardId ?? "leaderboards");
			if (callback != null) callback(m_user.authenticated ? UIStatus.Valid : UIStatus.NotAuthorized);
		}

		/// <summary>Keeps the highest progress per achievement; answers whether the player is signed in.</summary>
		public void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			if (m_user.authenticated)
			{
				string id = MapId(achievementID);
				ReportedProgress.Add(new KeyValuePair<string, double>(id, progress));
				PlayGamesAchievement a;
				if (!m_achievements.TryGetValue(id, out a))
				{
					a = new PlayGamesAchievement { id = id };
					m_achievements[id] = a;
				}
				a.percentCompleted = Math.Max(a.percentCompleted, progress);
			}
			if (callback != null) callback(m_user.authenticated);
		}

		/// <summary>The achievements reported so far, with their progress.</summary>
		public void LoadAchievements(Action<IAchievement[]> callback)
		{
			IAchievement[] result = new IAchievement[m_achievements.Count];
			int i = 0;
			foreach (PlayGamesAchievement a in m_achievements.Values)
				result[i++] = new PlayGamesAchievement { id = a.id, percentCompleted = a.percentCompleted };
			if (callback != null) callback(result);
		}

		public void ReportScore(long score, string board, Action<bool> callback)
		{
			if (m_user.authenticated) ReportedScores.Add(new KeyValuePair<string, long>(MapId(board), score));
			if (callback != null) callback(m_user.authenticated);
		}

		string MapId(string id)
		{
			string mapped;
			return id != null && m_idMap.TryGetValue(id, out mapped) ? mapped : id;
		}
	}
}
