using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Level play from each level file's start: turns, items, goals, the clock, the roof and the bot.</summary>
public class LevelPlayTests
{
	const string NoQueue = "\"PredefinedQueue\": {\"enabled\": false, \"items\": []}";

	static LevelManager Level
	{
		get { return LevelManager.Instance; }
	}

	/// <summary>Level n started from the map, its file edited first (pairs of text and replacement), run to the first player move.</summary>
	static GameRun Play(int n, params string[] edits)
	{
		return Start(new GameRun(), n, edits);
	}

	static GameRun Start(GameRun game, int n, params string[] edits)
	{
		try
		{
			game.RunToScene("MapMeadow");
			GameManager manager = GameManager.Instance;
			LevelData data = manager.m_levels[n - 1];
			string json = data.m_data.text;
			for (int i = 0; i < edits.Length; i += 2)
			{
				Assert.Contains(edits[i], json);
				json = json.Replace(edits[i], edits[i + 1]);
			}
			data.m_data = new TextAsset(json) { name = data.m_data.name };
			manager.UnlockLevelsUpTo(n);
			manager.StartLevel(n - 1);
			game.RunUntil(() => Level != null && Level.CurrentStateName == "PlayerMove");
			PassBoosterTutorial(game);
			return game;
		}
		catch
		{
			game.Dispose();
			throw;
		}
	}

	/// <summary>
	/// A booster tutorial's dialog button, as the player taps it; the golden hammer it hands out is
	/// then put away by a tap on a cell it can't hit.
	/// </summary>
	static void PassBoosterTutorial(GameRun game)
	{
		Tutorial tutorial = UnityEngine.Object.FindObjectOfType<Tutorial>();
		if (tutorial == null || tutorial.BoosterId == PuzzleData.BoosterId.Unknown)
		{
			return;
		}
		game.RunUntil(() => (bool)Scene.Get(tutorial, "m_isBoosterDialogOpen"));
		((RectTransform)Scene.Get(tutorial, "m_boosterDialog")).GetComponentInChildren<UnityEngine.UI.Button>().onClick.Invoke();
		game.Run(0.6f);
		if (tutorial.BoosterId == PuzzleData.BoosterId.GoldenHammer)
		{
			Tap(game, 0, 0);
		}
		game.RunUntil(() => tutorial == null && Level.CurrentStateName == "PlayerMove");
	}

	/// <summary>A press and release on a cell.</summary>
	static void Tap(GameRun game, int column, int row)
	{
		Input.SetMousePosition(LevelCameras.MainCamera.WorldToScreenPoint(Level.Grid.GetCellCenter(column, row)));
		Input.SetMouseButton(0, true);
		game.Run(0.3f);
		Input.SetMouseButton(0, false);
		game.Run(0.05f);
	}

	/// <summary>A predefined queue of (colour, symbol) pairs.</summary>
	static string Queue(params int[] pairs)
	{
		var items = new List<string>();
		for (int i = 0; i < pairs.Length; i += 2)
		{
			items.Add("{\"color\": " + pairs[i] + ", \"symbol\": " + pairs[i + 1] + ", \"itemDataKey\": \"\", \"repeat\": 1}");
		}
		return "\"PredefinedQueue\": {\"enabled\": true, \"items\": [" + string.Join(", ", items) + "]}";
	}

	static void Drop(GameRun game, int column)
	{
		game.RunUntil(() => Level.CurrentStateName == "PlayerMove");
		int moves = Level.MoveIndex;
		EventManager.SendEvent(new TestEventDropItem { position = Level.Grid.GetCellCenter(column) });
		game.RunUntil(() => Level.MoveIndex != moves, 2f);
	}

	/// <summary>Drops into the columns, then runs to the next turn's player move or the level's end.</summary>
	static void Turn(GameRun game, params int[] columns)
	{
		int turn = Level.TurnIndex;
		foreach (int column in columns)
		{
			Drop(game, column);
		}
		game.RunUntil(() => Level.TurnIndex > turn && new[] { "PlayerMove", "GameOver", "LevelComplete" }.Contains(Level.CurrentStateName));
	}

	static LinkableItem At(int column, int row)
	{
		return Level.Grid[column, row].GetCellItem<LinkableItem>();
	}

	static MirrorItem Mirror(int column, int row)
	{
		return Level.Grid[column, row].GetCellItem<MirrorItem>();
	}

	static int GroupScore(int links)
	{
		return (links * links + links) * Level.m_scoreUnit;
	}

