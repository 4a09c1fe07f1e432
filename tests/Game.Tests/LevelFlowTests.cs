/*
 * Each test opens a level through InLevel, which starts the game, waits on the map for login and
 * the starting coin balance, unlocks levels and starts one, then plays it through small helpers.
 * Drop sends a test drop event at a column's centre, PlayLastTurn uses the debug panel to leave
 * one turn and drops into three columns, Tap presses and releases the mouse over two frames, and
 * TapBooster and TapPause tap HUD buttons. Assertions read game state, popup state, private fields
 * through Scene.Get and the console output GameRun captures, where analytics and server lines
 * appear. Purchases go through GameClient to the server at BuildConfig.GameServerUrl; a line such
 * as "[server] POST /currency/buy/Turns -> 200" shows one succeeded.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>A level's way out and its helps: continues, failure, completion, pause, tutorials, boosters and the discount offer.</summary>
public class LevelFlowTests
{
	/// <summary>From the map, logged in, with the levels up to this one (or further) unlocked, at the level's first player move.</summary>
	static GameRun InLevel(int index, int lastLevelIndex = 0)
	{
		// The caller owns the returned GameRun and disposes it with using.
		var game = new GameRun();
		game.RunToScene("MapMeadow");
		// Waiting for the initial coin count as well as the login gives later purchases a known
		// balance to subtract from.
		game.RunUntil(() => GameClient.Instance.IsLoggedIn && Inventory.Instance.HardCoinsCount == GameConfig.Instance.InitialHardCoinsCount);
		// The larger of the two indexes plus one is unlocked, so InLevel(0, 3) passes 4 and plays
		// the first level with more of the map open.
		GameManager.Instance.UnlockLevelsUpTo(Math.Max(index, lastLevelIndex) + 1);
		GameManager.Instance.StartLevel(index);
		game.RunToScene("GameLevel");
		WaitMove(game);
		return game;
	}

	static void WaitMove(GameRun game)
	{
		// Uses RunUntil's default limit of 30 s of game time.
		game.RunUntil(() => LevelManager.Instance.CurrentStateName == "PlayerMove");
	}

	static void Drop(GameRun game, int column)
	{
		// A drop sent outside PlayerMove would arrive while the board is still busy, so each drop
		// first waits for the move state.
		WaitMove(game);
		EventManager.SendEvent(new TestEventDropItem { position = LevelManager.Instance.Grid.GetCellCenter(column) });
		// 0.1 s lets the drop be taken up before the next helper call.
		game.Run(0.1f);
	}

	/// <summary>The debug panel's "one turn left", then the turn's three drops.</summary>
	static void PlayLastTurn(GameRun game)
	{
		PopupManager.Instance.DebugPanel.SetTurnsLeftToOne();
		for (int column = 0; column < 3; column++)
		{
			Drop(game, column);
		}
	}

	/// <summary>A press and release of the mouse at a world point seen by the camera.</summary>
	static void Tap(Camera camera, Vector3 world)
	{
		// The world point goes through the camera to screen space; press and release each get
		// exactly one Engine.Frame, so the game sees a down frame and then an up frame.
		Input.SetMousePosition(camera.WorldToScreenPoint(world));
		Input.SetMouseButton(0, true);
		Engine.Frame();
		Input.SetMouseButton(0, false);
		Engine.Frame();
	}

	static void TapBooster(GameRun game, PuzzleData.BoosterId id)
	{
		// Matches buttons on their private m_boosterId field.
		BoosterButton button = Array.Find(GameObject.FindObjectsOfType<BoosterButton>(), b => (PuzzleData.BoosterId)Scene.Get(b, "m_boosterId") == id);
		// Waits for the button to be enabled; a tap on a disabled one would go to the board
		// instead.
		game.RunUntil(() => button.IsEnabled, 2f);
		Tap(LevelCameras.HudCamera, button.transform.position);
		game.Run(0.2f);
	}

	static void TapPause(GameRun game)
	{
		Tap(LevelCameras.HudCamera, GameObject.FindObjectOfType<PauseButton>().transform.position);
		// The tap only counts once the pause popup reports opened.
		game.RunUntil(PopupManager.Instance.GetPopup<PopupLevelPause>().IsOpened, 2f);
	}

	static void Buy(GameRun game, string itemProductId)
	{
		// Stays null until the purchase callback runs, so HasValue marks that the request has
		// finished.
		GameRequestError? result = null;
		GameClient.Instance.BuyItem(itemProductId, 0, (err, id) => result = err);
		game.RunUntil(() => result.HasValue, 10f);
		Assert.Equal(GameRequestError.NoError, result.Value);
	}

	/// <summary>
	/// Shorthand for the popup manager's lookup.
	/// </summary>
	static T Popup<T>() where T : PopupBase
	{
		return PopupManager.Instance.GetPopup<T>();
	}

	[Fact]
	public void OutOfTurnsBuysMoreTurnsToContinueAndDecliningFails_ThroughTheServerStandIn()
	{
		using (GameRun game = InLevel(0))
		{
			var popup = Popup<PopupOutOfTurns>();
			PlayLastTurn(game);
			game.RunUntil(popup.IsOpened);
			// The out-of-turns popup is expected to stop the game's time.
			Assert.Equal(0f, Time.timeScale);

			popup.OnBuyTurns();
			WaitMove(game);
			Assert.Contains("[server] POST /currency/buy/Turns -> 200", game.Output);
			// The Turns product's hard-coin price comes off the starting balance.
			Assert.Equal(GameConfig.Instance.InitialHardCoinsCount - GameConfig.Instance.GetItemProductInfo("Turns").priceHardCoins, Inventory.Instance.HardCoinsCount);
			Assert.Equal(GameConfig.Instance.ExtraTurnsCount, LevelManager.Instance.TurnsLeft);
			// After the purchase the turn queue must be refilled to its full length and the time
			// scale back at 1.
			Assert.Equal(LevelManager.Instance.TurnQueue.QueueLength, LevelManager.Instance.TurnQueue.Items.Count);
			Assert.Equal(1f, Time.timeScale);

			PlayLastTurn(game);
			game.RunUntil(popup.IsOpened);
			// Declining this time by closing the popup must lead to the level-failed popup within
			// 3 s.
			popup.OnCloseButton();
			game.RunUntil(Popup<PopupLevelFailed>().IsOpened, 3f);
			Assert.Contains("[analytics] level_failed level_data_name=Level1", game.Output);
		}
	}

	[Fact]
	public void OutOfTimeBuysMoreTimeAndTheClockRunsOn_ThroughTheServerStandIn()
	{
		// Level index 5 plays against a clock, so the popup opens in its out-of-time mode.
		using (GameRun game = InLevel(5))
		{
			var popup = Popup<PopupOutOfTurns>();
			int lives = Inventory.Instance.LivesCount;
			// One drop starts play; then up to 30 s of game time for the clock to run out.
			Drop(game, 0);
			game.RunUntil(popup.IsOpened, 30f);
			Assert.Equal(PopupOutOfTurns.Mode.OutOfTime, Scene.Get(popup, "m_mode"));

			popup.OnBuyTime();
			WaitMove(game);
			Assert.Contains("[server] POST /currency/buy/Time -> 200", game.Output);
			float time = LevelManager.Instance.TimeLeft;
			// Frames run between the purchase and the next move, so up to 1 s of the extra time
			// may already be gone.
			Assert.InRange(time, GameConfig.Instance.ExtraTime - 1f, GameConfig.Instance.ExtraTime);
			// The earlier drop has cost one life; buying time must not take another.
			Assert.Equal(lives - 1, Inventory.Instance.LivesCount);
			game.Run(1f);
			// More than 0.9 s of a 1 s run must come off, so the clock is running again.
			Assert.True(LevelManager.Instance.TimeLeft < time - 0.9f);
		}
	}

	[Fact]
	public void ContinueBundleFiresTheLevelBoosterOnTheNextMove_ThroughTheServerStandIn()
	{
		using (GameRun game = InLevel(0, 1))
		{
			var popup = Popup<PopupOutOfTurns>();
			// Prismatic stock before the bundle, to show the bundled one is used rather than kept.
			int prismatics = Inventory.Instance.GetCountOfPrismatics();
			PlayLastTurn(game);
			game.RunUntil(popup.IsOpened);

			popup.OnBuyTurnsAndBooster();
			WaitMove(game);
			// 0.5 s more lets the booster reach the queue.
			game.Run(0.5f);
			Assert.Contains("[server] POST /currency/buy/TurnsAndPrismatic -> 200", game.Output);
			// The bundle's prismatic is given and straight away used: it leads the refilled queue.
			Assert.Equal(prismatics, Inventory.Instance.GetCountOfPrismatics());
			// The first queued item must be a booster item.
			Assert.True(LevelManager.Instance.TurnQueue.Items[0].GetComponent<BaseItem>().IsBooster);
		}
	}

	[Fact]
	public void LevelFailedRestartsTheLevelOrGoesBackToTheMap()
	{
		using (GameRun game = InLevel(0))
		{
			var failed = Popup<PopupLevelFailed>();
			PlayLastTurn(game);
			game.RunUntil(Popup<PopupOutOfTurns>().IsOpened);
			Popup<PopupOutOfTurns>().OnCloseButton();
			game.RunUntil(failed.IsOpened, 3f);
			// Failing leaves one life fewer than the maximum.
			Assert.Equal(GameConfig.Instance.MaxLivesCount - 1, Inventory.Instance.LivesCount);

			failed.OnRestart();
			WaitMove(game);
			// The restart counts as the level's second start in the analytics line.
			Assert.Contains("level_data_name=Level1 level_map_number=1 star_limit_bronze=10000 max_turns_count=8 config_id=scene sessions_count=1 level_starts_count=2", game.Output);
			Assert.Equal(0, LevelManager.Instance.Score);
			Assert.Equal(LevelManager.Instance.MaxTurnsCount, LevelManager.Instance.TurnsLeft);
			// The first drop of the restarted level costs a second life.
			Drop(game, 0);
			Assert.Equal(GameConfig.Instance.MaxLivesCount - 2, Inventory.Instance.LivesCount);

			// Pauses through LevelManager instead of tapping the pause button.
			LevelManager.Instance.Pause();
			game.RunUntil(Popup<PopupLevelPause>().IsOpened, 2f);
			Popup<PopupLevelPause>().OnGiveUp();
			game.RunUntil(failed.IsOpened, 3f);
			// Done on the failed popup returns to the map.
			failed.OnDone();
			game.RunToScene("MapMeadow");
		}
	}

	[Fact]
	public void RestartWithNoLivesLeftOffersLivesInstead()
	{
		using (GameRun game = InLevel(0))
		{
			// One drop first, so the level has a move made before the lives run out.
			Drop(game, 0);
			while (Inventory.Instance.LivesCount > 0)
			{
				// The debug panel takes one life per call until none are left.
				PopupManager.Instance.DebugPanel.SpendLife();
			}
			LevelManager.Instance.Pause();
			game.RunUntil(Popup<PopupLevelPause>().IsOpened, 2f);
			Popup<PopupLevelPause>().OnGiveUp();
			game.RunUntil(Popup<PopupLevelFailed>().IsOpened, 3f);

			Popup<PopupLevelFailed>().OnRestart();
			// With no lives the restart opens the out-of-hearts popup instead.
			game.RunUntil(Popup<PopupOutOfHearts>().IsOpened, 3f);
			// MoveIndex still 1 shows the level was not restarted.
			Assert.Equal(1, LevelManager.Instance.MoveIndex);
		}
	}

	/// <summary>Level 2 on its first play: the tutorial's prismatic, then a good player's drops, reach gold in the first turn.</summary>
	static int CompleteLevelTwo(GameRun game)
	{
		// Level 2's tutorial is expected to appear within 2 s, and is given 0.5 s more before its
		// button is pressed.
		game.RunUntil(() => GameObject.FindObjectOfType<Tutorial>() != null, 2f);
		Tutorial tutorial = GameObject.FindObjectOfType<Tutorial>();
		game.Run(0.5f);
		tutorial.OnClickPrismaticButton();
		// A destroyed tutorial compares equal to null through UnityEngine.Object's equality, so
		// this waits for it to go away.
		game.RunUntil(() => tutorial == null, 3f);
		Drop(game, 2);
		WaitMove(game);
		// Lives after the first drop, before the bot's turn; CompleteLevelTwo returns this count.
		int lives = Inventory.Instance.LivesCount;
		// BotPlayer.FindTurn supplies the columns of one turn's drops.
		foreach (int column in BotPlayer.FindTurn())
		{
			Drop(game, column);
		}
		game.RunUntil(() => LevelManager.Instance.CurrentStateName == "LevelComplete", 30f);
		return lives;
	}

	[Fact]
	public void LevelCompleteTurnsLeftBecomeBonusDropsBanksPayAndProgressIsSubmitted_ThroughTheServerStandIn()
	{
		using (GameRun game = InLevel(1))
		{
			int bankScore = 0;
			// Adds up the score of every column bank collect event during the completion.
			EventManager.Connect<TestColumnBankCollectEvent>(e => bankScore += e.score);
			int lives = CompleteLevelTwo(game);
			int turnsLeft = LevelManager.Instance.TurnsLeft;
			Assert.True(turnsLeft > 0);
			Assert.Equal(GameConfig.Instance.MaxLivesCount - 1, lives);
			// Completing the level gives back the life the first drop took.
			Assert.Equal(lives + 1, Inventory.Instance.LivesCount);

			var popup = Popup<PopupLevelComplete>();
			// The HUD turn counters of the level-complete animation, read through two private
			// fields.
			var counters = (SpriteFontText[])Scene.Get(Scene.Get(GameObject.FindObjectOfType<LMLevelComplete>(), "m_animation"), "m_hudTurnsCountTexts");
			var counted = new HashSet<string>();
			// Samples the counter texts every frame while waiting for the popup, so each value
			// shown on the way is recorded.
			game.RunUntil(() =>
			{
				Array.ForEach(counters, c => counted.Add(c.Text));
				return popup.IsOpened();
			}, 60f);
			// One wave of drops per turn left, counted down to none.
			for (int i = 0; i <= turnsLeft; i++)
			{
				// With 3 turns left, "0", "1", "2" and "3" must all have been shown.
				Assert.Contains(i.ToString(), counted);
			}
			// The banks are expected to pay 2000 in all.
			Assert.Equal(2000, bankScore);

			int score = LevelManager.Instance.Score;
			Assert.Equal(score.ToString(), ((Text)Scene.Get(popup, "m_textScore")).text);
			// After 1.5 s every star image must have reached full scale.
			game.Run(1.5f);
			Assert.All((Image[])Scene.Get(popup, "m_starImages"), star => Assert.Equal(Vector3.one, star.transform.localScale));
			// Completing level index 1 moves the last level index to 2.
			Assert.Equal(2, GameProgress.Instance.LastLevelIndex);
			Assert.Equal(3, GameProgress.Instance.GetLevelStars("Level2"));
			Assert.Equal(score, GameProgress.Instance.GetLevelScore("Level2"));
			Assert.Contains("[server] POST /status/level -> 200", game.Output);
			using (var http = new HttpClient())
			{
				// Reads the server's player status directly, with the client's access token, to
				// check the submitted score and stars.
				string status = http.GetStringAsync(BuildConfig.GameServerUrl + "/status/player?token=" + GameClient.Instance.AccessToken).Result;
				Assert.Contains("\"Level2\":{\"score\":" + score + ",\"stars\":3}", status);
				Assert.Contains("\"lastLevelIndex\":2", status);
			}

			popup.OnDone();
			game.RunToScene("MapMeadow");
		}
	}

	[Fact]
	public void RetryAfterLevelCompleteRestartsTheLevelEvenWithNoLivesLeft()
	{
		using (GameRun game = InLevel(1))
		{
			CompleteLevelTwo(game);
			var popup = Popup<PopupLevelComplete>();
			game.RunUntil(popup.IsOpened, 60f);
			// All lives are spent only after the complete popup has opened.
			while (Inventory.Instance.LivesCount > 0)
			{
				PopupManager.Instance.DebugPanel.SpendLife();
			}

			popup.OnRetry();
			WaitMove(game);
			// Retry must restart at once without the out-of-hearts popup, unlike a restart from
			// the failed popup.
			Assert.False(Popup<PopupOutOfHearts>().IsOpened());
			Assert.Equal(0, LevelManager.Instance.Score);
			Assert.Equal(LevelManager.Instance.MaxTurnsCount, LevelManager.Instance.TurnsLeft);
			// The retry is counted as Level2's second start.
			Assert.Contains("level_data_name=Level2 level_map_number=2 star_limit_bronze=5000 max_turns_count=15 config_id=scene sessions_count=1 level_starts_count=2", game.Output);
		}
	}

	[Fact]
	public void PauseStopsTheClockContinueRunsItAndGivingUpFailsTheLevel()
	{
		using (GameRun game = InLevel(5))
		{
			// A first drop, so play is under way before the pause.
			Drop(game, 0);
			WaitMove(game);
			TapPause(game);
			Assert.True(LevelManager.Instance.IsPaused);
			float time = LevelManager.Instance.TimeLeft;
			game.Run(1f);
			// Paused, 1 s of run time must leave the time left exactly unchanged.
			Assert.Equal(time, LevelManager.Instance.TimeLeft);

			Popup<PopupLevelPause>().OnContinue();
			game.RunUntil(() => !LevelManager.Instance.IsPaused, 2f);
			Assert.Equal(1f, Time.timeScale);
			game.Run(1f);
			// After continuing, 1 s must take more than 0.9 s off.
			Assert.True(LevelManager.Instance.TimeLeft < time - 0.9f);

			TapPause(game);
			Popup<PopupLevelPause>().OnGiveUp();
			game.RunUntil(Popup<PopupLevelFailed>().IsOpened, 3f);
			// Giving up marks the level as abandoned, and both analytics lines must show it.
			Assert.True(LevelManager.Instance.IsLevelAbandoned);
			Assert.Contains("use_type=level_abandoned", game.Output);
			Assert.Contains("level_outcome=abandon", game.Output);
		}
	}

	[Fact]
	public void TutorialLetsInputOnlyIntoItsMarkedCellAndEndsOnTheTap()
	{
		using (GameRun game = InLevel(4))
		{
			Tutorial tutorial = GameObject.FindObjectOfType<Tutorial>();
			LevelGrid grid = LevelManager.Instance.Grid;
			// The tutorial narrows input to the cell rect at column 2, row 0; the test waits until
			// that rect is set.
			game.RunUntil(() => LevelManager.Instance.GetAllowedInputRect() == grid.GetCellRect(2, 0), 2f);

			// A drop in column 0 lies outside the rect, so no move is made.
			Drop(game, 0);
			Assert.Equal(0, LevelManager.Instance.MoveIndex);

			// Column 2's first free row, taken before the tap, is where the new item must land.
			int topOpenRow = grid.GetTopOpenRow(2);
			Tap(LevelCameras.MainCamera, grid.GetCellCenter(2, 0));
			game.Run(1f);
			Assert.Equal(1, LevelManager.Instance.MoveIndex);
			Assert.NotNull(grid[2, topOpenRow].GetCellItem<SimpleItem>());
			Assert.True(tutorial == null);
			// Once the tutorial is gone the allowed-input rect is an empty Rect again.
			Assert.Equal(new Rect(), LevelManager.Instance.GetAllowedInputRect());
		}
	}

	[Fact]
	public void BoosterTutorialHandsOutItsBoosterAndUsesOneFree()
	{
		using (GameRun game = InLevel(1))
		{
			Tutorial tutorial = GameObject.FindObjectOfType<Tutorial>();
			// The tutorial's booster dialog, read through a private field.
			var dialog = (RectTransform)Scene.Get(tutorial, "m_boosterDialog");
			game.RunUntil(() => dialog.gameObject.activeSelf, 2f);
			// While the dialog shows, a drop is refused and no move is made.
			Drop(game, 0);
			Assert.Equal(0, LevelManager.Instance.MoveIndex);

			// Invokes the dialog button's listeners directly, as a click would.
			dialog.GetComponentInChildren<Button>().onClick.Invoke();
			game.RunUntil(() => tutorial == null, 3f);
			// The stock must equal TutorialBoostersCount even after one prismatic has gone into
			// the queue, which holds one item more than its length with it at the front.
			Assert.Equal(GameConfig.Instance.TutorialBoostersCount, Inventory.Instance.GetCountOfPrismatics());
			Assert.Equal(LevelManager.Instance.TurnQueue.QueueLength + 1, LevelManager.Instance.TurnQueue.Items.Count);
			Assert.True(LevelManager.Instance.TurnQueue.Items[0].GetComponent<PrismaticItem>() != null);
			// The next drop is accepted and counts as the first move.
			Drop(game, 0);
			Assert.Equal(1, LevelManager.Instance.MoveIndex);
		}
	}

	[Fact]
	public void BoostersAreRefusedWhileLocked()
	{
		using (var game = new GameRun(firstLaunch: true))
		{
			// A first launch goes to level 1, where the booster buttons are disabled.
			game.RunToScene("GameLevel");
			WaitMove(game);
			game.Run(0.5f);
			// The buttons are out of play: a tap there is a tap on the board.
			foreach (BoosterButton button in GameObject.FindObjectsOfType<BoosterButton>())
			{
				Assert.False(button.IsEnabled);
				Tap(LevelCameras.HudCamera, button.transform.position);
				game.Run(1f);
				// A tap on a disabled button must neither open the buy popup nor enter the
				// UseBooster state.
				Assert.False(Popup<PopupBuyBooster>().IsOpened());
				Assert.NotEqual("UseBooster", LevelManager.Instance.CurrentStateName);
			}
		}
	}

	[Fact]
	public void PrismaticJoinsTheQueueAndMidasTouchTurnsThePickedColumnToScoreEachFromStockAfterTheFirstDropWithoutASecondLife_ThroughTheServerStandIn()
	{
		using (GameRun game = InLevel(0, 3))
		{
			// Buys one of each booster through the server.
			Buy(game, "Prismatic");
			Buy(game, "MidasTouch");
			int lives = Inventory.Instance.LivesCount;
			// The first drop spends the level's life before any booster is used.
			Drop(game, 4);
			TapBooster(game, PuzzleData.BoosterId.Prismatic);
			// Using the only bought prismatic leaves none in stock and puts one at the front of
			// the queue.
			Assert.Equal(0, Inventory.Instance.GetCountOfPrismatics());
			Assert.True(LevelManager.Instance.TurnQueue.Items[0].GetComponent<PrismaticItem>() != null);

			LevelGrid grid = LevelManager.Instance.Grid;
			// A column's top open row is also its item count: with 3 items in column 2 the score
			// is expected to grow by 3 × GetGroupScore(2) and the column to be empty afterwards,
			// while column 0 keeps its top open row.
			int items = grid.GetTopOpenRow(2), others = grid.GetTopOpenRow(0);
			int score = LevelManager.Instance.Score;
			WaitMove(game);
			TapBooster(game, PuzzleData.BoosterId.MidasTouch);
			// The Midas touch waits in UseBooster for a column to be tapped.
			Assert.Equal("UseBooster", LevelManager.Instance.CurrentStateName);
			Tap(LevelCameras.MainCamera, grid.GetCellCenter(2, 0));
			WaitMove(game);
			Assert.Equal(0, Inventory.Instance.GetBoostersCount(PuzzleData.BoosterId.MidasTouch));
			Assert.Equal(score + items * LevelManager.Instance.GetGroupScore(2), LevelManager.Instance.Score);
			Assert.Equal(0, grid.GetTopOpenRow(2));
			Assert.Equal(others, grid.GetTopOpenRow(0));
			// Using boosters costs no life beyond the one the first drop took.
			Assert.Equal(lives - 1, Inventory.Instance.LivesCount);
		}
	}

	[Fact]
	public void GoldenHammerWithNoneInStockIsBoughtThroughItsPopupAndOpensATreasureBox_ThroughTheServerStandIn()
	{
		using (GameRun game = InLevel(3))
		{
			Tutorial tutorial = GameObject.FindObjectOfType<Tutorial>();
			game.Run(0.5f);
			// Level index 3 opens with a tutorial, which is dismissed through its Midas touch
			// button.
			tutorial.OnClickMidasTouchButton();
			game.RunUntil(() => tutorial == null, 3f);

			// With no golden hammer in stock the tap opens the buy popup, which stops time.
			TapBooster(game, PuzzleData.BoosterId.GoldenHammer);
			var popup = Popup<PopupBuyBooster>();
			game.RunUntil(popup.IsOpened, 2f);
			Assert.Equal(0f, Time.timeScale);
			popup.OnBuy();
			// Buying is expected to go straight on to using the hammer.
			game.RunUntil(() => LevelManager.Instance.CurrentStateName == "UseBooster", 5f);
			Assert.Contains("[server] POST /currency/buy/GoldenHammer -> 200", game.Output);
			Assert.Equal(1, Inventory.Instance.GetCountOfGoldenHammers());

			TreasureboxItem box = LevelManager.Instance.Grid.GetComponentInChildren<TreasureboxItem>();
			int collected = GameProgress.Instance.GetAllCollectedTreasureboxesCount();
			// The tap goes to the centre of the treasure box's cell.
			Tap(LevelCameras.MainCamera, LevelManager.Instance.Grid.GetCellCenter(box.Cell.Column, box.Cell.Row));
			WaitMove(game);
			Assert.True(box.IsCollected);
			Assert.Equal(collected + 1, GameProgress.Instance.GetAllCollectedTreasureboxesCount());
			Assert.Equal(0, Inventory.Instance.GetCountOfGoldenHammers());
			// The coins spent are the booster price from GameConfig.BoosterPrice.
			Assert.Equal(GameConfig.Instance.InitialHardCoinsCount - GameConfig.Instance.BoosterPrice(PuzzleData.BoosterId.GoldenHammer), Inventory.Instance.HardCoinsCount);
		}
	}

	[Fact]
	public void RepeatedFailuresBringADiscountedBoosterOffer_ThroughTheServerStandIn()
	{
		using (GameRun game = InLevel(0, 2))
		{
			var offer = Popup<PopupExtraBoosterOrTurns>();
			// Gives up and restarts at most three times, stopping as soon as the offer has opened.
			for (int failures = 1; failures <= 3 && !offer.IsOpened(); failures++)
			{
				LevelManager.Instance.Pause();
				game.RunUntil(Popup<PopupLevelPause>().IsOpened, 2f);
				Popup<PopupLevelPause>().OnGiveUp();
				game.RunUntil(Popup<PopupLevelFailed>().IsOpened, 3f);
				// Each failure raises the booster discount index by one.
				Assert.Equal(failures, GameManager.Instance.GetBoosterDiscountIndex());
				Popup<PopupLevelFailed>().OnRestart();
				WaitMove(game);
				// One second after the restart's first move lets the offer open.
				game.Run(1f);
			}
			Assert.True(offer.IsOpened());
			Assert.Contains("[analytics] discount_offered item_product_id=GoldenHammer", game.Output);
			int index = GameManager.Instance.GetBoosterDiscountIndex();
			// The offer price is the hammer's price less the discount, cut to an int: 99 at a 0.25
			// discount gives 74.25, shown as 74.
			int price = (int)(GameConfig.Instance.BoosterPrice(PuzzleData.BoosterId.GoldenHammer) * (1f - GameConfig.Instance.DiscountValueByDiscountLevelIndex(index)));
			Assert.Equal(price.ToString(), ((Text)Scene.Get(offer, "m_priceText")).text);

			offer.OnBuy();
			game.RunUntil(() => Inventory.Instance.GetCountOfGoldenHammers() == 1, 5f);
			Assert.Contains("[server] POST /currency/buy/GoldenHammer -> 200", game.Output);
			// The purchase costs the discounted price, not the full one.
			Assert.Equal(GameConfig.Instance.InitialHardCoinsCount - price, Inventory.Instance.HardCoinsCount);
		}
	}
}
