using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using JsonFx.Json;
using UnityEngine;

/// <summary>
/// The player's progress, kept as one JSON record under the PlayerPrefs key "GameProgress"
/// (written on every change) plus "LoadingScreenRotation", which DebugPanel also writes. The
/// server's player status is merged in: per-level score and stars, the last level index and the
/// extra lives keep the larger value, its flags count as keys IsFirstTime has seen, the daily
/// reward time and support id are taken over.
///
/// Dialog throttles. "Game clock" is the date at launch plus Time.realtimeSinceStartup, so it runs
/// under pause popups and its dates, kept in the record, carry across restarts.
/// - Send lives: from level index m_sendLivesFirstLevel on, at most once per m_sendLivesIntervalHours.
/// - Facebook promo: on unlocking level index m_facebookPromoFirstLevel or later while no network is
///   connected; a postpone waits m_facebookPromoPostponeLevels more unlocked levels.
/// - App rater: from level index m_appRaterFirstLevel on until shown (fun or feedback sent); a
///   postpone waits m_appRaterPostponeLevels more unlocked levels.
/// - Notifications: until registered; a postpone waits m_notificationPostponeHours.
/// A game start is counted at each launch; a session at each launch and each return from the
/// background.
/// </summary>
public class GameProgress : SingletonMonoBehaviour<GameProgress, SingletonPolicyDontDestroy>
{
	const string KeyProgress = "GameProgress";
	const string KeyLoadingScreenRotation = "LoadingScreenRotation";

	/// <summary>The saved record; its public fields are the JSON's names.</summary>
	class Data
	{
		public int lastLevelIndex;
		public int lastPlayedLevel;
		public Dictionary<string, srv.LevelProgress> levels = new Dictionary<string, srv.LevelProgress>();
		public Dictionary<string, int> levelStarts = new Dictionary<string, int>();
		public int sessions;
		public int gameStarts;
		/// <summary>Keys IsFirstTime has answered, and the server's flags.</summary>
		public List<string> seenKeys = new List<string>();
		public int brokenMirrors;
		public int collectedTreasureboxes;
		public int collectedDiamonds;
		/// <summary>Purchase id to item product id, for purchases the server has not settled.</summary>
		public Dictionary<string, string> buyingItems = new Dictionary<string, string>();
		public int isAdultUser = -1;
		public int extraLives;
		public string supportId = string.Empty;
		public string sendLivesShownDate = string.Empty;
		public int facebookPromoNextLevel;
		public bool appRaterShown;
		public int appRaterNextLevel;
		public bool notificationRegistered;
		public string notificationNextDate = string.Empty;
	}

	[SerializeField] int m_sendLivesFirstLevel = 5;
	[SerializeField] float m_sendLivesIntervalHours = 24f;
	[SerializeField] int m_facebookPromoFirstLevel = 3;
	[SerializeField] int m_facebookPromoPostponeLevels = 5;
	[SerializeField] int m_appRaterFirstLevel = 10;
	[SerializeField] int m_appRaterPostponeLevels = 10;
	[SerializeField] float m_notificationPostponeHours = 24f;

	Data m_data;
	DateTime m_launchDate;
	/// <summary>Server time (ms since 1970, UTC) of the next free daily spin; -1 until a status arrives.</summary>
	long m_dailyRewardNextTimeMillis = -1;

	/// <summary>Loaded on first use, as another singleton's Awake may come before this one's.</summary>
	Data Progress
	{
		get
		{
			if (m_data == null)
			{
				m_data = JsonReader.Deserialize<Data>(PlayerPrefs.GetString(KeyProgress)) ?? new Data();
			}
			return m_data;
		}
	}

	DateTime Now
	{
		get { return m_launchDate.AddSeconds(Time.realtimeSinceStartup); }
	}

	protected override void Awake()
	{
		base.Awake();
		m_launchDate = DateTime.UtcNow.AddSeconds(-Time.realtimeSinceStartup);
		Progress.gameStarts++;
		Progress.sessions++;
		Save();
		GameClient.OnPlayerStatusUpdate += OnPlayerStatusUpdate;
	}

	protected override void OnDestroy()
	{
		GameClient.OnPlayerStatusUpdate -= OnPlayerStatusUpdate;
		base.OnDestroy();
	}

	void OnApplicationPause(bool pause)
	{
		if (!pause)
		{
			Progress.sessions++;
			Save();
		}
	}