	[Fact]
	public void ATurnDropsIntoTheChosenColumnsLinksBurnsFallsInCombosThenPushesTheHatcheryAndRefillsTheQueue()
	{
		// Colour 2 symbol 1 into column 1 meets (0,1) and (2,1) on the diagonals; the others link nowhere.
		using (GameRun game = Play(1, NoQueue, Queue(2, 1, 4, 4, 4, 4)))
		{
			List<GameObject> queued = new List<GameObject>(Level.TurnQueue.Items);
			SimpleItem hatched = Level.m_hatchery.GetNextRow().Find(i => i.HatcheryColumn == 4);
			LinkableItem bottom4 = At(4, 0);
			int combo = 0;

			// A press below the queue picks its first item; the release drops it into the column under the pointer.
			Tap(game, 1, 4);
			Assert.Same(queued[0], At(1, 2).gameObject);
			Drop(game, 5);
			Assert.Same(queued[1], At(5, 2).gameObject);
			Drop(game, 3);
			Assert.Same(queued[2], At(3, 2).gameObject);
			game.RunUntil(() => { combo = Math.Max(combo, Level.ComboIndex); return Level.TurnIndex == 1 && Level.CurrentStateName == "PlayerMove"; });

			// Three items linked by colour and symbol (6 links) burn; (0,2) and (2,2) fall onto (0,0) and (2,0) and burn with them (4 links each).
			Assert.Equal(GroupScore(6) + 2 * GroupScore(4), Level.Score);
			Assert.Equal(2, combo);
			Assert.Null(At(0, 1));
			Assert.Null(At(2, 1));
			Assert.Equal(7, Level.TurnsLeft);
			Assert.Same(hatched, At(4, 0));
			Assert.Same(bottom4, At(4, 1));
			Assert.Equal(3, Level.TurnQueue.Items.Count);
			Assert.Empty(Level.TurnQueue.Items.Intersect(queued));
		}
	}

	const string Limits = "\"m_starLimitBronze\": 10000, \"m_starLimitSilver\": 40000, \"m_starLimitGold\": 100000";

	[Fact]
	public void GoldWithTurnsLeftCompletesTheLevelWithThreeStarsAndGivesBackTheLifeItsFirstDropSpent()
	{
		using (GameRun game = Play(1, NoQueue, Queue(2, 1, 4, 4, 4, 4), Limits, "\"m_starLimitBronze\": 1000, \"m_starLimitSilver\": 4000, \"m_starLimitGold\": 8000"))
		{
			ChallengeCounter counter = (ChallengeCounter)Scene.Get(Level.GetComponent<ScoreChallenge>(), "m_counter");
			SpriteFontText next = counter.GetComponentInChildren<SpriteFontText>();
			int lives = Inventory.Instance.LivesCount;
			Assert.Equal("1000", next.Text);

			Drop(game, 1);
			game.RunUntil(() => Level.CurrentStateName == "PlayerMove");
			Assert.Equal(lives - 1, Inventory.Instance.LivesCount);
			Drop(game, 5);
			Drop(game, 3);
			Assert.Equal(lives - 1, Inventory.Instance.LivesCount);
			game.RunUntil(() => Level.CurrentStateName == "LevelComplete");
			// 8200 passed bronze and silver with the first group, gold with the combo.
			Assert.Equal(3, Level.Stars);
			Assert.Equal("8000", next.Text);
			Assert.True(counter.IsComplete);
			Assert.Equal(7, Level.TurnsLeft);
			Assert.Equal(lives, Inventory.Instance.LivesCount);

			game.RunUntil(() => Level.CurrentStateName == "LevelCompleteDialog", 60f);
			Assert.Equal(3, GameProgress.Instance.GetLevelStars("Level1"));
			Assert.Equal(Level.Score, GameProgress.Instance.GetLevelScore("Level1"));
			Assert.Contains("[analytics] level_complete level_data_name=Level1", game.Output);
		}
	}

	[Fact]
	public void HatcheryCoverHoldsTheLevelUntilOpenedAndUntilClosedAndTheLevelLeavesOnTheUpdateItsConditionHolds()
	{
		using (GameRun game = Play(1))
		{
			var frames = new List<KeyValuePair<string, bool>>();
			Action record = () => frames.Add(new KeyValuePair<string, bool>(Level.CurrentStateName, Level.m_hatcheryCover.IsOpened));
			Engine.AfterFrame += record;
			try
			{
				Turn(game, 0, 2, 4);
			}
			finally
			{
				Engine.AfterFrame -= record;
			}
			// Opening takes the cover's half second; the level moves up the frame it is open and waits again while it closes.
			List<string> states = frames.Select(f => f.Key).ToList();
			int open = states.IndexOf("OpenHatchery"), moveUp = states.IndexOf("MoveUpItems");
			int waitFrom = states.IndexOf("WaitAfterMoveUpItems"), waitTo = states.LastIndexOf("WaitAfterMoveUpItems");
			Assert.InRange(moveUp - open, 29, 31);
			Assert.All(frames.GetRange(open, moveUp - open), f => Assert.False(f.Value));
			Assert.True(frames[moveUp].Value);
			Assert.InRange(waitTo - waitFrom, 20, 31);
			Assert.All(frames.GetRange(waitFrom, waitTo - waitFrom), f => Assert.True(f.Value));
			// WaitAfterMoveUpItems's condition is polled each update: the level leaves on the update the cover is shut.
			Assert.Equal("WaitQueueReady", states[waitTo + 1]);
			Assert.False(frames[waitTo + 1].Value);
		}
	}

