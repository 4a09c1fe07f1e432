/*
 * Turns a grid cell into an empty gap. It hides the cell's background, then shows a shadow sprite
 * when the cell at the next row exists and holds no other empty-cell item. It has no state to save
 * and ignores events.
 */
using System.Collections.Generic;
using UnityEngine;

public class EmptyCellItem : RedirectItem
{
    [SerializeField]
    private Sprite m_shadow;

    private void Start()
    {
        if (Cell != null)
        {
            Cell.SetBackgroundVisible(false);
            SetShadowBackground();
        }
    }

    private void SetShadowBackground()
    {
        LevelGrid grid = LevelManager.Instance.Grid;
        // Row + 1 must be inside the grid height. In the last row no shadow is drawn and the
        // background stays hidden.
        if (Cell.Row + 1 < grid.Height)
        {
            GridCell downCell = LevelManager.Instance.Grid[Cell.Column, Cell.Row + 1];
            if (downCell.GetCellItem<EmptyCellItem>() == null)
            {
                Cell.SetBackgroundVisible(true);
                Cell.SetBackground(m_shadow);
            }
        }
    }

    public override void ProcessEvent(Events eventId)
    {
        // nothing
    }

    public override bool IsIdle()
    {
        return true;
    }

    public override Dictionary<string, object> GetData()
    {
        var data = new Dictionary<string, object>();
        return data;
    }

    public override void SetData(Dictionary<string, object> data)
    {
        // nothing
    }
}
