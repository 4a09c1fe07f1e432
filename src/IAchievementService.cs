using System;

/// <summary>
/// A platform's achievements and leaderboards, as AchievementManager drives them. Callbacks get
/// true on success.
/// </summary>
public interface IAchievementService
{
	bool IsAuthenticated { get; }

	void Authenticate(Action<bool> callback);

	void LoadAchievements(Action<AchievementInfo[]> callback);

	void ShowAchievementUI();

	void ShowLeaderboardUI();

	void ReportProgress(string achievementId, double progress, Action<bool> callback);

	void ReportUnlocked(string achievementId, Action<bool> callback);

	/// <summary>The callback may be null.</summary>
	void ReportScore(long score, string board, Action<bool> callback);

	void ResetAchievements();
}
