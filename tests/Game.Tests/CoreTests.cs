/*
 * Each test except the Spine one starts the game in a GameRun, waits for a scene to load and then
 * drives one core system through the game's singletons. It asserts on what the running game keeps
 * or shows: popup states, singleton lookups across a scene change, grid neighbour directions,
 * delayed calls while paused, life refills, coins reaching the HUD, saved progress, the app-rater
 * schedule and the gift-code URL. Game time advances only through the GameRun calls Run, RunUntil
 * and RunToScene, so each assertion sees the state after the seconds run before it. The using
 * block disposes the GameRun, which resets the engine and deletes the run's data folder.
 */
using System;
using System.Text;
using UnityEngine;
using Xunit;

/// <summary>The game's core types and state managers, as the running game uses them.</summary>
public class CoreTests
{
	[Fact]
	public void PopupOpensAndClosesThroughItsStates()
	{
		using (var game = new GameRun())
		{
			// RunToScene waits for the map to load, then runs one more second so the scene's
			// objects have started before the popup is fetched.
			game.RunToScene("MapMeadow");
			var popup = PopupManager.Instance.GetPopup<PopupSettings>();
			popup.Open();
			// A close while the open animation runs is dropped.
			popup.Close();
			// 0.1 s into the open animation the popup must not count as opened yet; the RunUntil
			// after it then gives it up to 2 s, so the dropped Close must not have shut it.
			game.Run(0.1f);
			Assert.False(popup.IsOpened());
			game.RunUntil(popup.IsOpened, 2f);

			bool closed = false;
			// A Close with a callback is expected to clear IsOpened at once, while the callback
			// fires only when the close has run, within 2 s.
			popup.Close(() => closed = true);
			Assert.False(popup.IsOpened());
			game.RunUntil(() => closed, 2f);
		}
	}

	[Fact]
	public void SingletonIsOneInstanceUnderBothFormsAndKeepsItsPolicyAcrossScenes()
	{
		using (var game = new GameRun())
		{
			game.RunToScene("MapMeadow");
			// The static Instance of each class and the generic SingletonMonoBehaviour lookup must
			// give the very same object.
			Assert.Same(GameProgress.Instance, SingletonMonoBehaviour<GameProgress>.Instance);
			Assert.Same(AvatarManager.Instance, SingletonMonoBehaviour<AvatarManager>.Instance);
			GameManager manager = GameManager.Instance;

			// StartLevel(0) starts the first level, and the map scene is unloaded for GameLevel.
			manager.StartLevel(0);
			game.RunToScene("GameLevel");
			// The map's singletons stay with their scene; the one-argument form survives it.
			Assert.Null(SingletonMonoBehaviour<AvatarManager>.Instance);
			Assert.Same(manager, SingletonMonoBehaviour<GameManager>.Instance);
		}
	}

	[Fact]
	public void LevelGridDirectionsLinkNeighbours()
	{
		// firstLaunch lands in the level without a StartLevel call.
		using (var game = new GameRun(firstLaunch: true))
		{
			game.RunToScene("GameLevel");
			LevelGrid grid = LevelManager.Instance.Grid;
			// Up, Right, Up, Right from the cell at row 0, column 0 reaches a cell two steps in
			// from those edges, where the loop expects a neighbour in every direction.
			GridCell cell = grid.CellInDirection(grid.CellInDirection(grid.CellInDirection(grid.CellInDirection(FindCell(grid, 0, 0), LinkDirection.Up), LinkDirection.Right), LinkDirection.Up), LinkDirection.Right);
			// Covers the directions in enum order from Right up to, not including, the Count
			// sentinel.
			for (LinkDirection dir = LinkDirection.Right; dir < LinkDirection.Count; ++dir)
			{
				GridCell neighbour = grid.CellInDirection(cell, dir);
				Assert.Equal(dir, LevelGrid.GetNeighbourCellDirection(cell, neighbour));
				// Going back from the neighbour must give the opposite direction.
				Assert.Equal(LevelGrid.GetOppositeLinkDirection(dir), LevelGrid.GetNeighbourCellDirection(neighbour, cell));
				Assert.Equal(dir == LinkDirection.UpRight || dir == LinkDirection.UpLeft || dir == LinkDirection.DownLeft || dir == LinkDirection.DownRight, LevelGrid.IsDiagonalDirection(dir));
				// The direction's vector is the column difference in x and the row difference in y
				// between the neighbour and the cell.
				Assert.Equal(new Vector2(neighbour.Column - cell.Column, neighbour.Row - cell.Row), LevelGrid.LinkDirectionToVector(dir));
			}
			// The first column has no cell on its left, not one at the far end of the row below.
			Assert.Null(grid.CellInDirection(FindCell(grid, 1, 0), LinkDirection.Left));
		}
	}