	void OnPlayerStatusUpdate(srv.PlayerStatusResponse status)
	{
		int stars = CountAllStars();
		bool changed = false;
		if (status.progress != null)
		{
			foreach (KeyValuePair<string, srv.LevelProgress> level in status.progress)
			{
				changed |= StoreLevel(level.Key, level.Value.score, level.Value.stars, true);
			}
		}
		if (status.lastLevelIndex > Progress.lastLevelIndex)
		{
			Progress.lastLevelIndex = status.lastLevelIndex;
			changed = true;
		}
		if (status.dailyReward != null && status.dailyReward.nextTimeMillis != m_dailyRewardNextTimeMillis)
		{
			m_dailyRewardNextTimeMillis = status.dailyReward.nextTimeMillis;
			changed = true;
		}
		if (status.flags != null)
		{
			foreach (string flag in status.flags.Where(f => !Progress.seenKeys.Contains(f)))
			{
				Progress.seenKeys.Add(flag);
				changed = true;
			}
		}
		// Extra lives bought here are granted locally, so the larger count is kept.
		if (status.extraLives > Progress.extraLives)
		{
			Progress.extraLives = status.extraLives;
			changed = true;
		}
		if (!string.IsNullOrEmpty(status.supportId) && status.supportId != Progress.supportId)
		{
			Progress.supportId = status.supportId;
			changed = true;
		}

		if (changed)
		{
			Save();
			SendStarsIfChanged(stars);
			EventManager.SendSimpleEvent(Events.GameProgressUpdated);
		}
	}

	/// <summary>Stores the level's score and stars, keeping the best when keepBest; true on a change.</summary>
	bool StoreLevel(string levelDataName, int score, int stars, bool keepBest)
	{
		srv.LevelProgress level;
		if (!Progress.levels.TryGetValue(levelDataName, out level))
		{
			level = new srv.LevelProgress();
			Progress.levels.Add(levelDataName, level);
		}
		int newScore = keepBest ? Mathf.Max(level.score, score) : score;
		int newStars = keepBest ? Mathf.Max(level.stars, stars) : stars;
		bool changed = newScore != level.score || newStars != level.stars;
		level.score = newScore;
		level.stars = newStars;
		return changed;
	}

	void SendStarsIfChanged(int previousStars)
	{
		int stars = CountAllStars();
		if (stars != previousStars)
		{
			EventManager.SendEvent(new AllStarsUpdatedEvent() { m_count = stars });
		}
	}

	#region Levels
	public int LastLevelIndex
	{
		get { return Progress.lastLevelIndex; }
	}

	public void SetLastLevelIndex(int levelIndex)
	{
		Progress.lastLevelIndex = levelIndex;
		Save();
	}

	public int GetLastPlayedLevel()
	{
		return Progress.lastPlayedLevel;
	}

	public void SetLastPlayedLevel(int levelIndex)
	{
		Progress.lastPlayedLevel = levelIndex;
		Save();
	}

	public int GetLevelScore(string levelDataName)
	{
		srv.LevelProgress level;
		return Progress.levels.TryGetValue(levelDataName, out level) ? level.score : 0;
	}

	public void SetLevelScore(string levelDataName, int score)
	{
		SetLevelScore(levelDataName, score, true);
	}

	/// <summary>keepBest false writes the score even when it is lower than the stored one.</summary>
	public void SetLevelScore(string levelDataName, int score, bool keepBest)
	{
		StoreLevel(levelDataName, score, GetLevelStars(levelDataName), keepBest);
		Save();
	}

	public int GetLevelStars(string levelDataName)
	{
		srv.LevelProgress level;
		return Progress.levels.TryGetValue(levelDataName, out level) ? level.stars : 0;
	}

	/// <summary>Keeps the best stars.</summary>
	public void SetLevelStars(string levelDataName, int stars)
	{
		int previousStars = CountAllStars();
		StoreLevel(levelDataName, GetLevelScore(levelDataName), stars, true);
		Save();
		SendStarsIfChanged(previousStars);
	}

	public int CountAllStars()
	{
		return Progress.levels.Values.Sum(x => x.stars);
	}

	/// <summary>Completed when the level has a hero limit and the best score reaches it.</summary>
	public bool IsHeroChallengeCompleted(int levelIndex)
	{
		int limit = GameManager.Instance.GetLevelParams(levelIndex).m_starLimitHero;
		return limit > 0 && GetLevelScore(GameManager.Instance.GetLevelDataNameByLevelIndex(levelIndex)) >= limit;
	}

	public void IncLevelStartsCount(string levelDataName)
	{
		string key = levelDataName ?? string.Empty;
		Progress.levelStarts[key] = GetLevelStartsCount(key) + 1;
		Save();
	}

	public int GetLevelStartsCount(string levelDataName)
	{
		int count;
		return Progress.levelStarts.TryGetValue(levelDataName ?? string.Empty, out count) ? count : 0;
	}
	#endregion

	#region Counters
	public int GetSessionsCount()
	{
		return Progress.sessions;
	}

	public int GetGameStartsCount()
	{
		return Progress.gameStarts;
	}

	/// <summary>True on the first call for a key only; the key is kept.</summary>
	public bool IsFirstTime(string key)
	{
		if (Progress.seenKeys.Contains(key))
		{
			return false;
		}
		Progress.seenKeys.Add(key);
		Save();
		return true;
	}

	public void AddBrokenMirror(int colorIndex, int count)
	{
		Progress.brokenMirrors += count;
		Save();
	}

	public void AddCollectedTreasurebox(int colorIndex, int count)
	{
		Progress.collectedTreasureboxes += count;
		Save();
	}