	[Fact]
	public void AGroupFromEdgeToEdgeScoresTheEdgeToEdgeBonusOnceThoughItGrowsLater()
	{
		// Level 1 with four items a turn, all c0s4. Row 2 is c0s3 at columns 0, 2 and 4.
		using (GameRun game = Play(1, "\"Length\": 3", "\"Length\": 4", NoQueue, Queue(0, 4, 0, 4, 0, 4, 0, 4)))
		{
			// At (1,2), (3,2) and (5,2) they join row 2 from the left edge to the right one.
			Drop(game, 1);
			Drop(game, 3);
			Drop(game, 5);
			game.RunUntil(() => At(5, 2).HasLinks() && Level.IsAllItemsIdle());
			Assert.Equal(Level.EdgeToEdgeScore, Level.Score);

			// The fourth, at (2,3), links into the same group: it is processed again but not paid again.
			Turn(game, 2);
			// Seven items linked by colour, three of them by symbol too.
			Assert.Equal(Level.EdgeToEdgeScore + GroupScore(10), Level.Score);
		}
	}

	/// <summary>The hatchery row of levels 1 and 3: random items in columns 0, 2 and 4.</summary>
	const string HatcheryRow = "{\"SimpleItem\": {\"ColorIndex\": -2, \"SymbolIndex\": -2}}, {}, {\"SimpleItem\": {\"ColorIndex\": -2, \"SymbolIndex\": -2}}, {}, {\"SimpleItem\": {\"ColorIndex\": -2, \"SymbolIndex\": -2}}, {}\n";

	/// <summary>Level 3 with its random balls set; the flip mirror made universal; no hatchery rows.</summary>
	static readonly string[] MirrorBoard =
	{
		"{\"MirrorItem\": {\"ColorIndex\": -1}, \"SimpleItem\": {\"ColorIndex\": -2, \"SymbolIndex\": -2}}", "{\"MirrorItem\": {\"ColorIndex\": 4}, \"SimpleItem\": {\"ColorIndex\": 4, \"SymbolIndex\": 4}}",
		"{\"MirrorItem\": {\"ColorIndex\": 6}, \"SimpleItem\": {\"ColorIndex\": -2, \"SymbolIndex\": -2}}", "{\"MirrorItem\": {\"ColorIndex\": 6}, \"SimpleItem\": {\"ColorIndex\": 4, \"SymbolIndex\": 4}}",
		"{\"ScissorItem\": {}, \"SimpleItem\": {\"ColorIndex\": -2, \"SymbolIndex\": -2}}", "{\"ScissorItem\": {}, \"SimpleItem\": {\"ColorIndex\": -1, \"SymbolIndex\": 1}}",
		"{\"MirrorItem\": {\"ColorIndex\": 2, \"isFlipMirror\": true, \"isFlipped\": false}, \"SimpleItem\": {\"ColorIndex\": -2, \"SymbolIndex\": -2}}", "{\"MirrorItem\": {\"ColorIndex\": 6, \"isFlipMirror\": true, \"isFlipped\": false}, \"SimpleItem\": {\"ColorIndex\": 2, \"SymbolIndex\": 2}}",
		HatcheryRow, "{}, {}, {}, {}, {}, {}\n",
	};

