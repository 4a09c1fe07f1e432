/*
 * Tests platform services, the SDK sample screens and the debug tools on a running game. Each test
 * starts a GameRun, usually on the map, then calls services, HUD buttons, sample screens or the
 * debug panel, and asserts on recorded calls, private fields, PlayerPrefs, inventory and the
 * logged output. Sample screens are created as components on new GameObjects and driven by
 * GUI.StandInClick with a button caption; RunUntil then waits on the private field that the screen
 * updates. The debug helpers open the panel through PopupManager and press buttons found by path
 * under its Tabs child, so those paths must match the panel's hierarchy. Many checks compare exact
 * strings produced by the game, so wording changes there break them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using GooglePlayGames;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Platform services (Play Games, Twitter, music download, analytics), the SDK sample screens and the debug tools.</summary>
public class PlatformTests
{
	static GameRun OnMap()
	{
		var game = new GameRun();
		game.RunToScene("MapMeadow");
		return game;
	}

	/// <summary>
	/// True only for this exact pair of id and percent; the double must compare equal to 50.0 or
	/// 100.0.
	/// </summary>
	static bool Reported(List<KeyValuePair<string, double>> reports, string id, double percent)
	{
		return reports.Contains(new KeyValuePair<string, double>(id, percent));
	}

	/// <summary>
	/// The start-up sign-in stores GPGS.ShouldAuthOnStart as 1 and reports scores and achievement
	/// progress; with the flag at 0 the next start stays signed out, and the UI buttons record
	/// their screens.
	/// </summary>
	[Fact]
	public void PlayGamesSignsInAtStartAndGetsProgressScoreUnlocksAndUi_ThroughTheGooglePlayGamesStandIn()
	{
		using (GameRun game = OnMap())
		{
			Assert.True(Social.localUser.authenticated);
			Assert.Equal(1, PlayerPrefs.GetInt("GPGS.ShouldAuthOnStart"));
			PlayGamesPlatform gpgs = PlayGamesPlatform.Instance;
			GameProgress.Instance.AddBrokenMirror(0, 25);
			GameProgress.Instance.SetLevelStars("Level1", 3);
			// Setting three stars reports 3 to YOUR_LEADERBOARD_ID_1 at once, before any frame is
			// run.
			Assert.Contains(new KeyValuePair<string, long>("YOUR_LEADERBOARD_ID_1", 3), gpgs.ReportedScores);
			GameManager.Instance.GoToMap();
			// The broken mirrors added above show as 50 percent on YOUR_ACHIEVEMENT_ID_1 once the
			// map is loaded again.
			game.RunUntil(() => Reported(gpgs.ReportedProgress, "YOUR_ACHIEVEMENT_ID_1", 50.0), 5f);
			Hud<HudBottom>().ConnectToFacebook();
			game.RunUntil(() => Reported(gpgs.ReportedProgress, "YOUR_ACHIEVEMENT_ID_4", 100.0), 10f);

			// A declined sign-in keeps the next start from signing in; the gamer services button signs in first.
			PlayerPrefs.SetInt("GPGS.ShouldAuthOnStart", 0);
			game.Start();
			game.RunToScene("MapMeadow");
			Assert.False(Social.localUser.authenticated);
			var popup = PopupManager.Instance.GetPopup<PopupGamerServices>();
			Hud<HudBottom>().OpenGamerServices();
			game.RunUntil(popup.IsOpened, 2f);
			popup.OnAchievements();
			popup.OnLeaderboards();
			Hud<HudBottom>().OpenAchievements();
			// ShownUI lists each shown screen in order, including the one opened by the HUD's own
			// achievements button.
			Assert.Equal(new[] { "achievements", "leaderboards", "achievements" }, PlayGamesPlatform.Instance.ShownUI);
		}
	}

	/// <summary>
	/// For a player in the coppa segment, Twitter first asks for an age; then it logs the user in
	/// and opens the timeline through calls recorded by AndroidJavaObject.
	/// </summary>
	[Fact]
	public void TwitterAsksACoppaPlayersAgeThroughTheSdkDialogStandInThenLogsInAndOpensTheTimelineThroughTheAndroidStandIn()
	{
		using (var game = new GameRun())
		{
			Ralriro.ServiceIdentity.StandInSetSegment("coppa");
			game.RunToScene("MapMeadow");
			HudBottom hud = Hud<HudBottom>();
			hud.ConnectToTwitter();
			game.Run(0.5f);
			// With no answer set, IsAdultUser stays -1; an answer of 12 years gives 0 and one of
			// 13 gives 1, so 13 is the first age counted as adult here.
			Assert.Equal(-1, GameProgress.Instance.IsAdultUser());
			Ralriro.AgeGenderQuery.StandInSetAnswer(DateTime.Today.AddYears(-12), "f");
			hud.ConnectToTwitter();
			game.Run(0.5f);
			Assert.Equal(0, GameProgress.Instance.IsAdultUser());
			Ralriro.AgeGenderQuery.StandInSetAnswer(DateTime.Today.AddYears(-13), "f");
			hud.OpenTwitter();
			game.Run(0.5f);
			Assert.Equal(1, GameProgress.Instance.IsAdultUser());

			// With the build and the config enabling it, the guest login at launch and, past the age
			// gate, the user login and the timeline go to the device's Twitter kit (the Android stand-in).
			Assert.True(GameConfig.Instance.IsTwitterEnabled);
			Assert.Contains(AndroidJavaObject.StandInStaticCalls, c => Regex.IsMatch(c, @"TwitterKitWrapper\.Initialize\("));
			// The guest login happened at launch, before any button press.
			Assert.True(TwitterManager.Instance.IsGuestLoggedIn);
			Assert.False(TwitterManager.Instance.IsUserLoggedIn);
			hud.ConnectToTwitter();
			game.Run(1.5f);
			Assert.True(TwitterManager.Instance.IsUserLoggedIn);
			Button[] buttons = hud.GetComponentsInChildren<TwitterButton>().Select(b => b.GetComponent<Button>()).ToArray();
			// After the user login, only the second of the two Twitter buttons can be clicked;
			// clicking it shows the timeline.
			Assert.Equal(new[] { false, true }, buttons.Select(b => b.interactable));
			buttons[1].onClick.Invoke();
			game.Run(0.5f);
			Assert.Contains(AndroidJavaObject.StandInStaticCalls, c => Regex.IsMatch(c, @"TwitterKitWrapper\.ShowTimeline\(#puzzle"));
		}
	}

	static T Hud<T>() where T : Component
	{
		// Returns the first active loaded object of type T in the scene, or null if there is none.
		return UnityEngine.Object.FindObjectOfType<T>();
	}

	/// <summary>
	/// Music files placed in the assets folder before launch make the map activate the world's
	/// music group with a file URL; a level then posts its world's music event.
	/// </summary>
	[Fact]
	public void MapDownloadsTheWorldMusicThroughTheSdkAssetsStandInAndALevelPlaysItsWorldsTrack()
	{
		using (var game = new GameRun())
		{
			Directory.CreateDirectory(Hatch.AssetsFolder);
			foreach (int world in new[] { 1, 2, 3 })
			{
				// The test does not check the file contents; it checks only the clip path and
				// IsInitialised.
				File.WriteAllBytes(Path.Combine(Hatch.AssetsFolder, "IngameMusicWorld" + world + ".mp3"), new byte[] { 0xFF, 0xFB });
			}
			game.RunToScene("MapMeadow");
			Fabric.Component group = Fabric.FabricManager.Instance.GetComponentByName(MusicDownloader.FabricIngameMusicGroupPath + "_World1");
			// The world's music group turns active once its downloaded file is in place.
			game.RunUntil(() => group.gameObject.activeSelf, 2f);
			var track = group.GetComponentInChildren<Fabric.WwwAudioComponent>();
			Assert.Equal("file:///" + Path.Combine(Hatch.AssetsFolder, "IngameMusicWorld1.mp3"), track.AudioClipReference);
			Assert.True(track.IsInitialised);

			GameProgress.Instance.SetLastLevelIndex(5);
			GameManager.Instance.StartLevel(5);
			game.RunToScene("GameLevel");
			// Level index 5 posts the World1 music event.
			Assert.Contains(Fabric.EventManager.Instance.Posted, e => e.ToString() == "Play/Music/Ingame/World1 PlaySound");
		}
	}

	[Fact]
	public void EveryAnalyticsEventReachesTheSdkLogAndFlurry_ThroughTheAndroidStandIn()
	{
		// firstLaunch starts the game in a level instead of on the map.
		using (var game = new GameRun(firstLaunch: true))
		{
			game.RunToScene("GameLevel");
			LevelManager.Instance.DebugLevelFailed();
			game.RunUntil(() => game.Output.Contains("[analytics] level_failed"), 5f);
			GameManager.Instance.GoToMap();
			game.RunToScene("MapMeadow");
			Hud<HudBottom>().ConnectToFacebook();
			game.RunUntil(() => game.Output.Contains("[analytics] social_network_connected"), 10f);
			PopupManager.Instance.GetPopup<PopupAppRator>().OnFun();

			// Collects event names in order from the log lines that start with [analytics].
			string[] events = Regex.Matches(game.Output, @"^\[analytics\] (\S+)", RegexOptions.Multiline).Select(m => m.Groups[1].Value).ToArray();
			// Collects the first argument of each FlurryAgent.logEvent call; equal arrays mean the
			// same events in the same order and number.
			string[] flurry = AndroidJavaObject.StandInStaticCalls.Select(c => Regex.Match(c, @"^com\.flurry\.android\.FlurryAgent\.logEvent\(([^,]+), java\.util\.HashMap\)$")).Where(m => m.Success).Select(m => m.Groups[1].Value).ToArray();
			Assert.Equal(events, flurry);
			Assert.Contains("rate_app_result", events);
			Assert.Contains("com.flurry.android.FlurryAgent.onStartSession(java.lang.Object)", AndroidJavaObject.StandInStaticCalls);
		}
	}

	static T Screen<T>() where T : TutorialView
	{
		// Adds the sample screen to a new GameObject named after its type, so it runs next to the
		// current scene.
		return new GameObject(typeof(T).Name).AddComponent<T>();
	}

	static object Field<T>(T screen, string name)
	{
		// Reads a private instance or static field by name, through reflection on the static type
		// T; if no such field exists, GetField returns null and the call throws.
		return typeof(T).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static).GetValue(screen);
	}

	static void Click(GameRun game, string button, Func<bool> done)
	{
		// Clicks a sample screen's GUI button by its caption, which must match exactly; the test
		// then waits for done.
		GUI.StandInClick(button);
		game.RunUntil(done, 5f);
	}

	[Fact]
	public void PlayerStartsInTheSdkScreensSceneWhoseUserScreenLogsItsLogin()
	{
		using (var game = new GameRun())
		{
			// Starts the player directly in the SDK screens scene instead of the game's start
			// scene.
			Player.Start(game.Data, false, 0, Player.SdkScreensSceneName);
			Assert.Equal(Player.SdkScreensSceneName, Application.loadedLevelName);
			// All five sample screens must exist in that scene.
			Assert.All(new[] { typeof(User), typeof(StorageTutorial), typeof(RewardTutorial), typeof(ShopTutorial), typeof(PaymentUI) }, t => Assert.NotNull(GameObject.FindObjectOfType(t)));
			Click(game, "Login with Facebook", () => game.Output.Contains("[User] Facebook Login success"));
		}
	}

	[Fact]
	public void UserSampleScreenLogsInChecksTheAgeAndANicknameAndRegistersTheDevice_ThroughTheSdkStandIn()
	{
		using (GameRun game = OnMap())
		{
			User screen = Screen<User>();
			Func<string> info = () => (string)Field(screen, "m_userInfo"), status = () => (string)Field(screen, "m_status");
			// Each click waits for the text the screen builds in m_userInfo or m_status.
			Click(game, "Login with Facebook", () => info().Contains("First Name : Sam"));
			Click(game, "Logout", () => status() == "Logged out.");
			Assert.Contains("First Name : ,", info());
			// The UI login is cancelled here, which gives an error status.
			Click(game, "Login with UI", () => status() == "Login error: sign-in view cancelled");
			Click(game, "Guest Login", () => status() == "Logged in");
			Assert.Contains("Account Id : " + Hatch.ServiceIdentity.GetUserProfile().GetSharedAccountId(), info());
			Ralriro.AgeGenderQuery.StandInSetAnswer(DateTime.Today.AddYears(-30), "m");
			Click(game, "Age Gender Query", () => status() == "Success");
			// An answer of 30 years before today is read back as age 30.
			Assert.StartsWith("Query successful: age = 30", info());
			Click(game, "Validate Nickname", () => info().Contains("isValid = False"));
			string device = Ralriro.TestDevice.GetDeviceName();
			// The captions include the device name on a second line, so they are built the same
			// way.
			Click(game, "Register device\n" + device, () => (string)Field(screen, "m_registeringStatus") == " ok");
			Click(game, "Ungregister Device\n" + device, () => (string)Field(screen, "m_unregisteringStatus") == " ok");
		}
	}

	/// <summary>
	/// Unpaid purchases fail; a purchase marked as paid leaves one voucher, which can be fetched
	/// and consumed once; a click on Simulator then switches the provider.
	/// </summary>
	[Fact]
	public void PaymentSampleScreenBuysUnpaidRestoresAndConsumesAPaidVoucher_ThroughTheBillingStandIn()
	{
		using (GameRun game = OnMap())
		{
			PaymentUI screen = Screen<PaymentUI>();
			Func<string> last = () => (string)Field(screen, "_lastEvent");
			game.RunUntil(() => last() == "Payment provider initialized iOSStore", 2f);
			Click(game, "coinsbundle1_99", () => last() == "Purchase failed, status: 2 payment status: PurchaseNotPaid");
			Click(game, "Restore", () => last() == "Restore success iOSStore");
			Click(game, "Consume One", () => last() == "Nothing to consume !!!");
			// Marks the next purchase as paid.
			Ralriro.Payment.StandInPayNextPurchase();
			Click(game, "coinsbundle4_99", () => last() == "Purchase success PurchaseSucceeded");
			Click(game, "Fetch Wallet", () => last() == "Wallet fetch success iOSStore vouchers: 1");
			Click(game, "Consume One", () => last() == "Voucher consume success");
			// Consuming the single voucher leaves zero.
			Click(game, "Get Vouchers", () => last() == "Get Vouchers number: 0");
			Click(game, "Simulator", () => last() == "Payment provider initialized Simulator");
		}
	}

	/// <summary>
	/// Set and Get round-trip a value; when another device stores a different value under the same
	/// key, the next Set resolves the conflict by keeping the local value.
	/// </summary>
	[Fact]
	public void StorageSampleScreenSetsGetsAndKeepsItsValueInAConflict_ThroughTheSdkStorageStandIn()
	{
		using (GameRun game = OnMap())
		{
			StorageTutorial screen = Screen<StorageTutorial>();
			Func<string> debug = () => (string)Field(screen, "m_storageDebug");
			Click(game, "Set", () => debug() == "Successfully set: 'TestKey' to 'TestValue'");
			Click(game, "Get", () => debug() == "Got value: 'TestKey' = 'TestValue'");
			// Stores a different value under the same key from another device, so the next Set
			// meets a conflict.
			Ralriro.ServiceStorage.StandInSetOnOtherDevice("TestKey", "OtherValue");
			Click(game, "Set", () => debug().StartsWith("Successfully set"));
			Assert.Contains("[Storage] Got a conflict and resolved it by using the local value", game.Output);
			Click(game, "Get", () => debug() == "Got value: 'TestKey' = 'TestValue'");
		}
	}

	[Fact]
	public void RewardSampleScreenShowsAReadyVideoAndCountsItsReward_ThroughTheAdsStandIn()
	{
		using (GameRun game = OnMap())
		{
			RewardTutorial screen = Screen<RewardTutorial>();
			// Half a second with no ad made ready leaves the reward not ready.
			game.Run(0.5f);
			Assert.False((bool)Field(screen, "m_rewardReady"));
			Ralriro.ServiceAds.StandInMakeReady("RewardVideo", Ralriro.Ads.RewardResult.RewardCompleted);
			game.RunUntil(() => (bool)Field(screen, "m_rewardReady"), 1f);
			Click(game, "Watch video to get super powers", () => (int)Field(screen, "m_rewards") == 1);
			// Watching uses up the ready video, so the flag turns false again.
			game.RunUntil(() => !(bool)Field(screen, "m_rewardReady"), 1f);
		}
	}

	/// <summary>
	/// A product whose metadata names an icon file gets that icon as its asset; once the file is
	/// deleted, a reload fails and leaves no products.
	/// </summary>
	[Fact]
	public void ShopSampleScreenListsProductsWithTheirIconsAndReloads_ThroughTheBillingAndAssetsStandIns()
	{
		using (GameRun game = OnMap())
		{
			// Writes a small icon file; the check below expects the loaded texture to be 40 pixels
			// wide.
			byte[] png = new byte[24];
			new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }.CopyTo(png, 0);
			png[19] = 40;
			png[23] = 20;
			string icon = Path.Combine(Hatch.AssetsFolder, "coins_icon.png");
			Directory.CreateDirectory(Hatch.AssetsFolder);
			File.WriteAllBytes(icon, png);
			// The metadata names the icon file, and the screen keys the loaded texture by the
			// product title, "200 coins".
			Ralriro.Payment.StandInAddStoreProduct("coinsbundle1_99", "200 coins", "$1.99", 1.99, new Ralriro.StringDict { { "iconName", "coins_icon.png" } });

			ShopTutorial screen = Screen<ShopTutorial>();
			Func<string> status = () => (string)Field(screen, "m_pageStatus");
			game.RunUntil(() => status() == "Ready", 2f);
			Assert.Equal(40, ((Dictionary<string, Texture2D>)Field(screen, "m_assets"))["200 coins"].width);
			// Deleting the icon makes the reload fail.
			File.Delete(icon);
			Click(game, "Reload", () => status().StartsWith("Asset loading failed"));
			Assert.Empty((Ralriro.CatalogProducts)Field(screen, "m_products"));
		}
	}

	/// <summary>
	/// Toggles the panel, so callers must have it closed first; the short run lets it activate.
	/// </summary>
	static DebugPanel OpenDebugPanel(GameRun game)
	{
		PopupManager.Instance.ToggleDebugPanel();
		game.Run(0.1f);
		return PopupManager.Instance.DebugPanel;
	}

	static void Press(Component panel, string button)
	{
		// Finds the button by path under the panel's Tabs child, such as Tabs/Cheats/ButtonMap,
		// and invokes its click handlers directly, without pointer input.
		panel.transform.Find("Tabs/" + button).GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
	}

	/// <summary>
	/// Sets the key down and then up, with a short run after each so the game sees both states.
	/// </summary>
	static void Tap(GameRun game, KeyCode key)
	{
		Input.SetKey(key, true);
		game.Run(0.05f);
		Input.SetKey(key, false);
		game.Run(0.05f);
	}

	/// <summary>
	/// P opens the debug panel and its toggle button closes it; the network toggle shows the
	/// network panel; tabs switch, and the chosen tab is saved in PlayerPrefs.
	/// </summary>
	[Fact]
	public void DebugPanelShowsByKeyPOrItsDebugBuildToggleAndSwitchesTabs()
	{
		using (GameRun game = OnMap())
		{
			PopupManager manager = PopupManager.Instance;
			DebugPanel panel = manager.DebugPanel;
			Assert.False(panel.gameObject.activeSelf);
			Tap(game, KeyCode.P);
			Assert.True(panel.gameObject.activeSelf);
			var toggle = (GameObject)Scene.Get(manager, "m_buttonToggleDebugPanel");
			Assert.True(toggle.activeInHierarchy);
			// The toggle button closes the panel that P opened.
			toggle.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
			Assert.False(panel.gameObject.activeSelf);
			((GameObject)Scene.Get(manager, "m_buttonToggleDebugNetworkPanel")).GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
			Assert.True(UnityEngine.Object.FindObjectOfType<DebugNetworkPanel>().gameObject.activeSelf);

			OpenDebugPanel(game);
			Press(panel, "TabBar/ButtonTabServer");
			// Switching to Server shows that tab, hides Cheats, and saves "Server" under
			// DebugPanelActiveTab.
			Assert.True(panel.transform.Find("Tabs/Server").gameObject.activeSelf);
			Assert.False(panel.transform.Find("Tabs/Cheats").gameObject.activeSelf);
			Assert.Equal("Server", PlayerPrefs.GetString("DebugPanelActiveTab"));
			// This build's gameConfig.json has no "testConfigs" flag: the configs tab lists none to load.
			Press(panel, "TabBar/ButtonTabConfigsPanel");
			// The configs tab shows the current ConfigId.
			Assert.Equal(GameConfig.Instance.ConfigId, panel.transform.Find("Tabs/ConfigsPanel/ConfigId").GetComponent<UnityEngine.UI.Text>().text);
			Assert.Equal(0, panel.transform.Find("Tabs/ConfigsPanel/Configs").childCount);
		}
	}

	[Fact]
	public void DebugPanelOpensEachPopup()
	{
		using (GameRun game = OnMap())
		{
			DebugPanel panel = OpenDebugPanel(game);
			var opened = new HashSet<Type>();
			foreach (UnityEngine.UI.Button button in panel.transform.Find("Tabs/Popups").GetComponentsInChildren<UnityEngine.UI.Button>())
			{
				// Its popup is asked for level index 100; the levels here end at 8.
				if (button.name == "ButtonOnCharacterChallenge")
				{
					continue;
				}
				button.onClick.Invoke();
				game.RunUntil(PopupManager.Instance.IsAnyPopupOpen, 2f);
				// Collects every open popup type, since one button may open more than one popup,
				// then closes them all before the next button.
				opened.UnionWith(PopupManager.Instance.GetComponentsInChildren<PopupBase>().Where(p => p.IsOpened()).Select(p => p.GetType()));
				PopupManager.Instance.CloseAllPopups();
				game.RunUntil(() => !PopupManager.Instance.IsAnyPopupOpen(), 3f);
			}
			// Every popup but the ad promo, which has no button here.
			Type[] all = PopupManager.Instance.GetComponentsInChildren<PopupBase>(true).Select(p => p.GetType()).ToArray();
			// Except leaves the types that never opened; sorted by name, these are only the
			// skipped challenge and the promo.
			Assert.Equal(new[] { typeof(PopupCharacterChallenge), typeof(PopupMainMenuPromo) }, all.Except(opened).OrderBy(t => t.Name));
		}
	}

	static void Typed(Component panel, string field, string text)
	{
		((UnityEngine.UI.InputField)Scene.Get(panel, field)).text = text;
	}

	/// <summary>
	/// Cheats unlock all levels or up to a number, give three stars up to a number (scores and
	/// leaderboard included), and reset local progress to zero.
	/// </summary>
	[Fact]
	public void DebugPanelUnlocksAndThreeStarsLevelsAndResetsLocalData()
	{
		using (GameRun game = OnMap())
		{
			DebugPanel panel = OpenDebugPanel(game);
			GameProgress progress = GameProgress.Instance;
			Press(panel, "Cheats/ButtonUnlockAll");
			// Unlock all sets the last index to LevelsCount - 1.
			Assert.Equal(GameManager.Instance.LevelsCount - 1, progress.LastLevelIndex);
			Typed(panel, "m_unlockUpTo", "5");
			Press(panel, "Cheats/ButtonUnlockUpTo");
			// Unlocking up to 5 gives last index 4, so the typed number counts from one.
			Assert.Equal(4, progress.LastLevelIndex);
			game.Run(1f);

			Typed(panel, "m_threeStarUpTo", "2");
			Press(panel, "Cheats/ButtonThreeStarUpTo");
			Assert.Equal(2, progress.LastLevelIndex);
			// Three stars up to 2 sets the last index to 2 and gives Level1 and Level2 three stars
			// each; Level3 keeps 0.
			Assert.Equal(new[] { 3, 3, 0 }, new[] { "Level1", "Level2", "Level3" }.Select(progress.GetLevelStars));
			Assert.Equal(GameManager.Instance.GetLevelParams(1).m_starLimitGold, progress.GetLevelScore("Level2"));
			int best = 0;
			// FetchScores reports the best score on the stars board through the callback; null is
			// passed as its last argument.
			Hatch.ServiceLeaderboard.FetchScores(LeaderboardManager.STARS_LEADERBOARD_NAME, (board, scores) => best = scores.Max(x => x.Score), null);
			// The best score becomes 6, the 3 + 3 stars set above.
			game.RunUntil(() => best == 6, 2f);

			Press(panel, "Cheats/ButtonResetLocalData");
			Assert.Equal(0, progress.LastLevelIndex);
			Assert.Equal(0, progress.CountAllStars());
		}
	}

	/// <summary>
	/// In a level, the cheats set turns to one, spend a life and spend all boosters; then they fail
	/// the level and, after a restart, complete it with two stars.
	/// </summary>
	[Fact]
	public void DebugPanelSetsTurnsSpendsALifeAndBoostersAndFailsOrCompletesTheLevel()
	{
		using (var game = new GameRun(firstLaunch: true))
		{
			game.RunToScene("GameLevel");
			DebugPanel panel = OpenDebugPanel(game);
			Inventory inventory = Inventory.Instance;
			// Gives two prismatics so that spending all boosters has something to remove.
			inventory.AddBoosters(PuzzleData.BoosterId.Prismatic, 2);
			int lives = inventory.LivesCount;
			Press(panel, "Cheats/ButtonSetTurnsLeftToOne");
			Press(panel, "Cheats/ButtonSpendLife");
			Press(panel, "Cheats/ButtonSpendAllBoosters");
			Assert.Equal(1, LevelManager.Instance.TurnsLeft);
			Assert.Equal(lives - 1, inventory.LivesCount);
			Assert.Equal(0, inventory.GetBoostersCount(PuzzleData.BoosterId.Prismatic));

			var failed = PopupManager.Instance.GetPopup<PopupLevelFailed>();
			Press(panel, "Cheats/ButtonFailLevel");
			game.RunUntil(failed.IsOpened, 5f);
			Assert.Contains("[analytics] level_failed level_data_name=Level1", game.Output);
			failed.OnRestart();
			// Runs three seconds after the restart before the two-star cheat.
			game.Run(3f);
			Press(panel, "Cheats/ButtonTwoStarLevel");
			game.RunUntil(() => GameProgress.Instance.GetLevelStars("Level1") == 2, 10f);
			Assert.Contains("[analytics] level_complete level_data_name=Level1", game.Output);
		}
	}

	/// <summary>
	/// The spend cheat subtracts 1000 coins, stopping at zero, and the map button goes back to the
	/// map.
	/// </summary>
	[Fact]
	public void DebugPanelSpends1000CoinsNotBelowZeroAndGoesToTheMap_ThroughTheGameServerStandIn()
	{
		using (var game = new GameRun(firstLaunch: true))
		{
			game.RunToScene("GameLevel");
			game.RunUntil(() => GameClient.Instance.IsLoggedIn);
			DebugPanel panel = OpenDebugPanel(game);
			// Each pair holds the coins set on the server and the coins expected after the spend:
			// 1500 gives 500, and 300 gives 0 instead of -700.
			foreach (int[] coins in new[] { new[] { 1500, 500 }, new[] { 300, 0 } })
			{
				GameClient.Instance.DebugPlayerSetCoins(coins[0]);
				// Waits for the client to see the server's new count before spending.
				game.RunUntil(() => Inventory.Instance.HardCoinsCount == coins[0], 5f);
				Press(panel, "Cheats/ButtonSpend1000Coins");
				game.RunUntil(() => Inventory.Instance.HardCoinsCount == coins[1], 5f);
			}
			Press(panel, "Cheats/ButtonMap");
			game.RunToScene("MapMeadow");
		}
	}

	/// <summary>
	/// Server buttons set coins, spin the daily reward, credit a paid purchase through the wallet,
	/// send a heart, and reset progress and then the whole player; a failed buy comes back as a
	/// timeout.
	/// </summary>
	[Fact]
	public void DebugPanelServerButtonsSetCoinsRedeemTheWalletSpinSendAHeartAndResetThePlayer_ThroughTheGameServerStandIn()
	{
		using (GameRun game = OnMap())
		{
			game.RunUntil(() => GameClient.Instance.IsLoggedIn);
			DebugPanel panel = OpenDebugPanel(game);
			var output = (UnityEngine.UI.Text)Scene.Get(panel, "m_serverOutput");
			panel.transform.Find("Tabs/Server/ServerGiveCoinsAmount").GetComponent<UnityEngine.UI.InputField>().text = "321";
			Press(panel, "Server/ButtonServerGiveCoins");
			game.RunUntil(() => Inventory.Instance.HardCoinsCount == 321, 5f);
			Press(panel, "Cheats/ButtonSpendAllCoins");
			game.RunUntil(() => Inventory.Instance.HardCoinsCount == 0, 5f);
			Press(panel, "Server/ButtonServerSpinDailyReward");
			// The spin must return a coins result and add to the count, which becomes the baseline
			// for the purchase.
			game.RunUntil(() => output.text.Contains("\"winType\":\"COINS\"") && Inventory.Instance.HardCoinsCount > 0, 5f);
			int coins = Inventory.Instance.HardCoinsCount;
			Ralriro.Payment.StandInPayNextPurchase();
			// Buys coinsbundle1_99 with the next purchase marked as paid; both callbacks do
			// nothing, and the wallet check below credits the 200 coins.
			Hatch.ServicePayment.PurchaseProduct(Hatch.ServicePayment.GetCatalog().First(p => p.GetId() == "coinsbundle1_99"), info => { }, (status, info) => { });
			game.Run(0.1f);
			Press(panel, "Server/ButtonServerLogWallet");
			Press(panel, "Server/ButtonServerCheckWallet");
			game.RunUntil(() => Inventory.Instance.HardCoinsCount == coins + 200, 5f);
			Press(panel, "Cheats/ButtonSendGift");
			// The request body names receiver 2000 with a FACEBOOK id type and the SEND_HEART
			// message type.
			game.RunUntil(() => output.text.Contains("\"receiverId\":\"2000\",\"idType\":\"FACEBOOK\",\"messageType\":\"SEND_HEART\""), 5f);

			var levels = new Dictionary<string, RequestStatusLevel.LevelProgressUpdate> { { "Level1", new RequestStatusLevel.LevelProgressUpdate { score = 900, stars = 1 } } };
			bool submitted = false;
			// Submits progress first, so the reset has something to delete.
			GameClient.Instance.SubmitLevelProgress(1, null, levels, (err, data) => submitted = true);
			game.RunUntil(() => submitted, 5f);
			Press(panel, "Server/ButtonServerResetLevelProgress");
			game.RunUntil(() => game.Output.Contains("GET /internal/player/delete/progress -> 200"), 5f);
			Press(panel, "Server/ButtonServerGetStatus");
			// The status then shows empty progress and last index 0.
			game.RunUntil(() => output.text.Contains("\"progress\":{},\"lastLevelIndex\":0"), 5f);
			Press(panel, "Cheats/ButtonResetServerData");
			// Resetting all server data brings coins back to InitialHardCoinsCount.
			game.RunUntil(() => Inventory.Instance.HardCoinsCount == GameConfig.Instance.InitialHardCoinsCount, 5f);
			Assert.Contains("[server] GET /internal/player/delete/all -> 200", game.Output);

			// Fail-buy: the game takes the server's answer for a timeout and keeps the buy pending.
			panel.transform.Find("Tabs/Server/ToggleServerSetFailBuyItem").GetComponent<UnityEngine.UI.Toggle>().isOn = true;
			GameRequestError? result = null;
			// Index 0 and the item name are passed; the callback stores the error so the wait
			// below can end.
			GameClient.Instance.BuyItem("GoldenHammer", 0, (err, id) => result = err);
			game.RunUntil(() => result.HasValue, 10f);
			Assert.Equal(GameRequestError.TimeoutError, result.Value);
			// The buy stays recorded as in progress after the timeout.
			Assert.NotNull(GameProgress.Instance.GetBuyItemInProgress("GoldenHammer"));
		}
	}

	/// <summary>
	/// The cheats switch to the dummy network; the network panel connects, lists friends, submits
	/// and fetches a score, and disconnects.
	/// </summary>
	[Fact]
	public void DebugPanelSwitchesToTheDummyNetworkAndTheNetworkPanelConnectsListsFriendsAndScores_ThroughTheSdkLeaderboardStandIn()
	{
		using (GameRun game = OnMap())
		{
			DebugPanel debug = OpenDebugPanel(game);
			Press(debug, "Cheats/ButtonIsDummyConnected");
			Press(debug, "Cheats/ButtonCurrentNetwork");
			// Two presses on the network button bring its label to Dummy.
			Press(debug, "Cheats/ButtonCurrentNetwork");
			Assert.Equal("Network : Dummy", debug.transform.Find("Tabs/Cheats/ButtonCurrentNetwork/Text").GetComponent<UnityEngine.UI.Text>().text);
			PopupManager.Instance.ToggleDebugNetworkPanel();
			DebugNetworkPanel panel = UnityEngine.Object.FindObjectOfType<DebugNetworkPanel>();
			game.Run(0.1f);
			var status = (UnityEngine.UI.Text)Scene.Get(panel, "m_connectionStatus");
			var list = (UnityEngine.UI.Text)Scene.Get(panel, "m_friendsList");
			Press(panel, "Cheats/ButtonConnectToNetwork");
			// Waits for the exact connected status text, trailing space included, and a friends
			// list that holds a known friend.
			game.RunUntil(() => status.text == "DebugPanel :: OnSocialNetworkConnected :: Success " && list.text.Contains("\n Lionel Messi"), 3f);

			Typed(panel, "m_levelToSubmit", "Level1");
			Typed(panel, "m_scoreToSubmit", "1234");
			Press(panel, "Cheats/ButtonSubmitScore");
			game.Run(0.1f);
			Press(panel, "Cheats/ButtonFetchScores");
			// The fetched list must include the score 1234 just submitted for Level1.
			game.RunUntil(() => list.text.Contains(" 1234"), 5f);
			Press(panel, "Cheats/ButtonDisconnect");
			Assert.Equal(SocialEnums.NetworkStatus.Disconnected, SocialFriends.Instance.CurrentSocialNetworkStatus);
		}
	}

	/// <summary>
	/// Q refills lives to the maximum, Z and A scroll the map back and forward, and in a level a
	/// right click on an item destroys it.
	/// </summary>
	[Fact]
	public void HiddenKeysRefillLivesScrollTheMapAndRightClickDestroysAnItem()
	{
		using (GameRun game = OnMap())
		{
			// Spends two lives so the refill has something to restore.
			Inventory.Instance.SpendLives(2);
			Tap(game, KeyCode.Q);
			Assert.Equal(GameConfig.Instance.MaxLivesCount, Inventory.Instance.LivesCount);

			MapScroller scroller = UnityEngine.Object.FindObjectOfType<MapScroller>();
			int start = scroller.TargetPointIndex;
			Input.SetKey(KeyCode.Z, true);
			game.Run(0.1f);
			Input.SetKey(KeyCode.Z, false);
			game.Run(0.05f);
			int back = scroller.TargetPointIndex;
			Input.SetKey(KeyCode.A, true);
			game.Run(0.1f);
			Input.SetKey(KeyCode.A, false);
			game.Run(0.05f);
			// Holding Z for 0.1 s moves the index below the start, and holding A moves it back
			// above that point.
			Assert.True(back < start && scroller.TargetPointIndex > back);

			GameManager.Instance.StartLevel(0);
			game.RunToScene("GameLevel");
			// Waits for the PlayerMove state so the level accepts the click.
			game.RunUntil(() => LevelManager.Instance.CurrentStateName == "PlayerMove", 10f);
			LinkableItem item = LevelManager.Instance.Grid.GetComponentsInChildren<LinkableItem>().First();
			Input.SetMousePosition(LevelCameras.MainCamera.WorldToScreenPoint(item.transform.position));
			// Button 1 is the right mouse button.
			Input.SetMouseButton(1, true);
			game.Run(0.05f);
			Input.SetMouseButton(1, false);
			// Unity's == reports a destroyed object as null, so this waits until the item is
			// destroyed.
			game.RunUntil(() => item == null, 3f);
		}
	}
}
