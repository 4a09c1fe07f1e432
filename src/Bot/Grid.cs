/*
 * Stores Width*Height cells in a flat row-major array with row 0 at the bottom, where falling
 * items settle. It answers placement and linking queries over those cells. GetTopOpenRow and
 * HasOpenCellsBelow decide where a dropped item lands, treating Empty cells as see-through while
 * something open lies beneath them. GetLinkedGroups floods groups of adjacent linkable items
 * through the recursive MarkNeighbours over the eight neighbours from GetNeighbourIndices. Its
 * result is a static buffer shared across grids and overwritten on each call, so it must be read
 * before the next call.
 */
using System.Collections.Generic;

namespace Bot
{
	public class Grid
	{
		private Cell[] cells;

		private static CellLinkInfo[] s_cellLinkInfo = null;

		public int Height
		{
			get;
			private set;
		}

		public int Width
		{
			get;
			private set;
		}

		public int Count => Width * Height;

		public Cell this[int index] => cells[index];

		public Cell this[int col, int row] => cells[GetIndex(col, row)];

		public Grid(int width, int height)
		{
			Width = width;
			Height = height;
			cells = new Cell[width * height];
			for (int i = 0; i < cells.Length; i++)
			{
				cells[i] = new Cell();
			}
		}

		public int GetIndex(int col, int row)
		{
			// For example, with Width 5, col 2 and row 3 give index 17.
			return row * Width + col;
		}

		/// <summary>
		/// Scans down from the top row and returns the lowest row of the open run that starts at
		/// the top, or -1. For example, with Height 4, rows 3 and 2 open and row 1 blocked,
		/// lastOpenRow ends at 2 and 2 is returned.
		/// </summary>
		public int GetTopOpenRow(int col, int layer)
		{
			bool found = false;
			int row = Height;
			int lastOpenRow = -1;
			while (--row >= 0)
			{
				Cell cell = this[col, row];
				if (cell.HasItem(ItemType.Empty) && HasOpenCellsBelow(col, row, layer))
				{
					continue;
				}
				bool isOpen = cell.IsOpen(layer);
				lastOpenRow = ((!isOpen) ? lastOpenRow : row);
				if (row == 0 && isOpen)
				{
					found = true;
					break;
				}
				if (!isOpen)
				{
					// A blocked top row means the column is full.
					found = row < Height - 1;
					if (found)
					{
						row = lastOpenRow;
					}
					break;
				}
			}
			return found ? row : (-1);
		}