	public void AddCollectedDiamond(int count)
	{
		Progress.collectedDiamonds += count;
		Save();
	}

	public int GetAllBrokenMirrorsCount()
	{
		return Progress.brokenMirrors;
	}

	public int GetAllCollectedTreasureboxesCount()
	{
		return Progress.collectedTreasureboxes;
	}

	public int GetAllCollectedDiamondsCount()
	{
		return Progress.collectedDiamonds;
	}

	public int GetExtraLivesCount()
	{
		return Progress.extraLives;
	}

	public void AddExtraLivesCount(int count)
	{
		Progress.extraLives += count;
		Save();
	}
	#endregion

	#region Purchases
	/// <summary>The id of an unsettled purchase of the product, or null.</summary>
	public string GetBuyItemInProgress(string itemProductId)
	{
		return Progress.buyingItems.Where(x => x.Value == itemProductId).Select(x => x.Key).FirstOrDefault();
	}

	public void StartBuyingItem(string uuid, string itemProductId)
	{
		Progress.buyingItems[uuid] = itemProductId;
		Save();
	}

	public void CompleteBuyingItem(string uuid)
	{
		Progress.buyingItems.Remove(uuid);
		Save();
	}
	#endregion

	/// <summary>An index in [0, count) taken from "LoadingScreenRotation", which then moves on by one.</summary>
	public int GetLoadingScreenRotation(int count)
	{
		int index = ((PlayerPrefs.GetInt(KeyLoadingScreenRotation, 0) % count) + count) % count;
		PlayerPrefs.SetInt(KeyLoadingScreenRotation, (index + 1) % count);
		return index;
	}

	#region Dialogs
	public bool HasToShowSendLivesDialog()
	{
		return LastLevelIndex >= m_sendLivesFirstLevel && !IsBefore(ReadDate(Progress.sendLivesShownDate).AddHours(m_sendLivesIntervalHours));
	}

	public void RegisterSendLivesDialogOpened()
	{
		Progress.sendLivesShownDate = WriteDate(Now);
		Save();
	}

	public bool HasToShowFacebookPromoDialog(int levelIndex)
	{
		return levelIndex >= m_facebookPromoFirstLevel && levelIndex >= Progress.facebookPromoNextLevel
			&& SocialFriends.Instance.CurrentSocialNetworkStatus != SocialEnums.NetworkStatus.Connected;
	}

	public void PostponeFacebookPromoDialog()
	{
		Progress.facebookPromoNextLevel = LastLevelIndex + m_facebookPromoPostponeLevels;
		Save();
	}

	public bool HasToShowAppRater()
	{
		return !Progress.appRaterShown && LastLevelIndex >= m_appRaterFirstLevel && LastLevelIndex >= Progress.appRaterNextLevel;
	}

	public void SetAppRaterShown()
	{
		Progress.appRaterShown = true;
		Save();
	}

	public void PostponeAppRater()
	{
		Progress.appRaterNextLevel = LastLevelIndex + m_appRaterPostponeLevels;
		Save();
	}

	public bool HasToShowNotificationDialog()
	{
		return !Progress.notificationRegistered && !IsBefore(ReadDate(Progress.notificationNextDate));
	}

	public void PostponeNotificationDialog()
	{
		Progress.notificationNextDate = WriteDate(Now.AddHours(m_notificationPostponeHours));
		Save();
	}

	public void SetNotificationRegistered()
	{
		Progress.notificationRegistered = true;
		Save();
	}

	/// <summary>True while the game clock is before the date.</summary>
	bool IsBefore(DateTime date)
	{
		return Now < date;
	}

	static DateTime ReadDate(string date)
	{
		return string.IsNullOrEmpty(date) ? DateTime.MinValue : DateTime.Parse(date, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
	}

	static string WriteDate(DateTime date)
	{
		return date.ToString("o", CultureInfo.InvariantCulture);
	}
	#endregion

	#region Player
	public string SupportId
	{
		get { return Progress.supportId; }
	}

	/// <summary>1 adult, 0 not adult, -1 not asked yet.</summary>
	public int IsAdultUser()
	{
		return Progress.isAdultUser;
	}

	public void SetIsAdultUser(bool isAdult)
	{
		Progress.isAdultUser = isAdult ? 1 : 0;
		Save();
	}

	/// <summary>The free spin is due once this machine's clock reaches the server's next time.</summary>
	public bool IsDailyRewardSpinAvailable
	{
		get { return m_dailyRewardNextTimeMillis >= 0 && DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() >= m_dailyRewardNextTimeMillis; }
	}
	#endregion

	public void Save()
	{
		PlayerPrefs.SetString(KeyProgress, JsonWriter.Serialize(Progress));
		PlayerPrefs.Save();
	}

	/// <summary>Clears the progress in memory only; PlayerPrefs are left as they are.</summary>
	public void Reset()
	{
		m_data = new Data();
		m_dailyRewardNextTimeMillis = -1;
	}
}
