/*
 * Simulates the board on a Grid: dropping items into columns, scoring and removing links, making
 * items fall and pushing items upward. The score comes from Grid.GetLinkedGroups, whose per-cell
 * link flags are totalled per group and weighted quadratically. The static buffer s_groupsLength
 * is shared by every instance and reallocated only when the cell count changes.
 */
using System;

namespace Bot
{
	public class GameController
	{
		public Grid grid;
		private static int[] s_groupsLength = null;
		/// <summary>
		/// Sets how many of the top rows of a column are cleared when an item is pushed past the
		/// top row in MoveUpItems.
		/// </summary>
		public int hitTopDestroyCount = 2;

		public GameController(int width, int height)
		{
			grid = new Grid(width, height);
		}

		public bool CanDrop(int col, int layer)
		{
			// GetTopOpenRow returns -1 when the column has no room on that layer.
			return grid.GetTopOpenRow(col, layer) >= 0;
		}

		public bool DropItem(Item newItem, int col)
		{
			int row = grid.GetTopOpenRow(col, newItem.Layer);
			if (row < 0)
			{
				return false;
			}
			grid[col, row].AddItem(newItem);
			return true;
		}

		public int CountGridScore()
		{
			// Has one slot per cell, because group indexes are dense and cannot exceed Count-1.
			if (s_groupsLength == null || s_groupsLength.Length != grid.Count)
			{
				s_groupsLength = new int[grid.Count];
			}
			for (int i = 0; i < s_groupsLength.Length; i++)
			{
				s_groupsLength[i] = 0;
			}
			CellLinkInfo[] linkedGroups = grid.GetLinkedGroups();
			for (int j = 0; j < linkedGroups.Length; j++)
			{
				if (linkedGroups[j].groupIndex >= 0)
				{
					// A grouped cell adds 1 for a colour link and 1 for a symbol link, so a
					// group's length counts link flags rather than cells.
					s_groupsLength[linkedGroups[j].groupIndex] += ((!linkedGroups[j].isColorLinked) ? 0 : 1);
					s_groupsLength[linkedGroups[j].groupIndex] += ((!linkedGroups[j].isSymbolLinked) ? 0 : 1);
				}
			}
			int score = 0;
			for (int k = 0; k < s_groupsLength.Length; k++)
			{
				// Each group scores (n*n + n)*15. A group of length 3 gives (9+3)*15 = 180, while
				// three groups of length 1 give 3*30 = 90, so larger groups dominate the total.
				score += (s_groupsLength[k] * s_groupsLength[k] + s_groupsLength[k]) * 15;
			}
			return score;
		}

		public void RemoveLinked()
		{
			CellLinkInfo[] linkedGroups = grid.GetLinkedGroups();
			for (int i = 0; i < linkedGroups.Length; i++)
			{
				if (linkedGroups[i].groupIndex >= 0)
				{
					// A cell linked by both colour and symbol loses its whole linkable item. A
					// single link only strips that attribute to -1, which leaves the item in
					// place.
					if (linkedGroups[i].isColorLinked && linkedGroups[i].isSymbolLinked)
					{
						grid[i].RemoveItem(grid[i].GetLinkableItem().Type);
					}
					else if (linkedGroups[i].isColorLinked)
					{
						grid[i].GetLinkableItem().RemoveColor();
					}
					else if (linkedGroups[i].isSymbolLinked)
					{
						grid[i].GetLinkableItem().RemoveSymbol();
					}
				}
			}
		}

		/// <summary>
		/// Walks down from the row below, counting open cells on the layer until a blocking item is
		/// reached. Empty cells count only while an open cell still lies beneath them. Reaching a
		/// Wind cell before any ordinary open cell cancels the fall entirely.
		/// </summary>
		private int CountCellsToFall(int col, int row, int layer = 0)
		{
			int fallCount = 0;
			int lastOpenRow = -1;
			int currentRow = row;
			while (--currentRow >= 0)
			{
				if (grid[col, currentRow].HasItem(ItemType.Empty))
				{
					if (grid.HasOpenCellsBelow(col, currentRow, layer))
					{
						fallCount++;
						continue;
					}
					break;
				}
				if (grid[col, currentRow].HasItem(ItemType.Wind))
				{
					if (lastOpenRow < 0)
					{
						fallCount = 0;
					}
					break;
				}
				bool isOpen = grid[col, currentRow].IsOpen(layer);
				lastOpenRow = ((!isOpen) ? lastOpenRow : currentRow);
				if (isOpen)
				{
					fallCount++;
				}
				else
				{
					break;
				}
			}
			return fallCount;
		}

		public void FallItems()
		{
			// Rows are scanned from the bottom, so lower items settle before the items above fall
			// onto them.
			for (int i = 0; i < grid.Height; i++)
			{
				for (int j = 0; j < grid.Width; j++)
				{
					Cell cell = grid[j, i];
					Item itemCanFall = cell.GetItemCanFall();
					if (itemCanFall != null)
					{
						int fallCount = CountCellsToFall(j, i, itemCanFall.Layer);
						if (fallCount > 0)
						{
							// For example, an item at row 5 with fallCount 2 lands at row 3.
							int row = i - fallCount;
							cell.RemoveItem(itemCanFall);
							grid[j, row].AddItem(itemCanFall);
						}
					}
				}
			}
		}

		/// <summary>
		/// Rows are scanned from the top down, so an item moved to row+1 is not visited again in
		/// the same call. Returns how many items tried to rise past the top row.
		/// </summary>
		public int MoveUpItems()
		{
			int hitTopCount = 0;
			int row = grid.Height;
			while (--row >= 0)
			{
				for (int i = 0; i < grid.Width; i++)
				{
					Item itemCanMoveUp = grid[i, row].GetItemCanMoveUp();
					if (itemCanMoveUp == null)
					{
						continue;
					}
					bool canMove = true;
					// A Wind item rises only when the cell directly below it holds something that
					// can itself rise.
					if (itemCanMoveUp.Type == ItemType.Wind)
					{
						canMove = false;
						if (row > 0 && grid[i, row - 1].GetItemCanMoveUp() != null)
						{
							canMove = true;
						}
					}
					if (!canMove)
					{
						continue;
					}
					// An item already in the top row records a hit. Instead of moving, it clears
					// the rising item from each of the top hitTopDestroyCount rows of its column,
					// including itself.
					if (row + 1 >= grid.Height)
					{
						hitTopCount++;
						int k = 0;
						while (k < hitTopDestroyCount)
						{
							Item topItem = grid[i, grid.Height - 1 - k].GetItemCanMoveUp();
							if (topItem != null)
							{
								grid[i, grid.Height - 1 - k].RemoveItem(topItem);
							}
							k++;
						}
					}
					else
					{
						grid[i, row].RemoveItem(itemCanMoveUp);
						grid[i, row + 1].AddItem(itemCanMoveUp);
					}
				}
			}
			return hitTopCount;
		}

		private void OneCycleOfGame()
		{
		}
	}
}
