/*
 * Implements IAchievementService without a backend: it reports itself authenticated from
 * construction, answers every callback at once with success, loads an empty list and shows no UI.
 */
using UnityEngine;
using System;

public class AchievementServiceNullImpl : IAchievementService
{
	public bool IsAuthenticated { get; private set; }

	public AchievementServiceNullImpl()
	{
		IsAuthenticated = true;
	}

	public void Authenticate(Action<bool> callback)
	{
		callback(true);
	}

	public void ShowAchievementUI()
	{
	}
	
	public void ShowLeaderboardUI()
	{
	}

	public void ReportProgress(string achievementId, double progress, Action<bool> callback)
	{
		callback(true);
	}

	public void ReportUnlocked(string achievementId, Action<bool> callback)
	{
		callback(true);
	}

	public void LoadAchievements(Action<AchievementInfo[]> callback)
	{
		callback(new AchievementInfo[0]);
	}

	public void ResetAchievements()
	{
	}

	public void ReportScore(long score, string board, Action<bool> callback)
	{
		// Unlike the other methods here, ReportScore accepts a null callback.
		if (callback != null)
			callback(true);
	}
}