	[Fact]
	public void MirrorsBreakOnAMatchingLinkOrAnyWhenUniversalFlipMirrorsHoldWhileClosedAndTheLastMirrorCompletesTheLevelAtOnce()
	{
		// Row 0: c0s3, mirror 4 under c4s4, c0s3, c1s2, universal mirror under c4s4, c1s2.
		// Row 1: c2s1, c3s0, scissor under s1, c3s0, c2s1, c3s0. Row 2: c0s3, -, universal flip mirror (open) under c2s2, -, mirror 1, -.
		using (GameRun game = Play(3, MirrorBoard.Concat(new[] { NoQueue, Queue(3, 0, 2, 1, 1, 1, 4, 0, 0, 4, 0, 2, 2, 3, 1, 4, 0, 0) }).ToArray()))
		{
			ChallengeCounter counter = (ChallengeCounter)Scene.Get(Level.GetComponent<MirrorChallenge>(), "m_counter");
			int broken = GameProgress.Instance.GetAllBrokenMirrorsCount();

			// c3s0 burns (1,1); c2s1 on mirror 1 links by colour 2 and symbol 1; c1s1 at (3,2) links by symbol,
			// but not across the scissor to (2,1).
			Drop(game, 1);
			Drop(game, 4);
			Drop(game, 3);
			game.RunUntil(() => Level.CurrentStateName == "BurnItems");
			Assert.True(At(3, 2).HasSymbolLinks());
			Assert.False(At(2, 1).HasLinks());
			game.RunUntil(() => Level.TurnIndex == 1 && Level.CurrentStateName == "PlayerMove");
			Assert.Equal(GroupScore(4) + GroupScore(5), Level.Score);
			Assert.NotNull(Mirror(4, 2));
			Assert.True(Mirror(2, 2).IsFlipped);

			// c4s0 on (1,0) links by colour 4; c0s4 on the universal mirror's ball by symbol; c0s2 on the closed flip mirror's ball by symbol.
			int score = Level.Score;
			Turn(game, 1, 4, 2);
			Assert.Null(Mirror(1, 0));
			Assert.Null(Mirror(4, 0));
			Assert.NotNull(Mirror(2, 2));
			Assert.False(Mirror(2, 2).IsFlipped);
			Assert.Equal(score + 2 * Level.MirrorScore + 3 * GroupScore(2), Level.Score);
			Assert.Equal(broken + 2, GameProgress.Instance.GetAllBrokenMirrorsCount());
			Assert.Equal("2", counter.GetComponentInChildren<SpriteFontText>().Text);

			// The open flip mirror breaks on c2s3's colour link at (1,2), mirror 1 on c1s4's at (4,2): the level ends mid-turn.
			Drop(game, 1);
			Drop(game, 4);
			// Its last queued item burns as the level leaves the player's move for the burn.
			game.RunUntil(() => Level.TurnQueue.IsEmpty);
			Assert.Equal(2, Level.MoveIndex);
			Assert.Contains(Level.CurrentStateName, new[] { "WaitBeforeBurnItems", "BurnItems" });
			game.RunUntil(() => Level.CurrentStateName == "LevelComplete");
			Assert.True(counter.IsComplete);
			Assert.Equal(0, Level.Grid.CountCellItems<MirrorItem>());
		}
	}

	const string RandomCell = "{\"SimpleItem\": {\"ColorIndex\": -2, \"SymbolIndex\": -2}}";
	const string SixRandom = RandomCell + ", " + RandomCell + ", " + RandomCell + ", " + RandomCell + ", " + RandomCell + ", " + RandomCell + "\n";

	[Fact]
	public void ATreasureBoxOpensALockPerFirstNeighbourLinkAndTheThirdPaysAndMeetsTheGoalAtOnce()
	{
		// Level 4 with one box, the universal one at (4,1): the coloured box at (2,0) is a c4s4 ball.
		using (GameRun game = Play(4, "{\"TreasureboxItem\": {\"ColorIndex\": 1}}", "{\"SimpleItem\": {\"ColorIndex\": 4, \"SymbolIndex\": 4}}", NoQueue, Queue(0, 4, 3, 2, 4, 4)))
		{
			TreasureboxItem box = Level.Grid[4, 1].GetCellItem<TreasureboxItem>();
			TreasureboxChallenge goal = Level.GetComponent<TreasureboxChallenge>();
			int collected = GameProgress.Instance.GetAllCollectedTreasureboxesCount();

			// c0s4 at (4,3) gives (4,2) its first link: one lock; (4,3) is no neighbour of the box.
			Drop(game, 4);
			game.RunUntil(() => At(4, 3).HasLinks());
			Assert.Equal(1, (int)Scene.Get(box, "m_damageLevel"));
			// c3s2 at (5,2) and (5,1), both neighbours, link for the first time: the second and third locks.
			Drop(game, 5);
			game.RunUntil(() => At(5, 2).HasLinks());
			Assert.True(box.IsCollected);
			Assert.False(goal.IsCompleted);

			// The treasure flies to the icon: its score, the goal, and the level leaves the move with an item still queued.
			game.RunUntil(() => Level.TurnQueue.IsEmpty);
			Assert.True(goal.IsCompleted);
			Assert.Equal(Level.TreasureboxScore, Level.Score);
			Assert.Equal(2, Level.MoveIndex);
			Assert.Equal(collected + 1, GameProgress.Instance.GetAllCollectedTreasureboxesCount());
			game.RunUntil(() => Level.CurrentStateName == "LevelComplete");
			Assert.Null(Level.Grid[4, 1].GetCellItem<TreasureboxItem>());
		}
	}

