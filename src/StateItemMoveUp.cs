/*
 * Moves the item one cell along its transform's up direction each time the state is entered; a
 * RedirectItem in the target cell can send it elsewhere. Hatchery items count down a hidden row
 * and enter row 0 of their column when it goes below 0. A non-hatchery item with no target cell
 * reports a roof hit, and the next OnUpdate destroys breakable items at the top of that column.
 * When the tween ends it sends ItemHitTheRoof or AnimationComplete.
 */
using UnityEngine;

public class StateItemMoveUp : StateBehaviour {

	public GameObject m_item;
	LevelGrid m_grid;

    public LeanTweenType m_tweenType = LeanTweenType.easeInOutCubic;
    public float m_tweenTime = 0.5f;

    private int m_destroyColumn = -1;

    void Start () {
		m_grid = LevelManager.Instance.Grid;
	}

	public override void OnEnter(FSM.State state) {
		BaseItem baseItem = m_item.GetComponent<BaseItem>();
		Vector3 directionUp = m_item.transform.up * m_grid.CellSize;
		Vector3 target = m_item.transform.position + directionUp;
		GridCell targetCell = null;
		GridCell fromCell = baseItem.Cell;

		// HatcheryRow counts down before the item enters the grid; for example, 0 becomes -1 and
		// targets row 0, while 1 becomes 0 and leaves the cell null.
		if (baseItem.IsHatcheryItem) {
			baseItem.HatcheryRow--;
			if (baseItem.HatcheryRow < 0) {
				targetCell = m_grid[baseItem.HatcheryColumn, 0];
			} 
		} else if (fromCell.Row + 1 < m_grid.Height) {
			targetCell = m_grid[fromCell.Column, fromCell.Row + 1];
		}

		if (targetCell) {
			RedirectItem redirect = targetCell.GetCellItem<RedirectItem>();
			if (redirect != null) {
				targetCell = redirect.GetTargetCell();
				if (targetCell) {
					target = m_grid.GetCellCenter(targetCell.Column, targetCell.Row);
				}
			}
		}

		// A hatchery item still outside the grid also has a null cell, but that is not a roof hit.
		if (targetCell == null && !baseItem.IsHatcheryItem) {
            int column = fromCell ? fromCell.Column : baseItem.HatcheryColumn;
            LevelManager.Instance.HandleItemHitRoof(column);
			targetCell = null;
			// OnUpdate picks this up on the next update and resets it to -1.
			m_destroyColumn = column;
		}
        baseItem.SetCell(targetCell);
        
        // buffer so it can be used in lambda expression
        bool isHitTheRoof = m_destroyColumn >= 0;

        LeanTween.move(m_item, target, m_tweenTime).setEase(m_tweenType)
            .setOnComplete(() => {
                if (isHitTheRoof) {
                    State.fsm.ProcessEvent(Events.ItemHitTheRoof);
                }
                else {
                    State.fsm.ProcessEvent(Events.AnimationComplete);
                }
            });
	}

    public override void OnUpdate(FSM.State state) {
        if (m_destroyColumn >= 0) {
            DestroyColumn(m_destroyColumn);
            m_destroyColumn = -1;
        }
    }

    void DestroyColumn(int column) {
        // Starting at the top row, destroys up to HitTheRoofDestroyCount rows with 0.1 s more
        // delay per row. For example, a height of 10 and a count of 3 hits rows 9, 8 and 7 at 0,
        // 0.1 and 0.2 s.
        int firstRow = Mathf.Max(0, m_grid.Height - LevelManager.Instance.HitTheRoofDestroyCount);
        for (int row = m_grid.Height; --row >= firstRow; ) {
            var cell = m_grid[column, row];
            BaseItem belowItem = cell.GetCellItemCanBreak();
            if (belowItem) {
                var delay = (m_grid.Height - row - 1) * 0.1f;
                if (delay > 0) {
                    LeanTween.delayedCall(delay, () => {
                        belowItem.ProcessEvent(Events.ItemDestroy);
                    });
                } else {
                    belowItem.ProcessEvent(Events.ItemDestroy);
                }
            }
        }
    }
}
