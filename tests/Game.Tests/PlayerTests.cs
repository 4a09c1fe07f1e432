/*
 * Plays a first launch with a bot until Level1 is finished and logged to analytics, then restarts
 * the game on the same data. The restart must show the loading curtain, reach the map scene and
 * keep Level1's progress and stars.
 */
using UnityEngine;
using Xunit;

/// <summary>The player's own start: a first run and a second run on the same data folder.</summary>
public class PlayerTests
{
	[Fact]
	public void FirstRunBotPlaysLevelOneAndTheSecondRunOpensTheMapWithLevelTwoUnlocked()
	{
		using (var game = new GameRun(firstLaunch: true, bot: true))
		{
			game.RunUntil(() => GameProgress.Instance.LastLevelIndex == 1, 150f);
			Assert.Contains("[analytics] level_started level_data_name=Level1", game.Output);
			Assert.Contains("[analytics] level_complete level_data_name=Level1", game.Output);

			game.Start();
			bool loadingScreen = false;
			game.RunUntil(() =>
			{
				// The curtain is fully opaque only during some frames, so the flag is ORed on
				// every frame instead of being checked once after the scene loads.
				loadingScreen |= PopupManager.Instance.CurtainOverlay.GetComponentInChildren<CanvasGroup>(true).alpha == 1f;
				return Application.loadedLevelName == "MapMeadow";
			});
			Assert.True(loadingScreen);
			Assert.Equal(1, GameProgress.Instance.LastLevelIndex);
			Assert.True(GameProgress.Instance.GetLevelStars("Level1") > 0);
		}
	}
}