	/// <summary>
	/// Searches every GridCell under the grid, inactive ones included, and throws rather than
	/// returning null, so a missing cell fails the test with its row and column.
	/// </summary>
	static GridCell FindCell(LevelGrid grid, int row, int column)
	{
		foreach (GridCell cell in grid.GetComponentsInChildren<GridCell>(true))
		{
			if (cell.Row == row && cell.Column == column)
			{
				return cell;
			}
		}
		throw new InvalidOperationException("no cell " + row + "-" + column);
	}

	[Fact]
	public void DelayedLeanTweenCallFiresAfterItsDelayEvenWhilePaused()
	{
		using (var game = new GameRun())
		{
			game.RunToScene("MapMeadow");
			bool fired = false;
			// With the time scale at 0 scaled time stands still; the call is still expected to
			// fire after 1 s of run time: not at 0.9 s, but by 1.1 s.
			Time.timeScale = 0f;
			GameManager.Instance.DelayedLeanTweenCall(1f, () => fired = true);
			game.Run(0.9f);
			Assert.False(fired);
			game.Run(0.2f);
			Assert.True(fired);
		}
	}

	[Fact]
	public void RotateTimelineTurnsABoneBetweenKeyframes()
	{
		// Built by hand without a game: a skeleton with one bone whose setup rotation is 10.
		var bone = new Spine.Bone(new Spine.BoneData { rotation = 10f });
		var skeleton = new Spine.Skeleton();
		skeleton.bones.Add(bone);
		var timeline = new Spine.RotateTimeline(2) { BoneIndex = 0 };
		timeline.SetFrame(0, 0f, 0f);
		timeline.SetFrame(1, 1f, 90f);
		// At time 0.5 with full weight the keyframes 0 and 90 give 45, which is added to the setup
		// rotation: 10 + 45 = 55, checked to 3 decimal places.
		timeline.Apply(skeleton, 0f, 0.5f, null, 1f);
		Assert.Equal(55f, bone.rotation, 3);
	}

	[Fact]
	public void ALifeSpentRefillsAfterTheRefillTime()
	{
		using (var game = new GameRun())
		{
			game.RunToScene("MapMeadow");
			Inventory inventory = Inventory.Instance;
			int full = GameConfig.Instance.MaxLivesCount;
			Assert.Equal(full, inventory.LivesCount);
			// With lives full, a negative time to the next life means no refill is counting down.
			Assert.True(inventory.GetSecondsToNextLife() < 0f);

			inventory.SpendLives(1);
			Assert.Equal(full - 1, inventory.LivesCount);
			// Runs to 5 s short of the refill time, so the life is still missing and between 0 and
			// 5 s remain; 6 s more passes the refill by about 1 s.
			game.Run(GameConfig.Instance.TimeToRefillLifeSec - 5);
			Assert.Equal(full - 1, inventory.LivesCount);
			Assert.InRange(inventory.GetSecondsToNextLife(), 0f, 5f);
			game.Run(6f);
			Assert.Equal(full, inventory.LivesCount);
		}
	}

