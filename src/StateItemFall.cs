/*
 * Works out how far an item can drop down its column when the state is entered, moves the item
 * into the target cell, and then tweens it there. Without a drop it sends AnimationComplete at
 * once; with a drop it sends it when the tween ends. The drop count is computed first in
 * IsNeedToFall and again in OnEnter, both times from the same cell. CountCellsToFall and
 * HasOpenCellsBelowCheckIsBlockFalling share the rule that a cell with a falling block, unless it
 * holds an EmptyCellItem, ends the downward scan.
 */
using UnityEngine;

public class StateItemFall : StateBehaviour {

    public GameObject m_item;

    LevelGrid m_grid;

    public LeanTweenType m_tweenType = LeanTweenType.easeOutElastic;
    public float m_tweenTime = 0.8f;
    public float m_tweenDelay = 0.1f;

    void Start () {
		m_grid = LevelManager.Instance.Grid;
    }
	
	public override void OnEnter(FSM.State state) {
        if (IsNeedToFall()) {
            BaseItem item = m_item.GetComponent<BaseItem>();
            GridCell currentCell = item.Cell;
            int cellsToFall = CountCellsToFall(currentCell.Column, currentCell.Row);
            // Falls are staggered by the item's StateDelay; for example, a StateDelay of 3 with
            // the default m_tweenDelay of 0.1 waits 0.3 s.
            float delay = m_item.GetComponent<ItemStateParams>().StateDelay * m_tweenDelay;
            GridCell cellTarget = m_grid[currentCell.Column, currentCell.Row - cellsToFall];
            // The cell is reassigned before the tween starts, so grid queries made during the
            // animation already see the item at its destination.
            m_item.GetComponent<BaseItem>().SetCell(cellTarget);
            LTDescr fall = LeanTween.move(m_item, m_grid.GetCellCenter(cellTarget.Column, cellTarget.Row), m_tweenTime);
            fall.setDelay(delay);
            fall.tweenType = m_tweenType;

            fall.onComplete = () => {
                State.fsm.ProcessEvent(Events.AnimationComplete);
            };

            // The drop sound comes 28% of the way into the tween; for example, a delay of 0.2 with
            // a tween time of 0.8 plays it at 0.424 s.
            LeanTween.delayedCall(delay + m_tweenTime * 0.28f, () => PuzzleData.ResolveAndPlayDropSound(item));
        }
        else {
            State.fsm.ProcessEvent(Events.AnimationComplete);
        }
    }

    bool IsNeedToFall() {
        GridCell currentCell = m_item.GetComponent<BaseItem>().Cell;
        int cellsToFall = CountCellsToFall(currentCell.Column, currentCell.Row);
        return cellsToFall > 0;
    }

    /// <summary>
    /// Walks from the row just below the item down to row 0 and counts cells the item can pass
    /// through. Plain open cells count and set lastOpenCell. Cells that are neither open, empty nor
    /// falling are skipped without stopping the scan. For example, open, open, then a falling block
    /// gives 2.
    /// </summary>
    int CountCellsToFall(int col, int row) {
        int openCells = 0;
        int lastOpenCell = -1;
        int r = row;
        while (--r >= 0) {
            GridCell cell = m_grid[col, r];

            // An empty-cell item counts only when an open cell exists below it before a falling
            // block; otherwise the scan stops here.
            if (cell.GetCellItem<EmptyCellItem>() != null) {
                if (HasOpenCellsBelowCheckIsBlockFalling(col, r)) {
                    openCells += 1;
                    continue;
                }
                else {
                    break;
                }
            }
            else if (cell.IsBlockFalling())
            {
                // Empty-cell counts never set lastOpenCell, so hitting a falling block before any
                // plain open cell drops the total back to 0.
                if (lastOpenCell < 0) {
                    // Reset if we had some open cells above, but we've found an item below
                    openCells = 0;
                }
                break;
            }
            bool isOpenCell = cell.IsOpen();
            lastOpenCell = isOpenCell ? r : lastOpenCell;
            if (isOpenCell) {
                openCells++;
            }
        }

        return openCells;
    }

    /// <summary>
    /// Scans downward from the row below. It returns true at the first open cell and false at the
    /// first falling block that is not an empty-cell item, or at the bottom.
    /// </summary>
    bool HasOpenCellsBelowCheckIsBlockFalling(int col, int row) {
        while (--row >= 0) {
            var cell = m_grid[col, row];
            if (cell.IsOpen()) {
                return true;
            }
            if (cell.GetCellItem<EmptyCellItem>() == null && cell.IsBlockFalling())
            {
                return false;
            }
        }
        return false;
    }
}
