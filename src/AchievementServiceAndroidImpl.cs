/*
 * Wraps Google Play Games and Unity's Social API behind IAchievementService. Authenticate first
 * tries a silent sign-in and falls back to an interactive one, storing the outcome in PlayerPrefs
 * under KeyShouldAuthOnStart so AchievementManager can skip start-up sign-in after a refusal.
 * After the achievement or leaderboard UI is shown, the local user's state is read again; if the
 * user is no longer signed in, the stored flag is cleared and a disconnect event is raised.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;
using System;

public class AchievementServiceAndroidImpl : IAchievementService
{
	public static string KeyShouldAuthOnStart = "GPGS.ShouldAuthOnStart";

	public bool IsAuthenticated { get; private set; }

	public AchievementServiceAndroidImpl()
	{
		GooglePlayGames.PlayGamesPlatform.DebugLogEnabled = false;
		// Activate makes Play Games the platform behind Social, which the report and load methods
		// call.
		GooglePlayGames.PlayGamesPlatform.Activate();
		IsAuthenticated = false;
	}

	public void Authenticate(Action<bool> callback)
	{
		if (IsAuthenticated)
		{
			callback(true);
		}

		// The trailing true requests a silent attempt that shows no sign-in UI.
		GooglePlayGames.PlayGamesPlatform.Instance.Authenticate((
			bool silentSuccess)
			=>
			{
				if (!silentSuccess)
				{
					GooglePlayGames.PlayGamesPlatform.Instance.Authenticate((
						bool success)
						=>
						{
							// A failed interactive attempt stores 0, which stops later automatic
							// sign-in at start-up.
							PlayerPrefs.SetInt(KeyShouldAuthOnStart, success ? 1 : 0);
							IsAuthenticated = success;
							callback(success);
						});
				}
				else
				{
					PlayerPrefs.SetInt(KeyShouldAuthOnStart, 1);
					IsAuthenticated = true;
					callback(true);
				}
			}, true);
	}

	public void AddIdMapping(string fromId, string toId)
	{
		GooglePlayGames.PlayGamesPlatform.Instance.AddIdMapping(fromId, toId);
	}

	private void HandleAuthStateChange(GooglePlayGames.BasicApi.UIStatus status)
	{
		IsAuthenticated = Social.localUser.authenticated;
		if (!IsAuthenticated)
		{
			PlayerPrefs.SetInt(KeyShouldAuthOnStart, 0);
			EventManager.SendSimpleEvent(Events.AchievementServiceDisconnected);
		}
	}

	public void ShowAchievementUI()
	{
		GooglePlayGames.PlayGamesPlatform.Instance.ShowAchievementsUI(HandleAuthStateChange);
	}

	public void ShowLeaderboardUI()
	{
		GooglePlayGames.PlayGamesPlatform.Instance.ShowLeaderboardUI(null, HandleAuthStateChange);
	}

	public void ReportProgress(string achievementId, double progress)
	{
		Social.ReportProgress(achievementId, progress, success =>
		{
		});
	}

	public void ReportUnlocked(string achievementId)
	{
		// Unlocking is reported as 100 percent progress.
		Social.ReportProgress(achievementId, 100, success =>
		{
		});
	}

	public void LoadAchievements(Action<AchievementInfo[]> callback)
	{
		Social.LoadAchievements(achievements =>
		{
			// Copies the platform achievements into AchievementInfo records in the same order.
			var result = new AchievementInfo[achievements.Length];

			for (int i = 0; i < achievements.Length; i++)
			{
				result[i] = new AchievementInfo(achievements[i].id, achievements[i].percentCompleted, achievements[i].completed);
			}

			if (callback != null)
				callback(result);
		});
	}

	public void ResetAchievements()
	{
	}

	public void ReportProgress(string achievementId, double progress, Action<bool> callback)
	{
		Social.ReportProgress(achievementId, progress, callback);
	}

	public void ReportUnlocked(string achievementId, Action<bool> callback)
	{
		// Unlocking is reported as 100 percent progress, as in the overload without a callback.
		Social.ReportProgress(achievementId, 100, callback);
	}

	public void ReportScore(long score, string board, Action<bool> callback)
	{
		// Wraps the callback so a null one is allowed.
		Social.ReportScore(score, board, success =>
		{
			if (callback != null)
				callback(success);
		});
	}
}
