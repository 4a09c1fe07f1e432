/*
 * Tests the map scene end to end. Each test builds a GameRun and steps it to the MapMeadow scene.
 * It then drives the game with simulated mouse and key input or by calling popup handlers
 * directly, and asserts on scene objects, popups, inventory and the game's logged output. The
 * static helpers read the running game's singletons (PopupManager, MapManager, GameManager), so
 * they only make sense while a GameRun is alive and on the scene they expect. Complete passes
 * through the GameLevel scene and back, so tests that chain it rely on each call ending on
 * MapMeadow again. Several tests set GameProgress before the first RunToScene so the map opens in
 * a chosen state.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using UnityEngine;
using Xunit;

/// <summary>The start, the map and what it plays after a level, driven by input and the popups' handlers.</summary>
public class MapTests
{
	/// <summary>
	/// Starts a fresh game and steps it until the map scene is loaded; the caller owns the returned
	/// run and disposes of it with using.
	/// </summary>
	static GameRun OnMap()
	{
		var game = new GameRun();
		game.RunToScene("MapMeadow");
		return game;
	}

	/// <summary>
	/// Looks up the popup by type in the live PopupManager; tests call IsOpened on it before it
	/// opens, so callers check IsOpened themselves.
	/// </summary>
	static T Popup<T>() where T : PopupBase
	{
		return PopupManager.Instance.GetPopup<T>();
	}

	/// <summary>
	/// The index is the level's zero-based position in the map's selectable list, so 0 is Level1.
	/// </summary>
	static SelectableLevel Level(int index)
	{
		return MapManager.Instance.SelectableLevels[index];
	}

	/// <summary>
	/// Gives the name of the current state of the level button's state machine, read through
	/// Scene.Get, such as LevelActive once the level is unlocked.
	/// </summary>
	static string State(SelectableLevel level)
	{
		return ((FSM)Scene.Get(level, "m_fsm")).CurrentStateName;
	}

	/// <summary>A press on the level's button held for the given time, then the release.</summary>
	static void Tap(GameRun game, int levelIndex, float hold = 0.3f)
	{
		// Projects the level's world position through the map camera, so the press lands on its
		// button wherever the map is scrolled.
		Input.SetMousePosition(MapScroller.Instance.MapCamera.WorldToScreenPoint(Level(levelIndex).transform.position));
		Input.SetMouseButton(0, true);
		game.Run(hold);
		Input.SetMouseButton(0, false);
		// The short run after release lets the map handle the release before the caller checks
		// anything.
		game.Run(0.1f);
	}

	/// <summary>Plays the level from the map to its end with the given stars (the debug panel's way), and goes back to the map.</summary>
	static void Complete(GameRun game, int levelIndex, int stars)
	{
		// Starts the level directly, without the map's start popups.
		GameManager.Instance.StartLevel(levelIndex);
		game.RunToScene("GameLevel");
		game.Run(2f);
		LevelManager.Instance.DebugLevelComplete(stars, 0);
		var complete = Popup<PopupLevelComplete>();
		game.RunUntil(complete.IsOpened, 5f);
		// OnDone leads back to the map, where the post-level events that the callers assert on
		// take place.
		complete.OnDone();
		game.RunToScene("MapMeadow");
	}

	static bool Shows(StarTrackItem row, string view)
	{
		// Here view is the name of a GameObject member on the row; the result uses activeSelf, so
		// it ignores whether the row's parents are active.
		return ((GameObject)Scene.Get(row, view)).activeSelf;
	}

	static string StarsText(StarTrackItem row)
	{
		// The row's star count as displayed, compared as text such as "3".
		return ((UnityEngine.UI.Text)Scene.Get(row, "m_starsText")).text;
	}

	/// <summary>
	/// On this launch the loading screen's world info is on and no powerup hint shows; Escape on
	/// the map opens the quit confirmation, and only its yes handler requests the quit.
	/// </summary>
	[Fact]
	public void LaterLaunchOpensTheMapBehindTheLoadingScreensWorldInfoAndEscapeThereAsksToQuit()
	{
		using (var game = new GameRun())
		{
			// These references are taken before the map loads, so they point at the loading
			// screen's objects from the curtain overlay.
			LoadingScreen screen = PopupManager.Instance.CurtainOverlay.GetComponent<LoadingScreen>();
			GameObject world = (GameObject)Scene.Get(screen, "m_worldInfo");
			List<LoadingScreen.PowerupInfo> hints = (List<LoadingScreen.PowerupInfo>)Scene.Get(screen, "m_powerupInfos");
			game.RunToScene("MapMeadow");
			Assert.True(world.activeSelf);
			Assert.DoesNotContain(hints, h => h.m_powerup.activeSelf);

			var sure = Popup<PopupAreYouSure>();
			Input.SetKey(KeyCode.Escape, true);
			Input.SetKey(KeyCode.Escape, false);
			game.RunUntil(sure.IsOpened, 2f);
			// Checking false first shows that opening the confirmation alone does not quit.
			Assert.False(Application.quitRequested);
			sure.OnYes();
			Assert.True(Application.quitRequested);
		}
	}

	/// <summary>
	/// A coin change made on the server reaches the client only after a pause and resume.
	/// </summary>
	[Fact]
	public void ResumeRefreshesThePlayerStatusWithTheSdkTokenThroughTheServerStandIn()
	{
		using (GameRun game = OnMap())
		{
			// The access token is needed below, so the test waits for login first.
			game.RunUntil(() => GameClient.Instance.IsLoggedIn);
			string owner;
			// The token must resolve back to the account it was issued for, which must equal the
			// SDK's shared account id.
			Assert.True(Ralriro.StandInAccounts.TryResolveToken(GameClient.Instance.AccessToken, out owner));
			Assert.Equal(Hatch.ServiceIdentity.GetUserProfile().GetSharedAccountId(), owner);
			using (var http = new HttpClient())
			{
				Assert.True(http.GetAsync(BuildConfig.GameServerUrl + "/internal/player/set/coins/321?token=" + GameClient.Instance.AccessToken).Result.IsSuccessStatusCode);
			}
			game.Run(1f);
			// One second later the client still holds its old count, so the change seen below
			// comes from the resume.
			Assert.NotEqual(321, Inventory.Instance.HardCoinsCount);

			Engine.SendApplicationPause(true);
			Engine.SendApplicationPause(false);
			game.RunUntil(() => Inventory.Instance.HardCoinsCount == 321, 5f);
		}
	}

	/// <summary>
	/// At start the served config is missing and the game logs this; once the file exists, the
	/// level order stays the same until a resume loads the file.
	/// </summary>
	[Fact]
	public void ServedGameConfigReordersTheLevelsOnTheResumeAfterAFailedDownloadThroughTheSdkAssetsStandIn()
	{
		using (GameRun game = OnMap())
		{
			Assert.Contains("serverGameConfig_Ver1_0_0.json: missing assets", game.Output);
			// Swaps Level2 and Level3 through a temporary name: Level2 becomes Swap, Level3
			// becomes Level2, then Swap becomes Level3, so the second replace does not undo the
			// first.
			string config = File.ReadAllText(Path.Combine(Player.BaseDir, "SceneData", "gameConfigData.json"))
				.Replace("\"Level2\"", "\"Swap\"").Replace("\"Level3\"", "\"Level2\"").Replace("\"Swap\"", "\"Level3\"");
			Directory.CreateDirectory(Hatch.AssetsFolder);
			File.WriteAllText(Path.Combine(Hatch.AssetsFolder, "serverGameConfig_Ver1_0_0.json"), config);
			game.Run(1f);
			// Writing the file alone changes nothing: index 1 is still Level2.
			Assert.Equal("Level2", GameManager.Instance.GetLevelDataNameByLevelIndex(1));

			Engine.SendApplicationPause(true);
			Engine.SendApplicationPause(false);
			game.Run(1f);
			// After the resume, indices 1 and 2 hold Level3 and Level2.
			Assert.Equal(new[] { "Level1", "Level3", "Level2", "Level4" }, GameManager.Instance.m_levels.Take(4).Select(l => l.Name));
		}
	}

	/// <summary>
	/// A level file in the assets folder, named with the config's AssetsTag, is used in place of
	/// the bundled Level1; it differs only in m_turnsCount, 8 changed to 5.
	/// </summary>
	[Fact]
	public void ServedLevelFileReplacesTheBundledLevelThroughTheSdkAssetsStandIn()
	{
		using (GameRun game = OnMap())
		{
			string level = File.ReadAllText(Path.Combine(Player.BaseDir, "Levels", "Level1.json")).Replace("\"m_turnsCount\": 8", "\"m_turnsCount\": 5");
			Directory.CreateDirectory(Hatch.AssetsFolder);
			File.WriteAllText(Path.Combine(Hatch.AssetsFolder, "Level1_" + GameConfig.Instance.AssetsTag + ".json"), level);
			GameManager.Instance.StartLevel(0);
			game.RunToScene("GameLevel");
			// The spaces around the entry keep a count such as 50 from matching.
			Assert.Contains(" max_turns_count=5 ", game.Output);
		}
	}

	/// <summary>
	/// A drag raises the scroller's target point index; a quick tap on a level further along then
	/// moves the index to the path point nearest that level, or one short of it.
	/// </summary>
	[Fact]
	public void DraggingScrollsTheMapAndAQuickTapHighUpScrollsToThatLevel()
	{
		using (GameRun game = OnMap())
		{
			int start = MapScroller.Instance.TargetPointIndex;
			// Moves the pointer down 20 per step over 10 steps of 0.02 s, from y 300 to y 100,
			// while the button is held.
			Input.SetMousePosition(new Vector3(320f, 300f, 0f));
			Input.SetMouseButton(0, true);
			for (int i = 1; i <= 10; i++)
			{
				game.Run(0.02f);
				Input.SetMousePosition(new Vector3(320f, 300f - i * 20f, 0f));
			}
			Input.SetMouseButton(0, false);
			game.Run(1f);
			int dragged = MapScroller.Instance.TargetPointIndex;
			// The message shows both indices if the drag did not move the map forward.
			Assert.True(dragged > start, start + " -> " + dragged);

			Vector3[] path = MapManager.Instance.Path;
			Vector3 level = Level(3).transform.position;
			// Finds the path point nearest Level(3) by squared distance; IndexOf returns the first
			// index holding that point.
			int closest = System.Array.IndexOf(path, path.OrderBy(p => (p - level).sqrMagnitude).First());
			// The level must lie more than two points past the dragged index, so the check below
			// can tell the tap's scroll from the drag's.
			Assert.True(closest > dragged + 2);
			// A 0.05 s hold in place of the default 0.3 s.
			Tap(game, 3, 0.05f);
			game.Run(2f);
			// The scroller may stop one point short of the nearest point.
			Assert.InRange(MapScroller.Instance.TargetPointIndex, closest - 1, closest);
		}
	}

	/// <summary>
	/// With no progress set, tapping the second level opens nothing; tapping the first opens info,
	/// brief and leaderboard together, and play logs the level start.
	/// </summary>
	[Fact]
	public void TappingAnUnlockedLevelOpensItsStartPopupsAndPlayLoadsItButALockedOneDoesNotStart()
	{
		using (GameRun game = OnMap())
		{
			Tap(game, 1);
			game.Run(2f);
			Assert.False(PopupManager.Instance.IsAnyPopupOpen());

			Tap(game, 0);
			game.RunUntil(() => Popup<PopupLevelInfo>().IsOpened() && Popup<PopupLevelBrief>().IsOpened() && Popup<PopupLeaderboard>().IsOpened(), 5f);
			Popup<PopupLevelInfo>().OnPlay();
			game.RunToScene("GameLevel");
			// The trailing space keeps a name such as Level10 from matching.
			Assert.Contains("[analytics] level_started level_data_name=Level1 ", game.Output);
		}
	}

	[Fact]
	public void WithNoLivesALevelOffersHeartsAndATimedLevelShowsTheCharacterChallenge()
	{
		using (var game = new GameRun())
		{
			// Unlocks up to level index 5 before the map loads, so that level responds to a tap.
			GameProgress.Instance.SetLastLevelIndex(5);
			GameProgress.Instance.RegisterSendLivesDialogOpened();
			game.RunToScene("MapMeadow");
			Tap(game, 5);
			// Level index 5 opens the character challenge next to the info popup, and no
			// leaderboard opens.
			game.RunUntil(() => Popup<PopupLevelInfo>().IsOpened() && Popup<PopupCharacterChallenge>().IsOpened(), 5f);
			Assert.False(Popup<PopupLeaderboard>().IsOpened());
			Popup<PopupLevelInfo>().OnClose();
			game.RunUntil(() => !PopupManager.Instance.IsAnyPopupOpen(), 3f);

			// Spends every life, so the next tap offers hearts instead of the level info.
			Inventory.Instance.SpendLives(Inventory.Instance.LivesCount);
			Tap(game, 0);
			game.RunUntil(Popup<PopupOutOfHearts>().IsOpened, 5f);
			Assert.False(Popup<PopupLevelInfo>().IsOpened());
		}
	}

	/// <summary>
	/// Completing Level1 with two stars lights two of its three stars, makes the second level
	/// active, moves the avatar to it, opens that level's info and leaves no map events.
	/// </summary>
	[Fact]
	public void AfterALevelTheMapLightsItsStarsMovesTheAvatarOnAndOffersTheNextLevel()
	{
		using (GameRun game = OnMap())
		{
			Complete(game, 0, 2);
			game.RunUntil(() => Popup<PopupLevelInfo>().IsOpened(), 10f);
			List<MapStar> stars = (List<MapStar>)Scene.Get(Level(0), "m_stars");
			// A star counts as lit when its material is not the empty-star material; two stars
			// give true, true, false.
			Assert.Equal(new[] { true, true, false }, stars.Select(s => s.GetComponent<Renderer>().sharedMaterial != (Material)Scene.Get(s, "m_starEmpty")));
			Assert.Equal("LevelActive", State(Level(1)));
			// The avatar must be within one world unit of the second level's avatar anchor.
			Assert.True(Vector3.Distance(AvatarManager.Instance.AvatarPlayer.transform.position, Level(1).PlayerAvatarTransform.position) < 1f);
			// The info popup holds index 1, the level just unlocked.
			Assert.Equal(1, (int)Scene.Get(Popup<PopupLevelInfo>(), "m_levelNumber"));
			Assert.True(MapManager.Instance.IsInputAllowed);
			Assert.Empty(GameManager.Instance.MapEvents);
		}
	}

	/// <summary>
	/// After level index 3 only the promo opens; after index 4 only the episode unlock for episode
	/// index 1 opens; the next launch then opens the messages popup.
	/// </summary>
	[Fact]
	public void AfterALevelOnlyTheFirstDueDialogOpensAGateUnlocksTheNextEpisodeAndALaunchOffersSendingLives()
	{
		using (var game = new GameRun())
		{
			GameProgress.Instance.SetLastLevelIndex(3);
			game.RunToScene("MapMeadow");
			Complete(game, 3, 1);
			game.RunUntil(Popup<PopupFacebookPromo>().IsOpened, 10f);
			// The extra second checks that nothing else opens once the promo is up.
			game.Run(1f);
			Assert.False(Popup<PopupLevelInfo>().IsOpened() || Popup<PopupEpisodeUnlocked>().IsOpened());

			// Postponing keeps the promo from taking the slot after the next level.
			Popup<PopupFacebookPromo>().CloseAndPostpone();
			Complete(game, 4, 1);
			game.RunUntil(Popup<PopupEpisodeUnlocked>().IsOpened, 10f);
			game.Run(1f);
			Assert.False(Popup<PopupLevelInfo>().IsOpened() || Popup<PopupFacebookPromo>().IsOpened() || Popup<PopupMessages>().IsOpened());
			Assert.Equal(1, (int)Scene.Get(Popup<PopupEpisodeUnlocked>(), "m_episodeIndex"));

			// With no map events, the next launch offers sending lives, now due.
			game.Start();
			game.RunToScene("MapMeadow");
			game.RunUntil(Popup<PopupMessages>().IsOpened, 3f);
		}
	}

	/// <summary>
	/// After level index 5 the album giveaway opens and the app rater does not; once the giveaway
	/// is postponed, the next level brings the rater without it.
	/// </summary>
	[Fact]
	public void LaterLevelsBringTheAlbumGiveawayAndThenTheAppRater()
	{
		using (var game = new GameRun())
		{
			GameProgress.Instance.SetLastLevelIndex(5);
			// Postpones the promo so it does not take the first post-level slot.
			GameProgress.Instance.PostponeFacebookPromoDialog();
			game.RunToScene("MapMeadow");
			Complete(game, 5, 1);
			var album = Popup<PopupAlbumGiveaway>();
			game.RunUntil(album.IsOpened, 10f);
			Assert.False(Popup<PopupAppRator>().IsOpened());
			album.CloseAndPostpone();

			Complete(game, 6, 1);
			game.RunUntil(Popup<PopupAppRator>().IsOpened, 10f);
			Assert.False(album.IsOpened());
		}
	}

	/// <summary>
	/// Three stars on Level1 reach the first rank; its tutorial comes first, then the reward; after
	/// the claim, the star track shows the player's row above the three-star rank row.
	/// </summary>
	[Fact]
	public void ThreeStarsReachTheFirstRankWhoseRewardGivesItsBoostersOnClaim()
	{
		using (GameRun game = OnMap())
		{
			int prismatics = Inventory.Instance.GetCountOfPrismatics();
			Complete(game, 0, 3);
			game.RunUntil(Popup<PopupFirstRankTutorial>().IsOpened, 10f);
			Popup<PopupFirstRankTutorial>().Close();
			var reward = Popup<PopupRankReward>();
			game.RunUntil(reward.IsOpened, 3f);
			reward.ClaimReward();
			// Back while the claim animation runs does not claim a second time.
			reward.OnBackButtonPress();
			// Exactly one more prismatic shows that the back press did not claim a second time.
			Assert.Equal(prismatics + 1, Inventory.Instance.GetCountOfPrismatics());
			Assert.Contains("[analytics] star_track_progressed ", game.Output);
			game.RunUntil(() => !reward.IsOpened() && Popup<PopupLevelInfo>().IsOpened(), 10f);
			StarTrackItem[] rows = StarTrackManager.Instance.GetComponentsInChildren<StarTrackItem>();
			// Single fails unless exactly one row shows the player frame, and below exactly one
			// rank row must read 3.
			StarTrackItem player = rows.Single(r => Shows(r, "m_playerFrame"));
			StarTrackItem rank = rows.Single(r => Shows(r, "m_rankView") && StarsText(r) == "3");
			Assert.Equal("3", StarsText(player));
			// A larger anchored y puts the player's row above that rank's row.
			Assert.True(((RectTransform)player.transform).anchoredPosition.y > ((RectTransform)rank.transform).anchoredPosition.y);
		}
	}

	/// <summary>
	/// A friend's score on the stars leaderboard shows up in the star track as an avatar row
	/// without the player frame, once the game connects and fetches the ranks.
	/// </summary>
	[Fact]
	public void StarTrackDrawsFriendsFromTheStarsLeaderboardThroughTheSdkLeaderboardStandIn()
	{
		using (GameRun game = OnMap())
		{
			// Gives Friends[1] a score of 2 on the stars board before connecting.
			Ralriro.ServiceLeaderboard.StandInSubmitScore(Ralriro.StandInAccounts.Friends[1].AccountId, LeaderboardManager.STARS_LEADERBOARD_NAME, 2);
			Popup<PopupSettings>().ConnectToFacebook();
			game.RunUntil(() => SocialFriends.Instance.AllFriends.Count > 0, 5f);
			StarTrackManager.Instance.FetchRankLeaderboardData();
			game.RunUntil(() => LeaderboardManager.Instance.GetLeaderboard(LeaderboardManager.STARS_LEADERBOARD_NAME) != null, 5f);
			game.Run(1f);
			// The lowest score on the board not belonging to the player must appear as the text of
			// some avatar row.
			int lowest = LeaderboardManager.Instance.GetLeaderboard(LeaderboardManager.STARS_LEADERBOARD_NAME).Scores.Where(s => !s.IsPlayer).Min(s => s.Score);
			StarTrackItem[] rows = StarTrackManager.Instance.GetComponentsInChildren<StarTrackItem>();
			Assert.Contains(rows, r => Shows(r, "m_avatarView") && !Shows(r, "m_playerFrame") && StarsText(r) == lowest.ToString());
		}
	}

	/// <summary>
	/// With two three-star levels already on the client and the server, three more stars reach a
	/// later rank; its reward opens without the first-rank tutorial.
	/// </summary>
	[Fact]
	public void ALaterRankOpensItsRewardWithoutTheTutorialAndClaimingBringsItsCoinsAndExtraLifeFromTheServerStandIn()
	{
		using (var game = new GameRun())
		{
			GameProgress.Instance.SetLastLevelIndex(3);
			GameProgress.Instance.SetLevelStars("Level1", 3);
			GameProgress.Instance.SetLevelStars("Level2", 3);
			game.RunToScene("MapMeadow");
			game.RunUntil(() => GameClient.Instance.IsLoggedIn);
			// The first two levels' stars are on the game server too, as the game submitted them.
			using (var http = new HttpClient())
			{
				string progress = "{\"lastLevelIndex\":3,\"progress\":{\"Level1\":{\"score\":1,\"stars\":3},\"Level2\":{\"score\":1,\"stars\":3}}}";
				Assert.True(http.PostAsync(BuildConfig.GameServerUrl + "/status/level?token=" + GameClient.Instance.AccessToken, new StringContent(progress)).Result.IsSuccessStatusCode);
			}
			int hammers = Inventory.Instance.GetCountOfGoldenHammers();
			// The lives baseline is the maximum lives count, which the claim raises by one.
			int coins = Inventory.Instance.HardCoinsCount, lives = GameConfig.Instance.MaxLivesCount;
			Complete(game, 2, 3);
			var reward = Popup<PopupRankReward>();
			game.RunUntil(reward.IsOpened, 10f);
			Assert.False(Popup<PopupFirstRankTutorial>().IsOpened());

			reward.ClaimReward();
			// Hammers arrive when ClaimReward is called; the coins (+50) and the extra life are
			// checked only after the popup closes and the map takes input again.
			Assert.Equal(hammers + 1, Inventory.Instance.GetCountOfGoldenHammers());
			game.RunUntil(() => !reward.IsOpened() && MapManager.Instance.IsInputAllowed, 10f);
			Assert.Equal(coins + 50, Inventory.Instance.HardCoinsCount);
			Assert.Equal(lives + 1, GameConfig.Instance.MaxLivesCount);
		}
	}
}
