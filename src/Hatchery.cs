/*
 * Feeds rows of items in from below the grid. Reset hides the template cell containers, destroys
 * earlier items and builds two rows. HandleMoveUpItems sends MoveUpItem to the active children and
 * then builds one more row. Each row is copied from a hidden template row, which is picked from
 * the repeat rates and a turn counter. A template color or symbol of -2 is drawn at random,
 * avoiding the left neighbour and the next template. GetData, SetData and SetSize rebuild the
 * template cells from level data.
 */
using UnityEngine;
using System.Collections.Generic;

public class Hatchery : MonoBehaviour, IDictionarySerializable {
    public int Height {
        get
        {
            return m_height;
        }
        set {
            // The setter clamps to at least 1, but the public m_height field is also written
            // directly by SetData and SetSize without this clamp.
            m_height = Mathf.Max(1, value);
        }
    }
    public LevelGrid m_grid;
    public GameObject m_itemPrefab;
    public List<int> m_repeatRates = new List<int>();
    int m_currentTurnIndex;
    /// <summary>
    /// Scratch buffer for GetRandomColorOrSymbolIndex. It is sized once to the larger of the color
    /// and symbol counts.
    /// </summary>
    int[] m_colorsOrSymbols;
    /// <summary>
    /// Every entry appended by CreateRowOfItems, in creation order. Entries are null where a
    /// template cell held no SimpleItem. HatcheryRow 0 marks the items of the next row.
    /// </summary>
    List<SimpleItem> m_allBakedItems = new List<SimpleItem>();

    public bool m_generateNotMatching = true;
    public int m_height = 2;

    void Start() {
        Reset();
    }

	public void Reset () {
        // Every child is hidden here, including the template cell containers, which
        // CreateRowOfItems only shows briefly.
        foreach (Transform item in transform) {
            item.gameObject.SetActive(false);
        }
        m_currentTurnIndex = 0;
        for (int i = 0; i < m_allBakedItems.Count; i++) {
            if (m_allBakedItems[i] != null) {
                // DestroyImmediate removes the old items before the two new rows are created
                // below.
                DestroyImmediate(m_allBakedItems[i].gameObject);
            }
        }
        m_allBakedItems.Clear();
        
        // The first call runs with turn 0 and places items in hatchery row 0. The second runs with
        // turn 1 and places them in row 1.
        CreateRowOfItems();
        CreateRowOfItems();
	}

    public bool IsNextRowEmpty() {
        // The width comes from the LevelManager grid, not from m_grid.
        int gridWidth = LevelManager.Instance.Grid.Width;
        for (int i = 0; i < gridWidth; i++) {
            if (HasItemAtColumn(i)) return false;
        }
        return true;
    }

    public bool HasItemAtColumn(int col) {
        for (int i = 0; i < m_allBakedItems.Count; i++) {
            if (m_allBakedItems[i] != null && m_allBakedItems[i].HatcheryColumn == col && m_allBakedItems[i].HatcheryRow == 0) {
                return true;
            }
        }
        return false;
    }

    public List<SimpleItem> GetNextRow() {
        List<SimpleItem> items = new List<SimpleItem>();
        for (int i = 0; i < m_allBakedItems.Count; i++) {
            if (m_allBakedItems[i] != null && m_allBakedItems[i].HatcheryRow == 0) {
                items.Add(m_allBakedItems[i]);
            }
        }
        return items;
    }

    public void SetRepeatRate(int row, int rate) {
        if (row >= 0 && row < m_repeatRates.Count) {
            m_repeatRates[row] = rate;
        }
    }

    public int GetRepeatRate(int row) {
        if (row >= m_repeatRates.Count) {
            // Insert needs row to be at most Count, so only the first missing entry is filled,
            // with a default rate of 1. For example, with Count 2, row 2 appends a 1.
            m_repeatRates.Insert(row, 1);
        }
        return m_repeatRates[row];
    }

    public void RefreshRepeatRates() {
        m_repeatRates = new List<int>();
        for (int i = 0; i < Height; i++) {
            m_repeatRates.Add(1);
        }
    }