		public bool HasOpenCellsBelow(int col, int row, int layer)
		{
			// Only rows strictly below are checked, so row 0 always gives false.
			while (--row >= 0)
			{
				Cell cell = this[col, row];
				if (cell.IsOpen(layer))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// True when some column has an open cell reachable from the top by looking down through
		/// Empty cells only.
		/// </summary>
		public bool HasTopOpenCells(int layer)
		{
			for (int i = 0; i < Width; i++)
			{
				int row = Height;
				while (--row >= 0)
				{
					Cell cell = this[i, row];
					bool isOpen = cell.IsOpen(layer);
					if (isOpen)
					{
						return true;
					}
					if (!cell.HasItem(ItemType.Empty))
					{
						break;
					}
				}
			}
			return false;
		}

		public bool HasLinkedItems()
		{
			for (int i = 0; i < cells.Length; i++)
			{
				Item linkableItem = cells[i].GetLinkableItem();
				if (linkableItem == null)
				{
					continue;
				}
				List<int> neighbourIndices = GetNeighbourIndices(i);
				for (int j = 0; j < neighbourIndices.Count; j++)
				{
					int index = neighbourIndices[j];
					Cell cell = cells[index];
					Item neighbourItem = cell.GetLinkableItem();
					// Items link only on an equal, non-negative colour or symbol, so -1 (absent or
					// removed) never links.
					if (neighbourItem != null && ((neighbourItem.Color == linkableItem.Color && neighbourItem.Color >= 0) || (neighbourItem.Symbol == linkableItem.Symbol && neighbourItem.Symbol >= 0)))
					{
						return true;
					}
				}
			}
			return false;
		}

		public CellLinkInfo[] GetLinkedGroups()
		{
			// Reuses the shared buffer when the size still matches and only resets its entries.
			if (s_cellLinkInfo == null || s_cellLinkInfo.Length != Count)
			{
				s_cellLinkInfo = new CellLinkInfo[Count];
				for (int i = 0; i < Count; i++)
				{
					s_cellLinkInfo[i] = new CellLinkInfo();
				}
			}
			else
			{
				for (int j = 0; j < s_cellLinkInfo.Length; j++)
				{
					s_cellLinkInfo[j].Reset();
				}
			}
			int groupCount = 0;
			for (int k = 0; k < Count; k++)
			{
				s_cellLinkInfo[k].cellIndex = k;
				Item linkableItem = cells[k].GetLinkableItem();
				// Cells already claimed by a group are skipped. groupCount advances only when
				// MarkNeighbours actually linked something, so a lone item keeps -1 and group
				// numbers stay dense.
				if (linkableItem != null && s_cellLinkInfo[k].groupIndex < 0 && MarkNeighbours(k, s_cellLinkInfo, groupCount))
				{
					groupCount++;
				}
			}
			return s_cellLinkInfo;
		}

		/// <summary>
		/// Performs a depth-first walk. Each neighbour that links to this cell and has no group yet
		/// joins groupIndex and is then explored itself. A neighbour's flags record how it linked
		/// to the cell that found it, while this cell's flags accumulate with |=. Recursion depth
		/// can grow with the group's size.
		/// </summary>
		private bool MarkNeighbours(int cellIndex, CellLinkInfo[] linkInfo, int groupIndex)
		{
			bool result = false;
			Item linkableItem = cells[cellIndex].GetLinkableItem();
			List<int> neighbourIndices = GetNeighbourIndices(cellIndex);
			for (int i = 0; i < neighbourIndices.Count; i++)
			{
				int index = neighbourIndices[i];
				Cell cell = cells[index];
				Item neighbourItem = cell.GetLinkableItem();
				if (neighbourItem == null)
				{
					continue;
				}
				bool colorLinked = neighbourItem.Color == linkableItem.Color && neighbourItem.Color >= 0;
				bool symbolLinked = neighbourItem.Symbol == linkableItem.Symbol && neighbourItem.Symbol >= 0;
				if (linkInfo[index].groupIndex >= 0 || (!colorLinked && !symbolLinked))
				{
					continue;
				}
				linkInfo[index].isColorLinked = colorLinked;
				linkInfo[index].isSymbolLinked = symbolLinked;
				linkInfo[index].groupIndex = groupIndex;
				linkInfo[cellIndex].groupIndex = groupIndex;
				linkInfo[cellIndex].isColorLinked |= colorLinked;
				linkInfo[cellIndex].isSymbolLinked |= symbolLinked;
				result = true;
				MarkNeighbours(index, linkInfo, groupIndex);
			}
			return result;
		}

		/// <summary>
		/// Returns up to eight neighbours, orthogonal ones first and then diagonals. Corner cells
		/// get 3 and edge cells get 5.
		/// </summary>
		public List<int> GetNeighbourIndices(int index)
		{
			int row = index / Width;
			int col = index % Width;
			List<int> list = new List<int>();
			if (col - 1 >= 0)
			{
				list.Add(GetIndex(col - 1, row));
			}
			if (col + 1 < Width)
			{
				list.Add(GetIndex(col + 1, row));
			}
			if (row - 1 >= 0)
			{
				list.Add(GetIndex(col, row - 1));
			}
			if (row + 1 < Height)
			{
				list.Add(GetIndex(col, row + 1));
			}
			if (col - 1 >= 0 && row - 1 >= 0)
			{
				list.Add(GetIndex(col - 1, row - 1));
			}
			if (col + 1 < Width && row + 1 < Height)
			{
				list.Add(GetIndex(col + 1, row + 1));
			}
			if (col - 1 >= 0 && row + 1 < Height)
			{
				list.Add(GetIndex(col - 1, row + 1));
			}
			if (col + 1 < Width && row - 1 >= 0)
			{
				list.Add(GetIndex(col + 1, row - 1));
			}
			return list;
		}
	}
}
