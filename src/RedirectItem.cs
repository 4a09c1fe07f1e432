/*
 * Finds the cell an item passes to: the next-row cell in the same column, followed on through any
 * further redirect items, or null past the grid's last row.
 */
using UnityEngine;

public abstract class RedirectItem : BaseItem
{
    public virtual GridCell GetTargetCell()
    {
        LevelGrid grid = LevelManager.Instance.Grid;
        GridCell nextCell = null;

        if (Cell.Row + 1 < grid.Height)
        {
            nextCell = grid[Cell.Column, Cell.Row + 1];

            RedirectItem item = nextCell.GetCellItem<RedirectItem>();

            if (item)
            {
                nextCell = item.GetTargetCell();
            }
        }

        return nextCell;
    }
}