    void CreateRowOfItems(){
        int gridWidth = m_grid.Width;
        float gridStep= m_grid.CellSize;
        // If the turn index passes the sum of all rates, the last template row, Height-1, is used.
        int nextRowIndex = Height-1;
        int totalRepeatRate = 0;
        // Each template row is used for as many turns as its rate. For example, with rates [1,2],
        // turn 0 picks row 0, turns 1 and 2 pick row 1, and turn 3 falls back to Height-1.
        for (int i = 0; i < m_repeatRates.Count; i++) {
            totalRepeatRate += m_repeatRates[i];
            if (m_currentTurnIndex < totalRepeatRate) {
                nextRowIndex = i;
                break;
            }
        }

        List<SimpleItem> bakedItems = new List<SimpleItem>();
        for(int i = 0; i < gridWidth; ++i){
            // Template containers are named "Cell{row}-{col}". Each one is activated because
            // GetComponentInChildren skips inactive objects by default.
            Transform cellContainer = transform.FindChild("Cell"+nextRowIndex+"-"+i);
            if (cellContainer) {
                cellContainer.gameObject.SetActive(true);
                bakedItems.Add(cellContainer.GetComponentInChildren<SimpleItem>());
            }
        }
        for (int i = 0; i < bakedItems.Count; i++) {
            SimpleItem bakedItem = bakedItems[i];
            SimpleItem createdItem = null;
            if (bakedItem != null) {
                // Items from the first turn sit in hatchery row 0, and every later turn fills row
                // 1.
                int itemHatcheryRow = m_currentTurnIndex >= 1 ? 1 : 0;
                // Works out to (i+0.5) steps along right and (row+0.5) steps along up. With a step
                // of 1, column 2 in row 1 is at (2.5, 1.5) from the hatchery origin.
                Vector3 itemPosition = transform.position+transform.right*(i*gridStep  +  gridStep*0.5f) - transform.up*((-itemHatcheryRow-1)*gridStep  +  gridStep*0.5f);
                // A stone is recognised by comparing data keys with the stone prefab's SimpleItem,
                // and then the stone prefab is spawned instead of m_itemPrefab.
                bool isStone = bakedItem.GetDataKey().Equals(PuzzleData.Instance.m_stoneItemPrefab.GetComponent<SimpleItem>().GetDataKey());
                GameObject go = (GameObject)Instantiate(isStone ? PuzzleData.Instance.m_stoneItemPrefab : m_itemPrefab, itemPosition, Quaternion.identity);
                go.transform.parent = transform;
                createdItem = go.GetComponent<SimpleItem>();
                createdItem.HatcheryRow = itemHatcheryRow;
                createdItem.HatcheryColumn = bakedItem.HatcheryColumn;

                // Template indexes are copied as they are. A value of -2 is only replaced when
                // m_generateNotMatching is set.
                int colorIndex = bakedItem.OriginalColorIndex;
                int symbolIndex = bakedItem.OriginalSymbolIndex;

                if (m_generateNotMatching ) {
                    // For i > 0, the last entry of m_allBakedItems is the item created for the
                    // previous column of this row, or null.
                    int symbol1 = i > 0 && m_allBakedItems[m_allBakedItems.Count-1] != null ? m_allBakedItems[m_allBakedItems.Count-1].SymbolIndex : -1;
                    int color1 = i > 0 && m_allBakedItems[m_allBakedItems.Count-1] != null ? m_allBakedItems[m_allBakedItems.Count-1].ColorIndex : -1;
                    // The right neighbour has not been created yet, so its template's current
                    // indexes are used instead.
                    int symbol2 = i < bakedItems.Count-1 && bakedItems[i+1] != null ? bakedItems[i+1].SymbolIndex : -1;
                    int color2 = i < bakedItems.Count-1 && bakedItems[i+1] != null ? bakedItems[i+1].ColorIndex : -1;
                    if (colorIndex == -2) colorIndex = GetRandomColorOrSymbolIndex(true, color1, color2);
                    if (symbolIndex == -2) symbolIndex = GetRandomColorOrSymbolIndex(false, symbol1, symbol2);
                }

                createdItem.SetColorAndSymbol(colorIndex, symbolIndex);
            }
            m_allBakedItems.Add(createdItem);
        }
        // The template containers are hidden again so that only the created items stay visible.
        for(int i = 0; i < gridWidth; ++i){
            Transform cellContainer = transform.FindChild("Cell"+nextRowIndex+"-"+i);
            if (cellContainer) {
                cellContainer.gameObject.SetActive(false);
            }
        }
        m_currentTurnIndex++;
    }

    /// <summary>
    /// Gathers the allowed indexes equal to neither exception into the buffer and picks one at
    /// random. For example, allowed [0,1,2] with exceptions 1 and -1 gives 0 or 2. If every allowed
    /// index is excluded, the pick is made from the full allowed list.
    /// </summary>
    public int GetRandomColorOrSymbolIndex(bool isColor, int exception1, int exception2) {
        ColorsAndSymbolsConfig config = LevelManager.Instance.ColorsAndSymbolsConfig;
        if (m_colorsOrSymbols == null) {
            m_colorsOrSymbols = new int[Mathf.Max(PuzzleData.Instance.ColorsCount, PuzzleData.Instance.SymbolsCount)];
        }
        List<int> allowedIndexes = isColor ? config.AllowedColors : config.AllowedSymbols;
        int count = 0;
        for (int i = 0; i < allowedIndexes.Count; i++) {
            if (allowedIndexes[i] != exception1 && allowedIndexes[i] != exception2) {
                m_colorsOrSymbols[count++] = allowedIndexes[i];
            }
        }
        return count >= 1? m_colorsOrSymbols[Random.Range(0, count)] : allowedIndexes[Random.Range(0, allowedIndexes.Count)];
    }

