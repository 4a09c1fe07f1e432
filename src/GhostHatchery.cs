/*
 * Builds a preview row of ghost items just above the top of the level grid, then turns those
 * ghosts into real items dropped into their columns. A hidden template layout under m_cellsGroup
 * holds m_height rows of m_width cells, and each cell may hold a GhostItem child that serves as
 * that column's template. GenerateNewRow copies the current template row into visible ghosts kept
 * in m_ghostItems and moves the row cursor on. DropItems spawns a SimpleItem for each stored ghost
 * and clears its slot. SetData rebuilds the template layout before filling it, and GetData reads
 * it back as a flat row-major array.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class GhostHatchery : MonoBehaviour, IDictionarySerializable {
	[SerializeField]
	[Header("References")]
	private LevelGrid m_grid;

	[SerializeField]
	private GameObject m_ghostItemPrefab;

	[SerializeField]
	private Transform m_cellsGroup;

	[SerializeField]
	private Transform m_mask;

	[SerializeField]
	[HideInInspector]
	private int m_width;

	[HideInInspector]
	[SerializeField]
	private int m_height;

	/// <summary>
	/// One slot per grid column. GenerateNewRow fills the slots and DropItems nulls each slot it
	/// handles.
	/// </summary>
	private GhostItem[] m_ghostItems;

	/// <summary>
	/// Index of the template row that the next GenerateNewRow reads. Reset sets it back to 0, and
	/// it never goes past m_height - 1.
	/// </summary>
	private int m_currentRow;

	public LevelGrid Grid {
		get {
			return m_grid;
		}
	}

	public GameObject GhostItemPrefab {
		get {
			return m_ghostItemPrefab;
		}
	}

	public int Width {
		get {
			return m_width;
		}

		set {
			m_width = value;
		}
	}

	public int Height {
		get {
			return m_height;
		}
		
		set {
			m_height = value;
		}
	}

	/// <summary>
	/// Hides the template layout so it is never drawn, and moves the mask vertically to the center
	/// of the grid's top row.
	/// </summary>
	public void Awake() {
		m_cellsGroup.gameObject.SetActive(false);

		Vector3 maskPos = m_mask.position;
		maskPos.y = m_grid.GetCellCenter(0, m_grid.Height - 1).y;
		m_mask.position = maskPos;
	}

	public void Reset() {
		// DropItems registers its delayed calls on this gameObject, so this also cancels drops
		// that are still waiting.
		LeanTween.cancel(gameObject);
		transform.DestroyAllChildren(false, (x) => x.GetComponent<GhostItem>() != null);
		m_ghostItems = null;

		m_currentRow = 0;
	}

	public void GenerateNewRow() {
		// Only children that have a GhostItem are destroyed, so other children of this transform
		// survive.
		transform.DestroyAllChildren(false, (x) => x.GetComponent<GhostItem>() != null);

		// The array is reallocated only when the grid width has changed. Otherwise it is reused,
		// and old slots keep their values until they are overwritten.
		if(m_ghostItems == null || m_ghostItems.Length != m_grid.Width) {
			m_ghostItems = new GhostItem[m_grid.Width];
		}

		int itemCount = 0;
		float itemAnimStagger = 0.15f;
		float itemAnimTime = 0.5f;

		Transform cellsRow = m_cellsGroup.GetChild(m_currentRow);

		for(int i = 0; i < m_grid.Width; i++) {
			// A column gets a ghost only when GetTopOpenRow returns a row of 0 or more. A closed
			// column has its slot cleared instead.
			if(m_grid.GetTopOpenRow(i) >= 0) {
				Transform cellTrans = cellsRow.FindChild("Cell" + i);
				if(cellTrans) {
					Transform cellItemTrans = cellTrans.childCount > 0 ? cellTrans.GetChild(0) : null;
					if(cellItemTrans) {
						GhostItem cellItem = cellItemTrans.GetComponent<GhostItem>();
						// The ghost starts at the center of the top row and keeps the prefab's z.
						// It then tweens up half a cell. itemCount counts only ghosts that were
						// actually created, so with the 0.15 stagger the third ghost starts after
						// 0.3 s, however many columns were skipped.
						Vector3 itemPos = m_grid.GetCellCenter(i, m_grid.Height - 1);
						itemPos.z = m_ghostItemPrefab.transform.position.z;
						GameObject ghostItemObject = (GameObject)Instantiate(m_ghostItemPrefab, itemPos, Quaternion.identity);
						ghostItemObject.transform.parent = transform;
						ghostItemObject.name = "GhostItem" + i;

						m_ghostItems[i] = ghostItemObject.GetComponent<GhostItem>();
						m_ghostItems[i].SetColorAndSymbol(cellItem.ColorIndex, cellItem.SymbolIndex);

						LeanTween.move(ghostItemObject, itemPos + Vector3.up * m_grid.CellSize * 0.5f, itemAnimTime)
							.setDelay(itemCount * itemAnimStagger)
							.setEase(LeanTweenType.easeOutBack);
					
						itemCount++;
					}
				}
			}
			else {
				m_ghostItems[i] = null;
			}
		}

		// The cursor stops on the last row, so once every row is used, later calls repeat that
		// row.
		if(m_currentRow < m_height - 1) {
			m_currentRow++;
		}
	}

	/// <summary>
	/// For each stored ghost, the column is checked again. If it is still open, a SimpleItem is
	/// created half a cell above the top-row center, bound to the top open cell, and kept inactive
	/// until its delayed call runs. If the column has closed since, the ghost fades over 0.4 s and
	/// is destroyed 0.1 s later.
	/// </summary>
	public void DropItems() {
		LevelGrid grid = LevelManager.Instance.Grid;

		int itemCount = 0;
		float itemAnimStagger = 0.1f;

		if(m_ghostItems != null) {
			for(int i = 0; i < m_ghostItems.Length; i++) {
				GhostItem ghostItem = m_ghostItems[i];
				if(ghostItem != null) {
					// Check if top row is open
					int topRow = grid.GetTopOpenRow(i);
					if(topRow >= 0) {

						// initialize item
						// position at top row
						Vector3 cellPos = LevelManager.Instance.Grid.GetCellCenter(i, grid.Height - 1) + Vector3.up * grid.CellSize * 0.5f;
						GameObject itemGO = (GameObject)GameObject.Instantiate(PuzzleData.Instance.m_simpleItemPrefab, cellPos, Quaternion.identity);
						SimpleItem item = itemGO.GetComponent<SimpleItem>();
						item.SetColorAndSymbol(ghostItem.ColorIndex, ghostItem.SymbolIndex);
						item.SetCell(grid[i, topRow]);

						item.gameObject.SetActive(false);

						// The delay is itemCount times 0.1 s, so the fourth ghost drops after 0.3
						// s. Faded ghosts also advance itemCount. The check on item skips the work
						// if the item was destroyed during the wait.
						LeanTween.delayedCall(gameObject, itemCount * itemAnimStagger, () => {
							if(item) {
								item.gameObject.SetActive(true);

								// DragItem is sent before ItemDropped, so the new item goes
								// through the same event pair a dragged item would receive.
								item.ProcessEvent(Events.DragItem);
								item.ProcessEvent(Events.ItemDropped);

								if(ghostItem) {
									Destroy(ghostItem.gameObject);
								}
							}
						});
					}
					else {
						float animTime = 0.4f;

						// Item removed, animate it
						m_ghostItems[i].HideAnimation(animTime);

						// Cleanup
						Destroy(m_ghostItems[i].gameObject, animTime + 0.1f);
					}

					itemCount++;

					// The slot is cleared at once. The delayed call keeps its own ghostItem
					// reference, which it uses to destroy the ghost later.
					m_ghostItems[i] = null;
				}
			}
		}
	}

	public Dictionary<string, object> GetData() {
		Dictionary<string, object> data = new Dictionary<string, object>();
		data.Add("Width", m_width);
		data.Add("Height", m_height);
		// Items is the row-major array built by GetCellsData.
		data.Add("Items", this.GetCellsData());
		return data;
	}

	public string GetDataKey() {
		return this.GetType().Name;
	}

	/// <summary>
	/// With null data, the layout becomes one empty row as wide as the grid. Otherwise the values
	/// are cast directly, so Width and Height must be boxed ints and Items must be a dictionary
	/// array. InitGridCells runs before SetCellsData because SetCellsData looks rows up by child
	/// index.
	/// </summary>
	public void SetData(Dictionary<string, object> data) {
		if(data == null) {
			this.m_width = m_grid.Width;
			this.m_height = 1;
			this.InitGridCells();
		}
		else {
			this.m_width = (int)data["Width"];
			this.m_height = (int)data["Height"];
			Dictionary<string, object>[] cells = (Dictionary<string, object>[])data["Items"];
			this.InitGridCells();
			this.SetCellsData(cells);
		}
	}

	/// <summary>
	/// The flat index is row * m_width + col, so with width 7, row 1 column 2 goes to slot 9. An
	/// empty cell gives an empty dictionary, while a filled cell gives Color and Symbol.
	/// </summary>
	private Dictionary<string, object>[] GetCellsData() {
		Dictionary<string, object>[] cells = new Dictionary<string, object>[m_width * m_height];
		for(int row = 0; row < m_height; row++) {
			Transform rowTransform = m_cellsGroup.GetChild(row);
			for(int col = 0; col < m_width; col++) {
				Dictionary<string, object> dataCell = cells[row * m_width + col] = new Dictionary<string, object>();

				Transform cellTransform = rowTransform.FindChild("Cell" + col);
				if(cellTransform.childCount > 0) {
					GhostItem item = cellTransform.GetChild(0).GetComponent<GhostItem>();
					dataCell.Add("Color", item.ColorIndex);
					dataCell.Add("Symbol", item.SymbolIndex);
				}
			}
		}
		return cells;
	}

	public void InitGridCells() {
		m_cellsGroup.DestroyAllChildren(true);

		for(int i = 0; i < m_height; i++) {
			InsertEmptyRow(i);
		}
	}

	/// <summary>
	/// The row becomes the child at rowIndex. Each cell is named "Cell" plus its column, which is
	/// the name the other methods look up. Each cell is offset along this transform's right and up
	/// axes by whole cells plus half a cell. With cell size 1, column 2 of row 0 sits 2.5 right and
	/// 0.5 up.
	/// </summary>
	public void InsertEmptyRow(int rowIndex) {
		float cellSize = m_grid.CellSize;

		GameObject row = new GameObject("row");
		row.transform.parent = m_cellsGroup;
		row.transform.localPosition = Vector3.zero;
		row.transform.SetSiblingIndex(rowIndex);

		for(int col = 0; col < m_width; col++) {
			GameObject cell = new GameObject("Cell" + col);
			cell.transform.parent = row.transform;
			cell.transform.localPosition = Vector3.zero + transform.right * (col * cellSize + cellSize / 2) + transform.up * (rowIndex * cellSize + cellSize / 2);
		}
	}

	/// <summary>
	/// A ghost is created only for cells whose data is not empty. Only its color and symbol indices
	/// are set here, not its sprites. The same array passed in is returned.
	/// </summary>
	private Dictionary<string, object>[] SetCellsData(Dictionary<string, object>[] cells) {
		for(int row = 0; row < m_height; row++) {
			Transform rowTransform = m_cellsGroup.GetChild(row);
			for(int col = 0; col < m_width; col++) {
				Dictionary<string, object> cellData = cells[row * m_width + col];
				Transform cellTransform = rowTransform.FindChild("Cell" + col);
				if(cellTransform && cellData.Count > 0) {
					GameObject ghostItemGO = (GameObject)Instantiate(m_ghostItemPrefab);
					GhostItem ghostItem = ghostItemGO.GetComponent<GhostItem>();
					ghostItem.transform.parent = cellTransform;
					ghostItem.transform.localPosition = Vector3.zero;
					ghostItem.SetColorAndSymbolDataOnly((int)cellData["Color"], (int)cellData["Symbol"]);
				}
			}
		}
		return cells;
	}
}