	[Fact]
	public void CoinsFromThePlayerStatusReachTheHudCounter()
	{
		using (var game = new GameRun())
		{
			game.RunToScene("MapMeadow");
			// The coins are set through the game client, so the test waits for its login first.
			game.RunUntil(() => GameClient.Instance.IsLoggedIn);
			int updates = 0;
			Action counted = () => updates++;
			// Counts HardCoinsUpdatedEvent; the handler is disconnected before the asserts so it
			// doesn't outlive the test.
			EventManager.Connect(Events.HardCoinsUpdatedEvent, counted);
			GameClient.Instance.DebugPlayerSetCoins(777);
			game.RunUntil(() => Inventory.Instance.HardCoinsCount == 777, 5f);
			// Two more seconds after the count reaches 777 let any repeated update show; exactly
			// one is expected.
			game.Run(2f);
			EventManager.Disconnect(Events.HardCoinsUpdatedEvent, counted);
			Assert.Equal(1, updates);
			Assert.Equal("777", UnityEngine.Object.FindObjectOfType<CoinsCounter>().GetComponent<UnityEngine.UI.Text>().text);
		}
	}

	[Fact]
	public void LevelScoreAndStarsAreKeptAcrossARestart()
	{
		using (var game = new GameRun())
		{
			game.RunToScene("MapMeadow");
			// Score and stars are stored per level name.
			GameProgress.Instance.SetLevelScore("Level2", 4200);
			GameProgress.Instance.SetLevelStars("Level2", 2);
			// A worse result doesn't replace the best one.
			GameProgress.Instance.SetLevelScore("Level2", 100);
			// Start reopens the game on the same data folder without disposing it, so the values
			// must come back from saved data.
			game.Start();
			game.RunToScene("MapMeadow");
			Assert.Equal(4200, GameProgress.Instance.GetLevelScore("Level2"));
			Assert.Equal(2, GameProgress.Instance.GetLevelStars("Level2"));
		}
	}

	[Fact]
	public void AppRaterIsHeldBackByLaterAndShownAgainLevelsLater()
	{
		using (var game = new GameRun())
		{
			game.RunToScene("MapMeadow");
			GameProgress progress = GameProgress.Instance;
			// At last level index 10 the rater is due; after a postpone at 10 it is expected to
			// stay hidden at 19 and be due again from 20.
			progress.SetLastLevelIndex(10);
			Assert.True(progress.HasToShowAppRater());

			var rater = PopupManager.Instance.GetPopup<PopupAppRator>();
			rater.Open();
			game.RunUntil(rater.IsOpened, 2f);
			// Postpone is called only once IsOpened holds, as a player's tap would come after the
			// open animation.
			rater.OnPostpone();
			Assert.False(progress.HasToShowAppRater());
			progress.SetLastLevelIndex(19);
			Assert.False(progress.HasToShowAppRater());
			progress.SetLastLevelIndex(20);
			Assert.True(progress.HasToShowAppRater());
		}
	}

	[Fact]
	public void GiftCodeRequestCarriesTheInstallIdEncryptedWithTheGameKey()
	{
		using (var game = new GameRun())
		{
			game.RunToScene("MapMeadow");
			// The cipher is the last path segment before the query string, written as hex.
			string url = new RequestGiftCode(2, "install-1", 1234567L).Url;
			string path = url.Substring(0, url.IndexOf('?'));
			byte[] cipher = Convert.FromHexString(path.Substring(path.LastIndexOf('/') + 1));
			Assert.Contains("/gift/2/", path);
			Assert.DoesNotContain("install-1", Encoding.UTF8.GetString(cipher));
			// Decrypting with the same key gives the install id and the number joined by a
			// newline, and the plain id must not show in the cipher bytes.
			Assert.Equal("install-1\n1234567", Encoding.UTF8.GetString(new CryptoUtility("YOUR_GIFT_CODE_KEY").Decrypt(cipher)));
		}
	}
}