    public void SendEventsToAllItems(Events eventId){
        int childCount = transform.childCount;
        // Walks the children from last to first.
        while(--childCount >= 0){
            Transform child = transform.GetChild(childCount);
            if (child.gameObject.activeSelf) {
                // Only active children are reached, so the hidden template containers are skipped.
                SimpleItem item = child.GetComponentInChildren<SimpleItem>();
                if (item != null) {
                    item.FSM.ProcessEvent(eventId);
                }
            }
        }
    }

    public void HandleMoveUpItems(){
        SendEventsToAllItems(Events.MoveUpItem);
        // A new row is created after the items have received the move event.
        CreateRowOfItems();
    }

    void OnDrawGizmos(){
        Gizmos.color = Color.magenta;
        LevelGrid grid = GameObject.FindObjectOfType<LevelGrid>();
        float gridStep= grid.CellSize;
        for(int i = 0; i < grid.Width; ++i){
            // Draws Width columns by m_height rows of cubes stacked upward from the hatchery
            // origin.
            Vector3 itemPosition = transform.position+transform.right*(i*gridStep + gridStep/2)+transform.up*(gridStep / 2);
            Gizmos.DrawWireCube(itemPosition, Vector3.one * gridStep);
            for(int j = 0; j < m_height-1; ++j){
                itemPosition += transform.up * gridStep;
                Gizmos.DrawWireCube(itemPosition, Vector3.one * gridStep);
            }
        }
    }

    public Dictionary<string, object> GetData() {
        LevelGrid grid = GameObject.FindObjectOfType<LevelGrid>();
        Dictionary<string, object> data = new Dictionary<string, object>();
        data.Add("Height", m_height);
        // Reads m_height times Width item entries from this transform.
        data.Add("Items", LevelGrid.GetItemsData(transform, m_height*grid.Width, grid.Width));
        data.Add("RepeatRates", m_repeatRates);
        return data;
    }

    public string GetDataKey() {
        return GetType().Name;
    }

    public void SetData(Dictionary<string, object> data)
    {
        // RemoveGridCells activates every child first, because GetComponentsInChildren skips
        // inactive objects by default and the hidden cells would otherwise survive.
        RemoveGridCells(true);
        m_height = JsonFx.Json.JsonReader.CoerceType<int>(data["Height"]);
        m_repeatRates = JsonFx.Json.JsonReader.CoerceType<List<int>>(data["RepeatRates"]);
        // At least one row of cells is created even when the height is 0, but that row is left
        // unfilled.
        InstantiateGridCells(m_grid);
        if (m_height > 0) {
            Dictionary<string, object>[] items = (Dictionary<string, object>[])data["Items"];
            LevelGrid.InitializeWithCellsData(transform, items, m_grid.Width, m_height, true);
        }
    }

    void RemoveGridCells(bool immediate){
        // remove old items
        foreach(Transform item in transform){
            item.gameObject.SetActive(true);
        }
        GridCell[] cells = GetComponentsInChildren<GridCell>();
        foreach(GridCell cell in cells){
            if (immediate) {
                DestroyImmediate(cell.gameObject);
            }else{
                Destroy(cell.gameObject);
            }
        }
    }

    void InstantiateGridCells(LevelGrid grid){
        for(int i = 0; i < Mathf.Max(m_height,1); ++i){
            for (int k = 0; k < grid.Width; k++){
                GameObject cellGo = (GameObject)Instantiate(PuzzleData.Instance.GetGridCellPrefab());
                // Hatchery row i sits at grid row -i-1, directly below the grid. Init receives the
                // column and the hatchery row.
                cellGo.transform.position = grid.GetCellCenter(k, -i-1);
                cellGo.transform.parent = transform;
                cellGo.GetComponent<GridCell>().Init(k, i);
            }
        }
    }

    /// <summary>
    /// Destroys every child immediately, created items included. It then sets the height without
    /// clamping, rebuilds the cells and resets each rate to 1.
    /// </summary>
    public void SetSize(int height) {
        int childCount = transform.childCount;
        while(--childCount >= 0){
            DestroyImmediate(transform.GetChild(childCount).gameObject);
        }
        m_height = height;
        InstantiateGridCells(m_grid);
        RefreshRepeatRates();
    }
}
