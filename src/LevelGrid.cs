/*
 * Holds a width-by-height grid of GridCell children in a flat row-major array, where index = row *
 * width + column, and answers position, neighbour and spawn-row queries over it. Awake or SetSize
 * fills that array. The other methods read it. GetFlyingOrder and GetLinksCountForGroups run in
 * that order: the first flood-fills linked items into numbered groups, and the second counts link
 * kinds per group. Both return shared buffers that the next call overwrites. GetData and SetData
 * save and restore the grid size and per-cell item data. SetData first resizes the grid, then
 * rebuilds the items.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;

public class LevelGrid : MonoBehaviour, IDictionarySerializable
{
	#region public and serialized
	public GameObject m_cellPrefab = null;

	public bool m_showGizmoGrid = false;

	public bool m_debugFlyingOrder = false;
	#endregion

	#region serialized grid size
	public int m_width = 5;

	public int m_height = 6;

	public float m_cellSize = 1.35f;
	#endregion
	
	#region non-serialized
	// referenced cells
	GridCell[] m_cells = null;
	
	// buffers for calculating flying order
	int[] m_items = null;
	int[] m_groupLinksCount = null;
	#endregion
	
	#region public props
	public int Width { get { return m_width; } }

	public int Height { get { return m_height; } }

	public int Count { get { return m_width * m_height; } }

	public float CellSize { get { return m_cellSize; } }

	public GameObject CellPrefab { get { return m_cellPrefab; } }
	#endregion

	#region indexer
	public GridCell this[int col, int row]
	{
		get { return m_cells[row * m_width + col]; }
	}
	
	public GridCell this[int index]
	{
		get { return m_cells[index]; }
	}

	public IEnumerable<GridCell> Cells
	{
		get { return m_cells; }
	}
	#endregion

	#region unity life cycle
	void Awake()
	{
		transform.position = Vector3.zero;
		m_cells = new GridCell[m_width * m_height];

		// Each child is assumed to carry a GridCell, and its own Row and Column decide its slot,
		// so the order of the children does not matter.
		foreach(Transform t in transform)
		{
			GridCell cell = t.GetComponent<GridCell>();
			m_cells[cell.Row * m_width + cell.Column] = cell;
		}
	}
	#endregion

	#region operations
	public void SetSize(int width, int height)
	{
		// If either side is below 1, both become 1, not just the bad one.
		if(width < 1 || height < 1)
			width = height = 1;
		
		int index = transform.childCount;
		// Walks the children from last to first, so destroying one does not shift the indices
		// still to be visited.
		while(--index >= 0)
		{
			DestroyImmediate(transform.GetChild(index).gameObject);
		}
		
		m_width = width;
		m_height = height;
		m_cells = new GridCell[m_width * m_height];

		for(int y = 0; y < height; ++y)
		{
			for(int x = 0; x < width; ++x)
			{
				GameObject cell = (GameObject)Instantiate(m_cellPrefab);
				cell.transform.position = GetCellCenter(x, y);
				cell.transform.parent = transform;
				cell.GetComponent<GridCell>().Init(x, y);
				m_cells[y * m_width + x] = cell.GetComponent<GridCell>();
			}
		}
	}
	
	public Rect GetBounds()
	{
		return new Rect(0, 0, m_cellSize * m_width, m_cellSize * m_height);
	}

	public Vector3 GetCellCenter(int index)
	{
		return GetCellCenter(index % m_width, index / m_width);
	}
	
	public Vector3 GetCellCenter(int col, int row)
	{
		// The centre is half a cell in from the cell's corner. With cellSize 1.35, column 2 lies 2
		// * 1.35 + 0.675 = 3.375 along right from the grid origin.
		return transform.position + transform.right * (col * m_cellSize + m_cellSize / 2) +
									transform.up * (row * m_cellSize + m_cellSize / 2);
	}
	
	public Rect GetCellRect(int col, int row)
	{
		// Uses the world x and y of the centre, so the rect matches the cell square only when the
		// grid's right and up are the world axes.
		Vector3 center = GetCellCenter(col, row);
		return new Rect(center.x - m_cellSize * 0.5f, center.y - m_cellSize * 0.5f, m_cellSize, m_cellSize);
	}

	public bool HasOpenCellsBelow(int col, int row)
	{
		// Checks only the rows strictly below the given row, down to and including row 0.
		while(--row >= 0)
		{
			GridCell cell = m_cells[row * m_width + col];
			if(cell.IsOpen())
				return true;
		}

		return false;
	}
	
	public int GetTopOpenRow(int col)
	{
		bool spawn = false;
		int row = m_height, topRow = -1;
		
		// Scans the column from the top down. topRow keeps the lowest open row seen so far. Cells
		// holding an EmptyCellItem with open space below are skipped, so they never block the
		// scan.
		while(--row >= 0)
		{
			GridCell cell = m_cells[row * m_width + col];

			EmptyCellItem emptyCell = cell.GetCellItem<EmptyCellItem>();
			if(emptyCell != null && HasOpenCellsBelow(col, row))
				continue;

			bool open = cell.IsOpen();
			topRow = open ? row : topRow;

			// An open bottom row ends the scan and returns 0.
			if(row == 0 && open)
			{
				spawn = true;
				break;
			}

			if(!open)
			{
				// A blocker in the top row gives -1. A lower blocker gives the open row just above
				// it. With height 6, open rows 5 and 4, and row 3 closed, the result is 4. If only
				// skipped cells lay above the blocker, topRow is still -1.
				spawn = row < m_height - 1;
				if(spawn)
					row = topRow;
				break;
			}
		}
		
		return spawn ? row : -1;
	}
	
	public bool HasTopOpenCells()
	{
		for(int x = 0; x < m_width; ++x)
		{
			int y = m_height;
			// A column counts when an open cell is reached from the top, passing only through
			// cells that hold an EmptyCellItem. Any other cell stops that column.
			while(--y >= 0)
			{
				GridCell cell = this[x, y];
				bool isOpen = cell.IsOpen();
				if(isOpen)
					return true;
				if(cell.GetCellItem<EmptyCellItem>() == null)
					break;
			}
		}

		return false;
	}
	#endregion
	
	#region UNITY EDITOR only
	void OnDrawGizmos()
	{
		if(m_showGizmoGrid)
		{
			float w = m_cellSize * m_width, h = m_cellSize * m_height;
			
			Gizmos.color = Color.yellow;
			
			// Draws width + 1 vertical and height + 1 horizontal lines, so the outer border is
			// included.
			for(int x = 0; x <= m_width; x++)
			{
				Vector3 from = transform.position + transform.right * (m_cellSize * x);
				Vector3 to = from + transform.up * h;
				
				Gizmos.color = Color.yellow;
				Gizmos.DrawLine(from, to);
			}
			
			for(int y = 0; y <= m_height; y++)
			{
				Vector3 from = transform.position + transform.up * (m_cellSize * y);
				Vector3 to = from + transform.right * w;
				
				Gizmos.color = Color.yellow;
				Gizmos.DrawLine(from, to);
			}
		}
	}

	void OnValidate()
	{
		if(m_width < 1) m_width = 1;
		if(m_height < 1) m_height = 1;
	}
	#endregion

	#region data handling
	public void RemoveAllItems(bool immediate)
	{
		// Collects every BaseItem anywhere under the grid. Destroy only takes effect later in the
		// frame, while DestroyImmediate removes the items at once.
		BaseItem[] items = GetComponentsInChildren<BaseItem>();
		for(int i = 0, count = items.Length; i < count; ++i)
		{
			if(immediate)
			{
				DestroyImmediate(items[i].gameObject);
			}
			else
			{
				Destroy(items[i].gameObject);
			}
		}
	}

	public static LinkDirection GetOppositeLinkDirection(LinkDirection dir)
	{
		// Adds half the direction count. If Count is 8, value 6 gives (6 + 4) % 8 = 2.
		return (LinkDirection)(((int)dir + 4) % (int)LinkDirection.Count);
	}
	
	public static bool IsDiagonalDirection(LinkDirection dir)
	{
		// Treats a direction as diagonal when it shares any bit with UpRight.
		return ((dir & LinkDirection.UpRight) != 0);
	}

	public static Vector2 LinkDirectionToVector(LinkDirection dir)
	{
		Vector2[] dirs = new Vector2[]
		{
			new Vector2(1, 0), new Vector2(1, 1), new Vector2(0, 1), new Vector2(-1, 1),
			new Vector2(-1, 0), new Vector2(-1, -1), new Vector2(0, -1), new Vector2(1, -1),
		};
		
		// The vector at array position n is returned for the direction whose integer value is n.
		return dirs[(int)dir];
	}
	
	public static bool AreCellsDirectNeighbors(GridCell a, GridCell b)
	{
		if(a == null || b == null)
			return false;

		int dy = Mathf.Abs(a.Row - b.Row);
		int dx = Mathf.Abs(a.Column - b.Column);
		
		// dx != dy rules out both the same cell (0, 0) and diagonals (1, 1), which leaves only
		// edge-sharing cells.
		return dx != dy && dx <= 1 && dy <= 1;
	}

	public static bool AreCellsNeighbors(GridCell a, GridCell b)
	{
		if(a == null || b == null)
			return false;

		int dy = Mathf.Abs(a.Row - b.Row);
		int dx = Mathf.Abs(a.Column - b.Column);
		
		// Also returns true when a and b are the same cell.
		return dx <= 1 && dy <= 1;
	}
	
	public static LinkDirection GetNeighbourCellDirection(GridCell source, GridCell target)
	{
		if(!AreCellsNeighbors(source, target))
			return LinkDirection.Count;

		int dy = target.Row - source.Row;
		int dx = target.Column - source.Column;
		
		if(dx == 1 && dy == 0)
			return LinkDirection.Right;
		else if(dx == 1 && dy == 1)
			return LinkDirection.UpRight;
		else if(dx == 0 && dy == 1)
			return LinkDirection.Up;
		else if(dx == -1 && dy == 1)
			return LinkDirection.UpLeft;
		else if(dx == -1 && dy == 0)
			return LinkDirection.Left;
		else if(dx == -1&& dy == -1)
			return LinkDirection.DownLeft;
		else if(dx == 0 && dy == -1)
			return LinkDirection.Down;
		else if(dx == 1 && dy == -1)
			return LinkDirection.DownRight;

		// Reached when source and target are the same cell.
		return LinkDirection.Count;
	}
	
	public int IndexInDirection(int index, LinkDirection dir)
	{
		// Only adds flat offsets. The result can fall outside the array or wrap into the next or
		// previous row. Other values give -1.
		switch(dir)
		{
		case LinkDirection.Right:
			return index + 1;
		case LinkDirection.UpRight:
			return index + m_width + 1;
		case LinkDirection.Up:
			return index + m_width;
		case LinkDirection.UpLeft:
			return index + m_width - 1;
		case LinkDirection.Left:
			return index - 1;
		case LinkDirection.DownLeft:
			return index - m_width - 1;
		case LinkDirection.Down:
			return index - m_width;
		case LinkDirection.DownRight:
			return index - m_width + 1;
		}
		
		return -1;
	}
	
	public GridCell CellInDirection(GridCell cell, LinkDirection dir)
	{
		int index = cell.Row * m_width + cell.Column;
		int linkIndex = IndexInDirection(index, dir);
		if(linkIndex < 0)
			return null;
		// Catches row wrap. With width 5, column 4 moving Right gives index 5, which is row 1
		// column 0; linkColumn 5 is outside the width, so null is returned.
		int linkColumn = cell.Column + (int)LinkDirectionToVector(dir).x;
		if(linkColumn < 0 || linkColumn >= m_width)
			return null;
		return (linkIndex >= 0 && linkIndex < m_cells.Length) ? m_cells[linkIndex] : null;
	}

	#region flying sequence and links
	void MarkLinkedItems(int[] items, int index, int mark)
	{
		if(index < 0 || index >= Count)
			return;

		GridCell cell = m_cells[index];
		LinkableItem item = cell.GetCellItem<LinkableItem>();
		
		// A zero in items means unvisited, so each cell is marked once and the recursion ends. It
		// stops at cells without a LinkableItem, and its depth can reach Count.
		if(item && items[index] == 0)
		{
			items[index] = mark;
			
			// go thru each neighbour of current item in def order
			for(int i = 0; i < (int)LinkDirection.Count; ++i)
			{
				if(item.HasLinkInDirection((LinkDirection)i))
					MarkLinkedItems(items, IndexInDirection(index, (LinkDirection)i), mark);
			}
		}
	}

	public static int[] InitBuffer(ref int[] buf, int count)
	{
		// Reuses the buffer when the length matches and clears it to zero, otherwise allocates a
		// new one.
		if(buf == null || buf.Length != count)
			buf = new int[count];
		else
		{
			for(int i = 0; i < buf.Length; ++i)
			{
				buf[i] = 0;
			}
		}
				
		return buf;
	}
	
	public int[] GetFlyingOrder(bool fromTop, out int groupsCount)
	{
		InitBuffer(ref m_items, Count);

		int groupMark = 1;
		// Rows run from the top down or the bottom up, and columns always left to right. Group
		// numbers therefore follow the order in which each group is first reached.
		int rowFrom = fromTop ? (m_height - 1) : 0, rowTo = fromTop ? -1 : m_height, dir = fromTop ? -1 : 1;

		for(int row = rowFrom; row != rowTo; row += dir)
		{
			for(int column = 0; column < m_width; ++column)
			{
				int index = row * m_width + column;
		
				GridCell cell = m_cells[index];
				LinkableItem item = cell.GetCellItem<LinkableItem>();
				// Only items that report links start a group. The flood fill then marks every item
				// reached through their links with the same number.
				if(item && item.HasLinks() && m_items[index] == 0)
				{
					MarkLinkedItems(m_items, index, groupMark);
					groupMark++;
				}
			}
		}
		
		// Marks start at 1, so the number of groups is the last mark minus one. In the returned
		// array, 0 means the cell is in no group.
		groupsCount = groupMark - 1;
		return m_items;
	}
	
	public int[] GetLinksCountForGroups(int[] items, int groupsCount)
	{
		// Sized groupsCount + 1 so a group mark indexes it directly. Slot 0 stays unused.
		InitBuffer(ref m_groupLinksCount, groupsCount + 1);
		
		for(int i = 0; i < items.Length; ++i)
		{
			if(items[i] > 0)
			{
				LinkableItem item = m_cells[i].GetCellItem<LinkableItem>();
				// Each item adds 1 for colour links and 1 for symbol links, so it adds 0 to 2 to
				// its group.
				if(item.HasColorLinks())
					m_groupLinksCount[items[i]] += 1;

				if(item.HasSymbolLinks())
					m_groupLinksCount[items[i]] += 1;
			}
		}

		return m_groupLinksCount;
	}
	#endregion
	#endregion

	#region IDictionarySerializable implementation
	public Dictionary<string, object> GetData()
	{
		// The keys "Cells", "Width" and "Height" must match what SetData reads.
		Dictionary<string, object> dict = new Dictionary<string, object>();
		
		// the cells data
		dict.Add("Cells", GetItemsData(transform, Count, Width));

		// save width and height of the grid
		dict.Add("Width", m_width);
		dict.Add("Height", m_height);
		
		return dict;
	}
	
	public string GetDataKey()
	{
		return this.GetType().Name;
	}
	
	public void SetData(Dictionary<string, object> data)
	{
		// read width and height of the grid
		int width = (int)data["Width"];
		// Both values are unboxed straight to int, so they must be stored as int.
		int height = (int)data["Height"];
		// An invalid size leaves the grid as it is.
		if(width < 1 || height < 1)
			return;
		
		// Resizes the grid first, so the new cells exist when the items are placed.
		SetSize(width, height);
		RemoveAllItems(true);
		InitializeWithCellsData(transform, (Dictionary<string, object>[])data["Cells"], width, height, false);
	}
	
	#region data handling for hatchery
	public static void InitializeWithCellsData(Transform root, Dictionary<string, object>[] cells,
	                                          int width, int height, bool prepareForHatchery = false)
	{
		int count = width * height;
		for(int i = 0; i < count; ++i)
		{
			// Finds each cell by the child name "Cell<row>-<col>", taken from the flat index. The
			// cell objects must carry that name.
			Transform cell = root.Find("Cell" + (i / width) + "-" + (i % width));
			
			// construct linkable item
			Dictionary<string, object> dict = cells[i];
			if(dict == null)
				continue;
			
			if(dict.Count > 0)
			{
				// Every key in a cell's dictionary yields one item from the prefab for that key,
				// placed at the cell's position.
				foreach(string key in dict.Keys)
				{
					GameObject prefab = PuzzleData.Instance.GetItemPrefab(key);
					GameObject item = (GameObject)Instantiate(prefab, cell.position, Quaternion.identity);
					item.GetComponent<BaseItem>().SetCell(cell.GetComponent<GridCell>());
					item.GetComponent<BaseItem>().SetData((Dictionary<string, object>)dict[key]);
					
					if(prepareForHatchery)
					{
						LinkableItem it = item.GetComponent<LinkableItem>();
						it.HatcheryColumn = i % width;
						it.HatcheryRow = i / width;
						// The hatchery row and column are always recorded. Colour and symbol are
						// reset only while the game is running.
						if(Application.isPlaying)
							it.SetColorAndSymbol(it.OriginalColorIndex, it.OriginalSymbolIndex);
					}
				}
			}
		}
	}
	
	public static Dictionary<string, object>[] GetItemsData(Transform root, int count, int width)
	{
		// A count of zero gives null rather than an empty array.
		if(count == 0) return null;
		
		Dictionary<string, object>[] cells = new Dictionary<string, object>[count];
		foreach(Transform gridCell in root)
		{
			GridCell cell = gridCell.GetComponent<GridCell>();
			// Uses the same row-major index that InitializeWithCellsData decodes. A slot whose
			// cell is not among the children stays null.
			int index = cell.Row * width + cell.Column;
			cells[index] = new Dictionary<string, object>();
			
			foreach(BaseItem item in cell.GetComponentsInChildren<BaseItem>())
			{
				// Dictionary.Add throws if two items in one cell share a data key.
				cells[index].Add(item.GetDataKey(), item.GetData());
			}
		}
		
		return cells;
	}
	#endregion

	public int CountCellItems<T>() where T: BaseItem
	{
		int count = 0;
		for(int i = 0; i < m_cells.Length; ++i)
		{
			// Counts cells that hold an item of type T, not the items themselves.
			if(m_cells[i].GetCellItem<T>())
				count++;
		}
		
		return count;
	}
	#endregion
}