	[Fact]
	public void ItemsMovingUpSkipAPipeAndAnEmptyCellAtTheTopEndsItsColumn()
	{
		// Level 4: three drops fill column 0 up to the empty cell at (0,6).
		using (GameRun game = Play(4, NoQueue, Queue(4, 4, 1, 1, 4, 4)))
		{
			Assert.False(Level.Grid[0, 6].GetComponent<SpriteRenderer>().enabled);
			LinkableItem underPipe = At(2, 1);
			Turn(game, 0, 0, 0);

			Assert.Same(underPipe, At(2, 3));
			Assert.NotNull(Level.Grid[2, 2].GetCellItem<PipeItem>());
			Assert.NotNull(Level.Grid[2, 1].GetCellItem<TreasureboxItem>());
			// The item pushed into the empty cell hit the roof: a turn more, and the column emptied.
			Assert.Equal(18, Level.TurnsLeft);
			Assert.All(Enumerable.Range(0, 6), row => Assert.Null(At(0, row)));
			Assert.NotNull(Level.Grid[0, 6].GetCellItem<EmptyCellItem>());
		}
	}

	[Fact]
	public void AGemOnADiamondsCellIsCollectedByALinkThroughItsEdge()
	{
		// Level 5 without hatchery rows, the diamonds cells' balls c4s4.
		using (GameRun game = Play(5, SixRandom, "{}, {}, {}, {}, {}, {}\n", "\"FullHand\"}, {\"name\": \"DownRight\", \"type\": \"None\"}]}, \"SimpleItem\": {\"ColorIndex\": -2, \"SymbolIndex\": -2}}", "\"FullHand\"}, {\"name\": \"DownRight\", \"type\": \"None\"}]}, \"SimpleItem\": {\"ColorIndex\": 4, \"SymbolIndex\": 4}}", NoQueue, Queue(4, 4, 0, 3, 4, 4, 4, 1, 1, 2, 2, 0)))
		{
			DiamondsItem diamonds = Level.Grid[4, 1].GetCellItem<DiamondsItem>();
			int gems = GameProgress.Instance.GetAllCollectedDiamondsCount();
			// The diamonds tutorial lets the first drop in only at (2,0): a tap there drops into column 2.
			game.Run(1f);
			Tap(game, 2, 0);
			game.RunUntil(() => UnityEngine.Object.FindObjectOfType<Tutorial>() == null, 2f);
			// c0s3 burns (4,2) with it, opening the cell above the gems.
			Turn(game, 4, 0);
			int score = Level.Score;

			// c4s1 at (4,2) links down to the c4s4 ball: the link passes the Up edge.
			Turn(game, 4, 3, 3);
			Assert.False(diamonds.HasDiamond(LinkDirection.Up));
			Assert.True(diamonds.HasDiamond(LinkDirection.Left) && diamonds.HasDiamond(LinkDirection.Right) && diamonds.HasDiamond(LinkDirection.Down));
			Assert.Equal(score + GroupScore(2) + Level.DiamondScore, Level.Score);
			Assert.Equal(gems + 1, GameProgress.Instance.GetAllCollectedDiamondsCount());
		}
	}

	[Fact]
	public void AChainOfTheLongChainLengthMeetsTheLongChainGoalAndCompletesTheLevelAtTheTurnsEnd()
	{
		// Level 5 without hatchery rows, one chain of 10 links wanted. Row 2 is c0s3 at columns 0, 2 and 4.
		using (GameRun game = Play(5, SixRandom, "{}, {}, {}, {}, {}, {}\n", "\"m_longChainsCount\": 2", "\"m_longChainsCount\": 1", NoQueue, Queue(0, 3, 0, 3, 0, 3)))
		{
			LongChainChallenge goal = Level.GetComponent<LongChainChallenge>();
			SpriteFontText left = ((ChallengeCounter)Scene.Get(goal, "m_counter")).GetComponentInChildren<SpriteFontText>();
			game.Run(1f);
			Tap(game, 2, 0);
			// c0s3 at (2,3) and (1,2): four items linked by colour and symbol, 8 links, too short.
			Drop(game, 1);
			game.RunUntil(() => At(0, 2).HasLinks());
			game.Run(0.5f);
			Assert.Equal("1", left.Text);
			Assert.False(goal.IsCompleted);

			// c0s3 at (3,2) adds (3,2) and (4,2): 12 links.
			Drop(game, 3);
			game.RunUntil(() => Level.CurrentStateName == "LevelComplete" || Level.CurrentStateName == "PlayerMove");
			Assert.Equal("0", left.Text);
			Assert.True(goal.IsCompleted);
			Assert.Equal("LevelComplete", Level.CurrentStateName);
			Assert.Equal(19, Level.TurnsLeft);
		}
	}

