using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Coins, lives and boosters, kept in PlayerPrefs ("Inventory.HardCoins", "Inventory.Lives",
/// "Inventory.LifeRefillStart", "Inventory.Booster.&lt;id&gt;") and written on every change.
/// Coins are the server's: the status's count, GameConfig's initial count before any status.
/// Lives never pass GameConfig.MaxLivesCount; below it one life comes back per
/// TimeToRefillLifeSec of game clock (the date at launch plus Time.realtimeSinceStartup, so it
/// runs under pause popups). The refill start is saved as a date, so lives also come back for
/// the time the game was closed.
/// </summary>
public class Inventory : SingletonMonoBehaviour<Inventory, SingletonPolicyDontDestroy>
{
	public class Rewards
	{
		public int coins;
		public int stars;
	}

	const string KeyHardCoins = "Inventory.HardCoins";
	const string KeyLives = "Inventory.Lives";
	const string KeyLifeRefillStart = "Inventory.LifeRefillStart";
	const string KeyBoosterPrefix = "Inventory.Booster.";

	bool m_isLoaded;
	/// <summary>-1 until the server's count is known.</summary>
	int m_hardCoins = -1;
	/// <summary>-1 until a life is spent: full.</summary>
	int m_lives = -1;
	/// <summary>When the life now refilling started; MinValue while lives are full.</summary>
	DateTime m_lifeRefillStart = DateTime.MinValue;
	Dictionary<PuzzleData.BoosterId, int> m_boosters = new Dictionary<PuzzleData.BoosterId, int>();
	DateTime m_launchDate;

	/// <summary>The last reward the server's status brought (a won brag challenge).</summary>
	public Rewards LastReward { get; set; }

	DateTime Now
	{
		get { return m_launchDate.AddSeconds(Time.realtimeSinceStartup); }
	}

	int MaxLives
	{
		get { return GameConfig.Instance.MaxLivesCount; }
	}

	protected override void Awake()
	{
		base.Awake();
		m_launchDate = DateTime.UtcNow.AddSeconds(-Time.realtimeSinceStartup);
		Load();
		GameClient.OnPlayerStatusUpdate += OnPlayerStatusUpdate;
	}

	protected override void OnDestroy()
	{
		GameClient.OnPlayerStatusUpdate -= OnPlayerStatusUpdate;
		base.OnDestroy();
	}

	void Update()
	{
		RefillLivesByTime();
	}

	/// <summary>Read on first use, as another singleton's Awake may come before this one's.</summary>
	void Load()
	{
		if (m_isLoaded)
		{
			return;
		}
		m_isLoaded = true;
		m_hardCoins = PlayerPrefs.GetInt(KeyHardCoins, -1);
		m_lives = PlayerPrefs.GetInt(KeyLives, -1);
		string refillStart = PlayerPrefs.GetString(KeyLifeRefillStart);
		m_lifeRefillStart = string.IsNullOrEmpty(refillStart) ? DateTime.MinValue : DateTime.Parse(refillStart, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
		foreach (PuzzleData.BoosterId boosterId in Enum.GetValues(typeof(PuzzleData.BoosterId)))
		{
			if (boosterId == PuzzleData.BoosterId.Unknown)
			{
				continue;
			}
			m_boosters[boosterId] = PlayerPrefs.GetInt(KeyBoosterPrefix + boosterId, 0);
		}
	}

	void OnPlayerStatusUpdate(srv.PlayerStatusResponse status)
	{
		if (status.reward != null)
		{
			LastReward = new Rewards() { coins = status.reward.coin, stars = status.reward.star };
		}
		bool changed = status.coins != HardCoinsCount;
		m_hardCoins = status.coins;
		Save();
		if (changed)
		{
			EventManager.SendSimpleEvent(Events.HardCoinsUpdatedEvent);
		}
	}

	#region Coins
	public int HardCoinsCount
	{
		get
		{
			Load();
			return m_hardCoins >= 0 ? m_hardCoins : GameConfig.Instance.InitialHardCoinsCount;
		}
	}

	public bool CanSpendHardCoins(int price)
	{
		return HardCoinsCount >= price;
	}
	#endregion

	#region Lives
	public int LivesCount
	{
		get
		{
			Load();
			return m_lives >= 0 ? m_lives : MaxLives;
		}
	}

	/// <summary>Seconds until the next life comes back; negative when lives are full.</summary>
	public float GetSecondsToNextLife()
	{
		if (LivesCount >= MaxLives)
		{
			return -1f;
		}
		DateTime start = m_lifeRefillStart == DateTime.MinValue ? Now : m_lifeRefillStart;
		return (float)(GameConfig.Instance.TimeToRefillLifeSec - (Now - start).TotalSeconds);
	}

	public void SpendLives(int count)
	{
		// The refill clock starts when lives drop below full.
		if (LivesCount >= MaxLives)
		{
			m_lifeRefillStart = Now;
		}
		SetLives(Mathf.Max(0, LivesCount - count));
	}

	public void AddLives(int count)
	{
		SetLives(Mathf.Min(MaxLives, LivesCount + count));
	}

	public void RefillSoftLives()
	{
		SetLives(MaxLives);
	}

	void RefillLivesByTime()
	{
		int max = MaxLives;
		int lives = LivesCount;
		int period = GameConfig.Instance.TimeToRefillLifeSec;
		if (lives >= max || period <= 0)
		{
			return;
		}
		DateTime now = Now;
		// A start in the future (the clock was set back) restarts the refill from now.
		if (m_lifeRefillStart == DateTime.MinValue || m_lifeRefillStart > now)
		{
			m_lifeRefillStart = now;
			Save();
		}
		int refilled = (int)((now - m_lifeRefillStart).TotalSeconds / period);
		if (refilled > 0)
		{
			m_lifeRefillStart = m_lifeRefillStart.AddSeconds((double)refilled * period);
			SetLives(Mathf.Min(max, lives + refilled));
		}
	}

	void SetLives(int count)
	{
		int delta = count - LivesCount;
		m_lives = count;
		if (count >= MaxLives)
		{
			m_lifeRefillStart = DateTime.MinValue;
		}
		Save();
		EventManager.SendEvent(new LivesUpdatedEvent() { m_count = count, m_delta = delta });
	}
	#endregion

	#region Boosters
	public int GetBoostersCount(PuzzleData.BoosterId boosterId)
	{
		Load();
		int count;
		return m_boosters.TryGetValue(boosterId, out count) ? count : 0;
	}

	public int GetCountOfPrismatics()
	{
		return GetBoostersCount(PuzzleData.BoosterId.Prismatic);
	}

	public int GetCountOfGoldenHammers()
	{
		return GetBoostersCount(PuzzleData.BoosterId.GoldenHammer);
	}

	public void AddBoosters(PuzzleData.BoosterId boosterId, int count)
	{
		SetBoosters(boosterId, GetBoostersCount(boosterId) + count);
	}

	public void SpendBoosters(PuzzleData.BoosterId boosterId, int count)
	{
		SetBoosters(boosterId, Mathf.Max(0, GetBoostersCount(boosterId) - count));
	}

	/// <summary>A booster tutorial grants GameConfig.TutorialBoostersCount of its booster.</summary>
	public void AddTutorialBoosters(PuzzleData.BoosterId boosterId)
	{
		AddBoosters(boosterId, GameConfig.Instance.TutorialBoostersCount);
	}

	void SetBoosters(PuzzleData.BoosterId boosterId, int count)
	{
		m_boosters[boosterId] = count;
		Save();
		EventManager.SendEvent(new BoosterCountUpdatedEvent() { m_boosterId = boosterId, m_count = count });
	}
	#endregion

	public void Save()
	{
		Load();
		PlayerPrefs.SetInt(KeyHardCoins, m_hardCoins);
		PlayerPrefs.SetInt(KeyLives, m_lives);
		PlayerPrefs.SetString(KeyLifeRefillStart, m_lifeRefillStart == DateTime.MinValue ? string.Empty : m_lifeRefillStart.ToString("o", CultureInfo.InvariantCulture));
		foreach (KeyValuePair<PuzzleData.BoosterId, int> booster in m_boosters)
		{
			PlayerPrefs.SetInt(KeyBoosterPrefix + booster.Key, booster.Value);
		}
		PlayerPrefs.Save();
	}

	/// <summary>
	/// Back to a new player's inventory in memory only (PlayerPrefs are left as they are); the
	/// counters are told the new values.
	/// </summary>
	public void Reset()
	{
		int lives = LivesCount;
		m_hardCoins = -1;
		m_lives = -1;
		m_lifeRefillStart = DateTime.MinValue;
		LastReward = null;
		foreach (PuzzleData.BoosterId boosterId in new List<PuzzleData.BoosterId>(m_boosters.Keys))
		{
			m_boosters[boosterId] = 0;
			EventManager.SendEvent(new BoosterCountUpdatedEvent() { m_boosterId = boosterId, m_count = 0 });
		}
		EventManager.SendSimpleEvent(Events.HardCoinsUpdatedEvent);
		EventManager.SendEvent(new LivesUpdatedEvent() { m_count = LivesCount, m_delta = LivesCount - lives });
	}
}
