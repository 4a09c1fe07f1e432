/*
 * Turns game events into achievement reports. Loading the map scene, ending a level and signing in
 * each resend the mirror, treasure and diamond totals. Star total updates are submitted as the
 * stars score.
 */
using UnityEngine;

public class SimpleAchievements : MonoBehaviour
{
	void Start()
	{
		EventManager.Connect(Events.GameManagerSceneLoaded, OnSceneLoaded);
		EventManager.Connect(Events.AchievementManagerAuthenticated, Check);
		EventManager.Connect<LevelEndEvent>(OnLevelEnd);
		EventManager.Connect<AllStarsUpdatedEvent>(OnStarsUpdated);
	}

	/// <summary>
	/// Disconnects the same four handlers Start connected, so no handler outlives this component.
	/// </summary>
	void OnDestroy()
	{
		EventManager.Disconnect<AllStarsUpdatedEvent>(OnStarsUpdated);
		EventManager.Disconnect<LevelEndEvent>(OnLevelEnd);
		EventManager.Disconnect(Events.AchievementManagerAuthenticated, Check);
		EventManager.Disconnect(Events.GameManagerSceneLoaded, OnSceneLoaded);
	}

	void OnSceneLoaded()
	{
		if (Application.loadedLevelName.Equals(GameManager.Instance.MAP_SCENE_NAME))
		{
			Check();
		}
	}

	void OnLevelEnd(LevelEndEvent data)
	{
		Check();
	}

	void OnStarsUpdated(AllStarsUpdatedEvent data)
	{
		AchievementManager.Instance.ReportScore(data.m_count, "stars");
	}

	/// <summary>
	/// Resending totals is harmless because AchievementManager ignores values not above its cached
	/// progress.
	/// </summary>
	void Check()
	{
		AchievementManager.Instance.ReportProgress("mirrorbuster", GameProgress.Instance.GetAllBrokenMirrorsCount());
		AchievementManager.Instance.ReportProgress("treasurehunter", GameProgress.Instance.GetAllCollectedTreasureboxesCount());
		AchievementManager.Instance.ReportProgress("diamonddigger", GameProgress.Instance.GetAllCollectedDiamondsCount());
	}
}