	[Fact]
	public void TheClockRunsFromTheFirstDropABonusAddsFiveSecondsAndTimeOutBelowBronzeEndsInGameOver()
	{
		// Level 6 (15 s) without hatchery rows, a time bonus on every linkable item.
		using (GameRun game = Play(6, SixRandom, "{}, {}, {}, {}, {}, {}\n", "\"m_numberOfTimeBonuses\": 2, \"m_totalTimeBonuses\": 3", "\"m_numberOfTimeBonuses\": 40, \"m_totalTimeBonuses\": 40", NoQueue, Queue(4, 4, 4, 4, 4, 4, 1, 2)))
		{
			game.Run(2f);
			Assert.Equal(15f, Level.TimeLeft);
			Drop(game, 0);
			game.Run(1f);
			Assert.InRange(Level.TimeLeft, 13f, 14.5f);
			Drop(game, 2);
			Drop(game, 4);
			game.RunUntil(() => Level.TurnIndex == 1 && Level.CurrentStateName == "PlayerMove");
			LinkableItem bonused = At(1, 2);
			Assert.NotNull(bonused.GetComponentInChildren<TimeBonus>());

			// c1s2 on (1,2) links it: its bonus flies to the clock.
			Drop(game, 1);
			game.RunUntil(() => Level.TotalExtraTimeGiven > 0, 5f);
			Assert.Equal(5f, Level.TotalExtraTimeGiven);
			Assert.Null(bonused.GetComponentInChildren<TimeBonus>());

			game.RunUntil(() => Level.CurrentStateName == "GameOver", 30f);
			Assert.True(Level.Score < Level.StarLimitBronze);
			PopupOutOfTurns popup = PopupManager.Instance.GetPopup<PopupOutOfTurns>();
			game.RunUntil(popup.IsOpened, 5f);
			Assert.Equal(PopupOutOfTurns.Mode.OutOfTime, (PopupOutOfTurns.Mode)Scene.Get(popup, "m_mode"));
		}
	}

	[Fact]
	public void HittingTheRoofCostsATurnAndTenSecondsDestroysTheColumnAndBreaksItsBankWhileTheOtherBankPaysAtLevelComplete()
	{
		// Level 1 timed (20 s, bronze 0) with a stone rising in column 0 only, and banks over columns 0 and 5.
		using (GameRun game = Play(1, "\"m_timeLimit\": -1", "\"m_timeLimit\": 20", Limits, "\"m_starLimitBronze\": 0, \"m_starLimitSilver\": 40000, \"m_starLimitGold\": 100000",
			HatcheryRow, "{\"StoneItem\": {\"ColorIndex\": -1, \"SymbolIndex\": -1}}, {}, {}, {}, {}, {}\n",
			"\t\t]\n\t}\n}", "\t\t]\n\t},\n\t\"LevelBanks\": {\"BanksData\": [{\"Bank\": {\"Col\": 0}}, {\"BigBank\": {\"Col\": 5}}]}\n}",
			NoQueue, Queue(1, 1, 2, 2, 1, 1, 4, 4, 2, 2, 4, 4)))
		{
			// Three drops and the stone fill column 0.
			Turn(game, 0, 0, 0);
			Assert.All(Enumerable.Range(0, 7), row => Assert.NotNull(Level.Grid[0, row].GetCellItemCanBreak()));
			Assert.Equal(999999, Level.TurnsLeft);
			float time = Level.TimeLeft;

			Turn(game, 5, 5, 5);
			Assert.Equal(999997, Level.TurnsLeft);
			Assert.InRange(Level.TimeLeft, time - 10.1f, time - 10f);
			Assert.All(Enumerable.Range(0, 7), row => Assert.Null(Level.Grid[0, row].GetCellItemCanBreak()));
			Assert.Null(Level.Banks.GetBank(0));
			Assert.NotNull(Level.Banks.GetBank(5));

			// Out of time at bronze (0): the level completes, and the bank left pays.
			game.RunUntil(() => Level.CurrentStateName == "LevelCompleteDialog", 30f);
			Assert.Equal(1000, Level.Score);
		}
	}

