/*
 * Collects items whose links changed during a frame and, in LateUpdate, reports each linked group
 * they belong to exactly once. For every queued item not already covered, a recursive flood fill
 * along its links in eight directions marks its group. The marked cells are then scanned to call
 * OnItemInGroup for each member, OnGroup with a link count, and OnDroppedItemInGroup for the
 * member dropped most recently in the current turn. OnBeforeProcessing and OnAfterProcessing
 * bracket each batch, and the queue is emptied afterwards.
 */
using UnityEngine;
using System.Collections.Generic;

public class ModifiedItemGroupsProcessor : MonoBehaviour
{
    /// <summary>
    /// Callbacks start as empty lambdas, so they can be invoked without a null check.
    /// </summary>
    public System.Action<LinkableItem> OnItemInGroup = item => { };
    public System.Action<int, int> OnDroppedItemInGroup = (cellIndex, groupLength) => { };
    public System.Action<int> OnGroup = groupLength => { };
    public System.Action OnBeforeProcessing = () => { };
    public System.Action OnAfterProcessing = () => { };

    private List<LinkableItem> m_linkedItems = new List<LinkableItem>();

    private bool m_needToProccess;
    private LevelGrid m_grid;
    /// <summary>
    /// Holds 1 per cell once that cell has been reported in a group this frame, so a group with
    /// several queued items is reported only once.
    /// </summary>
    private int[] m_processedCells;
    private int[] m_items;

    public void AddLinkedItem(LinkableItem item)
    {
        m_needToProccess = true;
        m_linkedItems.Add(item);    
    }

    private void Start()
    {
        m_grid = LevelManager.Instance.Grid;
    }

    private void LateUpdate()
    {
        if (m_needToProccess)
        {
            // Refresh processed cells
            if (m_processedCells == null || m_processedCells.Length != m_grid.Count)
            {
                m_processedCells = new int[m_grid.Count];
            }
            else
            {
                System.Array.Clear(m_processedCells, 0, m_processedCells.Length);
            }

            OnBeforeProcessing.Invoke();
            m_linkedItems.ForEach(x => 
                { 
                    // Items destroyed since they were queued are skipped.
                    if (x)
                    {
                        ProcessLinkedItem(x); 
                    }
                });
            OnAfterProcessing.Invoke();
            m_needToProccess = false;
            m_linkedItems.Clear();
        }
    }

    private void ProcessLinkedItem(LinkableItem item)
    {
        // Cells are indexed row * Width + column.
        int index = item.Cell.Row * m_grid.Width + item.Cell.Column;

        if (m_processedCells[index] == 0)
        {
            int cellsCount = m_grid.Count;
            int[] items = LevelGrid.InitBuffer(ref m_items, m_grid.Count);
            MarkLinkedItems(items, index, 1);

            // Chain detect
            int maxMove = -1;
            int maxIndex = -1;
            int chainLength = 0;
            Vector3 averagePos = Vector3.zero;
            int averageCount = 0;

            for (int i = 0; i < cellsCount; i++)
            {
                if (items[i] > 0)
                {
                    GridCell cell = m_grid[i];
                    averagePos += cell.transform.position;

                    ++averageCount;
                    LinkableItem itm = cell.GetCellItem<LinkableItem>();
                    OnItemInGroup(itm);

                    ItemStateParams isp = itm.GetComponent<ItemStateParams>();

                    // Only items stamped with the current turn compete. The highest MoveIndex
                    // wins, so the latest drop of this turn becomes the group's parent.
                    if (isp.TurnIndex == LevelManager.Instance.TurnIndex)
                    {
                        if (isp.MoveIndex > maxMove)
                        {
                            maxMove = isp.MoveIndex;
                            maxIndex = i;
                        }
                    }

                    // Color and symbol links are counted separately. Three items linked by color
                    // give 3, and if two of them also have symbol links, the count is 5.
                    if (itm.HasColor && itm.HasColorLinks())
                    {
                        ++chainLength;
                    }

                    if (itm.HasSymbol && itm.HasSymbolLinks())
                    {
                        ++chainLength;
                    }

                    m_processedCells[i] = 1;
                }
            }

            // Reported even when no links are counted, so a lone item gives 0.
            OnGroup(chainLength);

            if (maxIndex >= 0)
            {
                var parentItem = m_grid[maxIndex].GetCellItem<LinkableItem>();
                ItemStateParams isp = parentItem.GetComponent<ItemStateParams>();
                // Stores the group's average cell position on the parent item.
                isp.BurnMiddlePosition = averagePos / (float)averageCount;
                OnDroppedItemInGroup(maxIndex, chainLength);
            }
        }
    }

    private void MarkLinkedItems(int[] items, int index, int mark)
    {
        if (index >= 0 && index < m_grid.Count)
        {
            GridCell cell = m_grid[index];
            LinkableItem item = cell.GetCellItem<LinkableItem>();

            // Stops at empty cells and at cells already marked, which also ends the recursion when
            // links form a loop.
            if (item && items[index] == 0)
            {
                items[index] = mark;

                // Tries all eight LinkDirection values. Neighbours outside the grid are rejected
                // by the range check at the top.
                for (int dir = 0; dir < 8; dir++)
                {
                    if (item.HasLinkInDirection((LinkDirection)dir))
                    {
                        MarkLinkedItems(items, m_grid.IndexInDirection(index, (LinkDirection)dir), mark);
                    }
                }
            }
        }
    }
}
