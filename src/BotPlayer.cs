/*
 * A Unity component that plays levels automatically by copying the live LevelGrid into a
 * GameController and simulating drops. FindTurn picks a column for each queued item greedily,
 * replaying earlier choices on a fresh copy for every candidate column. HardTurn instead
 * enumerates colour and symbol combinations for the queue and keeps the one whose greedy best
 * score is lowest. Start loops forever, resetting the level after completion or game over and
 * dropping the FindTurn columns during the PlayerMove state.
 */
using System.Collections;
using System.Collections.Generic;
using Bot;
using UnityEngine;

public class BotPlayer : MonoBehaviour
{
	/// <summary>
	/// Used by GetBestScoreForTurn for trial drops and removed from the grid after each one.
	/// </summary>
	private static Item testItem = null;
	/// <summary>
	/// Records the (column, row) of each item GetBestScoreForTurn drops for real, so those items
	/// can be removed afterwards.
	/// </summary>
	private static Vector2[] s_droppedItems = null;

	public static int[] FindTurn()
	{
		LevelGrid grid = LevelManager.Instance.Grid;
		List<GameObject> items = LevelManager.Instance.TurnQueue.Items;
		// -1 marks items not yet assigned; the replay below drops only assigned items, in queue
		// order.
		int[] columns = new int[items.Count];
		for (int i = 0; i < columns.Length; i++)
		{
			columns[i] = -1;
		}
		for (int j = 0; j < items.Count; j++)
		{
			SimpleItem component = items[j].GetComponent<SimpleItem>();
			int bestScore = 0;
			int bestColumn = -1;
			for (int k = 0; k < grid.Width; k++)
			{
				// A fresh copy is needed for each candidate column because nothing dropped here is
				// undone.
				GameController gameController = CreateGameControllerFromGrid();
				for (int l = 0; l < columns.Length; l++)
				{
					if (columns[l] >= 0)
					{
						SimpleItem queuedItem = items[l].GetComponent<SimpleItem>();
						gameController.DropItem(new Item(ItemType.Simple, queuedItem.ColorIndex, queuedItem.SymbolIndex), columns[l]);
					}
				}
				if (!gameController.CanDrop(k, Item.GetItemTypeLayer(ItemType.Simple)))
				{
					continue;
				}
				gameController.DropItem(new Item(ItemType.Simple, component.ColorIndex, component.SymbolIndex), k);
				int score = gameController.CountGridScore();
				// Scores are never negative, so the first open column is always taken. Because of
				// >=, ties go to the rightmost column, and an entry stays -1 only when no column
				// can take the item.
				if (score >= bestScore)
				{
					bestScore = score;
					bestColumn = k;
				}
			}
			columns[j] = bestColumn;
		}
		return columns;
	}

	public static GameController CreateGameControllerFromGrid()
	{
		LevelGrid grid = LevelManager.Instance.Grid;
		GameController gameController = new GameController(grid.Width, grid.Height);
		for (int i = 0; i < grid.Count; i++)
		{
			SimpleItem cellItem = grid[i].GetCellItem<SimpleItem>();
			if (cellItem != null)
			{
				// A disabled colour or symbol is stored as -1, which never links.
				gameController.grid[i].AddItem(new Item(ItemType.Simple, LevelManager.Instance.ItemColorEnabled ? cellItem.ColorIndex : (-1), LevelManager.Instance.ItemSymbolEnabled ? cellItem.SymbolIndex : (-1)));
			}
		}
		return gameController;
	}

	/// <summary>
	/// Slots alternate between colour (even index) and symbol (odd index). This is the last
	/// combination when every checked slot holds its maximum, ColorsCount-1 or SymbolsCount-1. When
	/// only one of the two is enabled, only slots of that parity are checked.
	/// </summary>
	private static bool IsLastTurnCombination(int[] curComb, bool colorsEnabled, bool symbolsEnabled)
	{
		bool isLast = true;
		if (colorsEnabled && symbolsEnabled)
		{
			for (int i = 0; i < curComb.Length && isLast; i++)
			{
				bool isColorSlot = (i & 1) == 0;
				isLast &= curComb[i] == ((!isColorSlot) ? (PuzzleData.Instance.SymbolsCount - 1) : (PuzzleData.Instance.ColorsCount - 1));
			}
		}
		else
		{
			for (int j = (!colorsEnabled) ? 1 : 0; j < curComb.Length && isLast; j += 2)
			{
				bool isColorSlot = (j & 1) == 0;
				isLast &= curComb[j] == ((!isColorSlot) ? (PuzzleData.Instance.SymbolsCount - 1) : (PuzzleData.Instance.ColorsCount - 1));
			}
		}
		return isLast;
	}

	/// <summary>
	/// Advances curComb in place like an odometer over the enabled slots, lowest index first; a
	/// slot that overflows resets to 0 and carries. For example, with ColorsCount 3 and colours
	/// only, [2,x,0,x] becomes [0,x,1,x]. Returns null once the last combination has been reached.
	/// </summary>
	private static int[] GetNextTurnCombination(int[] curComb, bool colorsEnabled, bool symbolsEnabled)
	{
		if (IsLastTurnCombination(curComb, colorsEnabled, symbolsEnabled))
		{
			return null;
		}
		int index = ((colorsEnabled && symbolsEnabled) ? (-1) : (colorsEnabled ? (-2) : (-1)));
		int step = ((colorsEnabled && symbolsEnabled) ? 1 : 2);
		bool overflow;
		do
		{
			index += step;
			bool isColorSlot = (index & 1) == 0;
			int value = curComb[index] + 1;
			overflow = ((!isColorSlot) ? (value >= PuzzleData.Instance.SymbolsCount) : (value >= PuzzleData.Instance.ColorsCount));
			curComb[index] = (overflow ? 0 : value);
		}
		while (overflow);
		return curComb;
	}