	[Fact]
	public void WindBobsUntilColourLinkedAStoneNeverLinksAndGhostItemsDropAsPreviewedAfterTheMove()
	{
		// Level 2, its winds c4s4 and its first ghost row set; the tutorial's prismatic comes first in the queue.
		using (GameRun game = Play(2, "{\"WindItem\": {\"ColorIndex\": -2, \"SymbolIndex\": -2}}", "{\"WindItem\": {\"ColorIndex\": 4, \"SymbolIndex\": 4}}",
			"{\"Color\": -2, \"Symbol\": -2}, {}, {}, {\"Color\": -2, \"Symbol\": -2}", "{\"Color\": 1, \"Symbol\": 1}, {}, {}, {\"Color\": 2, \"Symbol\": 2}",
			"\"m_starLimitGold\": 18000", "\"m_starLimitGold\": 180000", NoQueue, Queue(1, 1, 2, 2, 1, 1)))
		{
			Assert.IsType<PrismaticItem>(Level.TurnQueue.Items[0].GetComponent<LinkableItem>());
			Assert.NotNull(Level.GhostHatchery.transform.Find("GhostItem0"));
			Assert.NotNull(Level.GhostHatchery.transform.Find("GhostItem3"));
			SimpleItem linkedWind = (SimpleItem)At(1, 1), freeWind = (SimpleItem)At(4, 1);

			// The prismatic at (1,2) links the wind below it; the rest stack up in column 4.
			Drop(game, 1);
			Drop(game, 4);
			Drop(game, 4);
			Drop(game, 4);
			game.RunUntil(() => Level.CurrentStateName == "LinkItems");
			Assert.True(linkedWind.HasColorLinks());
			var freeBack = new HashSet<float>();
			for (int i = 0; i < 5; i++)
			{
				Assert.Equal(Vector3.zero, new Vector3(linkedWind.m_back.transform.localPosition.x, linkedWind.m_back.transform.localPosition.y, 0f));
				freeBack.Add(freeWind.m_back.transform.localPosition.y);
				game.Run(0.02f);
			}
			Assert.True(freeBack.Count > 1);
			Assert.False(At(2, 0).HasLinks());
			Assert.Equal(-1, At(2, 0).ColorIndex);
			Assert.Equal(new[] { 1, 1 }, new[] { At(0, 3).ColorIndex, At(0, 3).SymbolIndex });
			Assert.Equal(new[] { 2, 2 }, new[] { At(3, 2).ColorIndex, At(3, 2).SymbolIndex });

			// The next turn previews the ghost hatchery's second row.
			game.RunUntil(() => Level.TurnIndex == 1 && Level.CurrentStateName == "PlayerMove");
			Assert.NotNull(Level.GhostHatchery.transform.Find("GhostItem1"));
			Assert.Null(Level.GhostHatchery.transform.Find("GhostItem0"));
		}
	}

	[Fact]
	public void APrismaticLinksToAnyColourAndClearingTheFieldToItsTargetCompletesTheLevel()
	{
		// Level 7 (colours only), at most 12 items to be left on the field.
		using (GameRun game = Play(7, "\"m_targetItemsOnField\": 3", "\"m_targetItemsOnField\": 12", "\"PredefinedQueue\": {\"enabled\": true, \"items\": [{\"color\": 0, \"symbol\": -1, \"itemDataKey\": \"\", \"repeat\": 2}, {\"color\": -2, \"symbol\": -2, \"itemDataKey\": \"SimpleItem\", \"repeat\": 1}", "\"PredefinedQueue\": {\"enabled\": true, \"items\": [{\"color\": 0, \"symbol\": -1, \"itemDataKey\": \"\", \"repeat\": 2}, {\"color\": 3, \"symbol\": -1, \"itemDataKey\": \"SimpleItem\", \"repeat\": 1}"))
		{
			// The prismatic at (2,2) is linked to its neighbours of colours 1, 2, 3 and 3.
			LinkableItem prismatic = At(2, 2);
			foreach (LinkDirection dir in new[] { LinkDirection.Left, LinkDirection.Down, LinkDirection.DownLeft, LinkDirection.DownRight })
			{
				Assert.True(prismatic.HasColorLinkInDirection(dir), dir.ToString());
			}
			Assert.Equal(16, Level.Grid.CountCellItems<SimpleItem>());

			// c0 at (3,2) and (3,3) join it and (4,2); c3 at (0,3) links nothing. Twelve items are left.
			Turn(game, 3, 3, 0);
			Assert.Equal(12, Level.Grid.CountCellItems<SimpleItem>());
			Assert.Equal("LevelComplete", Level.CurrentStateName);
		}
	}

