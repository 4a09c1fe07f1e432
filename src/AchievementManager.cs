/*
 * Keeps a local cache of achievement progress and forwards reports to an IAchievementService,
 * which Awake builds as the Android implementation and fills with id mappings. Start may sign in,
 * depending on an inspector threshold and a stored preference. A successful sign-in raises an
 * event and refreshes the cache from the service. Report methods do nothing until the service is
 * authenticated. Progress is only sent when it rises above the cached value, and the cache changes
 * only in the service's success callback.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

public class AchievementManager : SingletonMonoBehaviour<AchievementManager, SingletonPolicyDontDestroy>
{
	[SerializeField]
	private int m_authOnStart = -1; // 0-by default, -1-disabled, 1+-x
	[SerializeField]
	private AchievementConfig[] m_configs;

	private IAchievementService m_service = null;

	private Dictionary<string, AchievementInfo> m_achievementsInfo = new Dictionary<string, AchievementInfo>();
	private Dictionary<string, AchievementConfig> m_configsMap = new Dictionary<string, AchievementConfig>();

	protected override void Awake()
	{
		base.Awake();

		// ToDictionary throws if two configs share an id, and ReportProgress later needs an entry
		// for every id it is given.
		m_configsMap = m_configs.ToDictionary(x => x.m_id);
		m_service = new AchievementServiceAndroidImpl();
		var service = m_service as AchievementServiceAndroidImpl;
		service.AddIdMapping("mirrorbuster", "YOUR_ACHIEVEMENT_ID_1");
		service.AddIdMapping("treasurehunter", "YOUR_ACHIEVEMENT_ID_2");
		service.AddIdMapping("diamonddigger", "YOUR_ACHIEVEMENT_ID_3");
		service.AddIdMapping("connectfacebook", "YOUR_ACHIEVEMENT_ID_4");
		service.AddIdMapping("connecttwitter", "YOUR_ACHIEVEMENT_ID_5");
		service.AddIdMapping("sendbrag", "YOUR_ACHIEVEMENT_ID_6");
		service.AddIdMapping("sendlife", "YOUR_ACHIEVEMENT_ID_7");
		service.AddIdMapping("stars", "YOUR_LEADERBOARD_ID_1");
	}

	private void Start()
	{
		if (ShouldAuthOnStart())
		{
			// The stored flag defaults to 1, so sign-in is tried until the service records a
			// failed interactive attempt as 0.
			if (PlayerPrefs.GetInt(AchievementServiceAndroidImpl.KeyShouldAuthOnStart, 1) == 1)
			{
				Authenticate();
			}
		}
	}

	public bool ShouldAuthOnStart()
	{
		return m_authOnStart >= 0 && SingletonMonoBehaviour<GameProgress,SingletonPolicyDontDestroy>.Instance.GetGameStartsCount() >= m_authOnStart;
	}

	public void Authenticate()
	{
		if (!m_service.IsAuthenticated)
		{
			m_service.Authenticate((
				bool success)
				=>
				{
					if (success)
					{
						EventManager.SendSimpleEvent(Events.AchievementManagerAuthenticated);
						m_service.LoadAchievements(data =>
						{
							foreach (var achievement in data)
							{
								if (m_achievementsInfo.ContainsKey(achievement.Id))
								{
									m_achievementsInfo[achievement.Id] = achievement;
								}
								else
								{
									m_achievementsInfo.Add(achievement.Id, achievement);
								}
							}
						});
					}
				});
		}
	}

	public void ShowAchievementUI()
	{
		m_service.ShowAchievementUI();
	}

	public void ShowLeaderboardUI()
	{
		m_service.ShowLeaderboardUI();
	}

	public void ReportProgress(string achievementId, int completedAmount)
	{
		if (m_service.IsAuthenticated)
		{
			// Throws KeyNotFoundException when the id has no config.
			var limit = m_configsMap[achievementId].m_limit;
			if (!m_achievementsInfo.ContainsKey(achievementId))
			{
				m_achievementsInfo.Add(achievementId, new AchievementInfo(achievementId, 0, false));
			}
			var info = m_achievementsInfo[achievementId];
			if (!info.Completed)
			{
				// Example: completedAmount 30 with limit 120 gives 25 percent; amounts beyond the
				// limit clamp to 100.
				var progress = Mathf.Clamp(100f * completedAmount / limit, 0f, 100f);
				if (progress > info.PercentCompleted)
				{
					m_service.ReportProgress(achievementId, progress, (
						bool success)
						=>
						{
							if (success)
							{
								// Max keeps the cache from dropping if a higher report's callback
								// already ran.
								info.PercentCompleted = Math.Max(progress, info.PercentCompleted);
								info.Completed = info.PercentCompleted >= 100;
							}
						});
				}
			}
		}
	}

	public void ReportUnlocked(string achievementId)
	{
		if (m_service.IsAuthenticated)
		{
			if (!m_achievementsInfo.ContainsKey(achievementId))
			{
				m_achievementsInfo.Add(achievementId, new AchievementInfo(achievementId, 0, false));
			}
			var info = m_achievementsInfo[achievementId];
			// The cache is marked complete only after the service confirms.
			m_service.ReportUnlocked(achievementId, (
				bool success)
				=>
				{
					if (success)
					{
						info.PercentCompleted = 100.0;
						info.Completed = true;
					}
				});
		}
	}

	public void ReportScore(long score, string board)
	{
		if (m_service.IsAuthenticated)
		{
			m_service.ReportScore(score, board, null);
		}
	}

	public void ResetAchievements()
	{
		if (m_service.IsAuthenticated)
		{
			m_service.ResetAchievements();
			foreach (var item in m_achievementsInfo.Values)
			{
				item.PercentCompleted = 0;
				item.Completed = false;
			}
		}
	}
}