	/// <summary>
	/// Places the queue greedily on ctrl: each item is dropped for real into its best-scoring
	/// column. Returns the score after the last item, or 0 as soon as an item finds no open column.
	/// Every item dropped for real is removed again at the end.
	/// </summary>
	private static int GetBestScoreForTurn(GameController ctrl, int[] turn)
	{
		if (testItem == null)
		{
			testItem = new Item(ItemType.Simple);
		}
		int result = 0;
		if (s_droppedItems == null || s_droppedItems.Length != LevelManager.Instance.TurnQueue.QueueLength)
		{
			s_droppedItems = new Vector2[LevelManager.Instance.TurnQueue.QueueLength];
		}
		int droppedCount = 0;
		for (int i = 0; i < LevelManager.Instance.TurnQueue.QueueLength; i++)
		{
			// turn holds two slots per queued item: the colour at i*2 and the symbol at i*2+1.
			int color = LevelManager.Instance.ItemColorEnabled ? turn[i * 2] : (-1);
			int symbol = LevelManager.Instance.ItemSymbolEnabled ? turn[i * 2 + 1] : (-1);
			int bestScore = 0;
			int bestColor = -1;
			int bestSymbol = -1;
			int bestColumn = -1;
			int bestRow = -1;
			for (int j = 0; j < ctrl.grid.Width; j++)
			{
				int topOpenRow = ctrl.grid.GetTopOpenRow(j, Item.GetItemTypeLayer(ItemType.Simple));
				if (topOpenRow >= 0)
				{
					testItem.Color = color;
					testItem.Symbol = symbol;
					ctrl.DropItem(testItem, j);
					int score = ctrl.CountGridScore();
					// The first open column is always kept; after that strict > keeps the leftmost of equal scores.
					if (bestColumn < 0 || score > bestScore)
					{
						bestScore = score;
						bestColor = color;
						bestSymbol = symbol;
						bestColumn = j;
						bestRow = topOpenRow;
					}
					// Undoes the trial drop before the next column is tried.
					ctrl.grid[j, topOpenRow].RemoveItem(testItem);
				}
			}
			if (bestColumn >= 0)
			{
				result = bestScore;
				ctrl.DropItem(new Item(ItemType.Simple, bestColor, bestSymbol), bestColumn);
				s_droppedItems[droppedCount].x = bestColumn;
				s_droppedItems[droppedCount].y = bestRow;
				droppedCount++;
				continue;
			}
			result = 0;
			break;
		}
		for (int k = 0; k < droppedCount; k++)
		{
			ctrl.grid[(int)s_droppedItems[k].x, (int)s_droppedItems[k].y].RemoveItem(ItemType.Simple);
		}
		return result;
	}

	public static int[] HardTurn()
	{
		// Starts at all zeros, the combination that GetNextTurnCombination advances from.
		int[] combination = new int[6];
		int[] bestCombination = new int[LevelManager.Instance.TurnQueue.QueueLength * 2];
		int minScore = int.MaxValue;
		GameController ctrl = CreateGameControllerFromGrid();
		int iterations = 0;
		while (combination != null)
		{
			int bestScoreForTurn = GetBestScoreForTurn(ctrl, combination);
			// Keeps the combination with the lowest greedy score.
			if (bestScoreForTurn < minScore)
			{
				minScore = bestScoreForTurn;
				combination.CopyTo(bestCombination, 0);
			}
			combination = GetNextTurnCombination(combination, LevelManager.Instance.ItemColorEnabled, LevelManager.Instance.ItemSymbolEnabled);
			iterations++;
		}
		return bestCombination;
	}

	private IEnumerator Start()
	{
		yield return new WaitForSeconds(3f);
		int failCounter = 0;
		int winCounter = 0;
		while (true)
		{
			// Outside PlayerMove this polls once per frame. On level complete or game over it
			// resets the level, clears the grid and counts the outcome.
			while (!"PlayerMove".Equals(LevelManager.Instance.CurrentStateName))
			{
				bool isLevelComplete = "LevelCompleteDialog".Equals(LevelManager.Instance.CurrentStateName);
				bool isGameOver = "GameOver".Equals(LevelManager.Instance.CurrentStateName);
				if (isLevelComplete || isGameOver)
				{
					LevelManager.Instance.ResetLevel();
					LevelManager.Instance.Grid.RemoveAllItems(true);
					if (isLevelComplete)
					{
						winCounter++;
					}
					if (isGameOver)
					{
						failCounter++;
					}
				}
				yield return null;
			}
			int[] res = FindTurn();
			// Makes one drop per queued item, 0.7 s apart.
			for (int i = 0; i < res.Length; i++)
			{
				DropItem(res[i]);
				yield return new WaitForSeconds(0.7f);
			}
		}
	}

	/// <summary>
	/// Skips one frame first, then yields each frame until the named state is current.
	/// </summary>
	protected IEnumerator WaitForLevelManagerState(string stateName)
	{
		yield return null;
		while (!stateName.Equals(LevelManager.Instance.CurrentStateName))
		{
			yield return null;
		}
	}

	protected void DropItem(int column)
	{
		// The drop is sent as an event aimed at the column's cell centre rather than applied to
		// the grid directly.
		EventManager.SendEvent(new TestEventDropItem
		{
			position = LevelManager.Instance.Grid.GetCellCenter(column)
		});
	}
}