	[Fact]
	public void CrossingTheHeroLimitMeetsTheHeroChallengeAndAddsItsStar()
	{
		// Level 8 (symbols only, no diagonals), hero limit 4000, the first ghost row's symbols set.
		using (GameRun game = Play(8, "\"m_starLimitHero\": 12000", "\"m_starLimitHero\": 4000", "{}, {\"Color\": -2, \"Symbol\": -2}, {}, {}, {\"Color\": -2, \"Symbol\": -2}, {}", "{}, {\"Color\": -2, \"Symbol\": 4}, {}, {}, {\"Color\": -2, \"Symbol\": 4}, {}", NoQueue, Queue(0, 3, 0, 3, 0, 3)))
		{
			HeroChallenge hero = Level.GetComponent<HeroChallenge>();
			Assert.False(hero.IsCompleted);
			// Symbol 3 into columns 1, 3 and 5 links row 2 across: six items, 6 links.
			Turn(game, 1, 3, 5);
			Assert.Equal(GroupScore(6) + Level.EdgeToEdgeScore, Level.Score);
			Assert.True(hero.IsCompleted);
			Assert.True(((ChallengeCounter)Scene.Get(hero, "m_counter")).IsComplete);
			Assert.Equal(1 + Level.HeroStars, Level.Stars);
		}
	}

	[Fact]
	public void TheBotDropsIntoTheColumnsItsSearchFindsAndPlaysTheLevelToItsEnd()
	{
		// Level 8 cut to three turns.
		using (GameRun game = Start(new GameRun(bot: true), 8, "\"m_turnsCount\": 15", "\"m_turnsCount\": 3"))
		{
			int[] plan = BotPlayer.FindTurn();
			List<BaseItem> queued = Level.TurnQueue.Items.Select(i => i.GetComponent<BaseItem>()).ToList();
			int[] landed = Enumerable.Repeat(-1, queued.Count).ToArray();
			Action record = () =>
			{
				for (int i = 0; i < queued.Count; i++)
				{
					if (landed[i] < 0 && queued[i] != null && queued[i].Cell != null)
					{
						landed[i] = queued[i].Cell.Column;
					}
				}
			};
			Engine.AfterFrame += record;
			try
			{
				game.RunUntil(() => Level.TurnIndex == 1);
			}
			finally
			{
				Engine.AfterFrame -= record;
			}
			Assert.Equal(plan, landed);

			// It plays all three turns; at the level's end it starts the level again.
			int turns = 0;
			game.RunUntil(() => (turns = Math.Max(turns, Level.TurnIndex)) == 3 && Level.TurnIndex == 0, 60f);
			Assert.Equal(3, Level.TurnsLeft);
			Assert.Contains("level_starts_count=2", game.Output);
		}
	}
	[Fact]
	public void TheQueuesItemsHangOnTheChainWhichTakesBackAReturnedItemAndBringsTheNextToItsCentreAfterEachDrop()
	{
		// Level 5's diamonds tutorial lets the first item go only into column 2.
		using (GameRun game = Play(5))
		{
			ChainIngameManager chain = Level.TurnQueue.m_chainEffect;
			List<GameObject> queued = new List<GameObject>(Level.TurnQueue.Items);
			Func<GameObject, ChainIngameFollower> pivot = item => item.transform.parent.GetComponent<ChainIngameFollower>();
			Assert.All(queued, item => Assert.Same(item, pivot(item).GetItem()));
			ChainIngameFollower centre = pivot(queued[0]);
			Assert.True(centre.IsInChainCenter());
			game.Run(1f);

			// Taken at (2,0) and let go over (4,0), it goes back onto the centre pivot.
			Input.SetMousePosition(LevelCameras.MainCamera.WorldToScreenPoint(Level.Grid.GetCellCenter(2, 0)));
			Input.SetMouseButton(0, true);
			game.Run(0.3f);
			Assert.Null(centre.GetItem());
			Input.SetMousePosition(LevelCameras.MainCamera.WorldToScreenPoint(Level.Grid.GetCellCenter(4, 0)));
			game.Run(0.3f);
			Input.SetMouseButton(0, false);
			game.RunUntil(() => centre.GetItem() == queued[0], 2f);
			Assert.Same(centre.transform, queued[0].transform.parent);
			Assert.False((bool)Scene.Get(chain, "m_objectRemoved"));

			// Dropped into column 2, then into column 4 before the chain stands: it moves on twice and lets both go.
			Vector3 middle = centre.transform.position;
			Tap(game, 2, 0);
			Drop(game, 4);
			game.RunUntil(() => !(bool)Scene.Get(chain, "m_objectRemoved"), 2f);
			Assert.Equal(new[] { 2, 4 }, queued.Take(2).Select(item => item.GetComponent<BaseItem>().Cell.Column));
			Assert.Equal(new[] { queued[2] }, Level.TurnQueue.GetComponentsInChildren<ChainIngameFollower>().Select(p => p.GetItem()).Where(item => item != null));
			Assert.True(pivot(queued[2]).IsInChainCenter());
			Assert.True(Vector3.Distance(middle, pivot(queued[2]).transform.position) < 0.01f);
		}
	}
}
