/*
 * Finds new symbol and colour links from this item to its right, up, up-right and up-left
 * neighbours, then creates and animates link objects and registers both ends. IsNewLinksAvailable
 * fills the eight direction flags that OnEnter reads, and OnEnter calls it again first so the
 * flags are current. Only upward and rightward neighbours are checked. The reverse direction is
 * stored on the neighbour with a null link object, so each pair is scanned from its lower or left
 * item. The transition condition also marks an attempt, which LateUpdate turns into at most one
 * BombTick per turn.
 */
using UnityEngine;

public class StateItemLink : StateBehaviour {

    public GameObject m_item;

	LevelGrid m_grid;

	/// <summary>
	/// Direction flags written by IsNewLinksAvailable. True means the neighbour allows a link in
	/// that direction, whether or not one already exists.
	/// </summary>
	bool m_isRightSymbolLink;
	bool m_isUpRightSymbolLink;
	bool m_isUpSymbolLink;
	bool m_isUpLeftSymbolLink;

    bool m_isRightColorLink;
    bool m_isUpRightColorLink;
    bool m_isUpColorLink;
    bool m_isUpLeftColorLink;

    /// <summary>
    /// Set by IdleToLinkStateCondition and cleared in LateUpdate, so a frame with several attempts
    /// still checks for a bomb tick only once.
    /// </summary>
    bool m_triedToLinkThisFrame;

    public LeanTweenType m_tweenType = LeanTweenType.linear;
    public float m_tweenTime = 0.3f;

    void Start () {
        m_grid = LevelManager.Instance.Grid;
	}

    /// <summary>
    /// Sets the Link child's x scale to 0 and grows it back to 1 over m_tweenTime. It also
    /// ping-pongs the Glow child's alpha to 1 twice, each leg lasting half the tween time. It
    /// returns the scale tween so the caller can hook completion.
    /// </summary>
    LTDescr AnimateLink(GameObject link) {
        link.transform.Find("Link").localScale = new Vector3(0, 1, 1);
        LeanTween.alpha(link.transform.Find("Glow").gameObject, 1, m_tweenTime * 0.5f).setLoopPingPong().setLoopCount(2);
        return LeanTween.scale(link.transform.Find("Link").gameObject, Vector3.one, m_tweenTime).setEase(m_tweenType);
    }

    /// <summary>
    /// Finds the neighbour cell in dir and breaks a mirror in the item's own cell or in that
    /// neighbour cell. A mirror breaks only if it is universal or the two items can colour-link, so
    /// a symbol-only link leaves non-universal mirrors intact.
    /// </summary>
    void BreakMirrors(LinkableItem item, LinkDirection dir) {
        GridCell linkCell = m_grid.CellInDirection(item.Cell, dir);
        var blocker = linkCell.GetCellItem<LinkableItem>();

        MirrorItem source = item.Cell.GetCellItem<MirrorItem>();
        MirrorItem target = linkCell.GetCellItem<MirrorItem>();

        // Universal links break anyway, so ignore them.
        bool isLinkByColor = LinkableItem.CanColorLinkItems(item, blocker);

        if (source) {
            if (source.IsUniversal || isLinkByColor) {
                source.Break(item);
            }
        }
        if (target) {
            if (target.IsUniversal || isLinkByColor) {
                target.Break(blocker);
            }
        }
    }

	public override void OnEnter(FSM.State state) {
		// Recomputes the flags from the current grid; with nothing new to link, the state finishes
		// immediately.
		if (!IsNewLinksAvailable()) {
			State.fsm.ProcessEvent(Events.AnimationComplete);
			return;
		}

		LinkableItem item = m_item.GetComponent<LinkableItem>();
		GridCell baseCell = item.Cell;

		// These sprite extents pull colour links in from the cell edge so the link sits between
		// the two item centres.
		Vector3 diagonalExtents = PuzzleData.Instance.diagonalLinkPrefab.transform.Find("Link").GetComponent<SpriteRenderer>().sprite.bounds.extents;
		Vector3 directExtents = PuzzleData.Instance.colorLinks[0].bounds.extents;

		// Only the last link created gets the completion hook. Every link uses the same
		// m_tweenTime and starts in this frame, so they all end together.
		LTDescr anim = null;

		// Passed only to symbol links; at the default 0.3 s it is 0.27 s.
		float linkDuration = m_tweenTime * 0.9f;

        // A direction is linked only when it is allowed and no link is already stored there, so
        // existing links are never duplicated.
        bool upLeftSymbol = (m_isUpLeftSymbolLink && item.UpLeftSymbolLink == null);
        bool upLeftColor = (m_isUpLeftColorLink && item.UpLeftColorLink == null);
        bool upRightSymbol = (m_isUpRightSymbolLink && item.UpRightSymbolLink == null);
        bool upRightColor = (m_isUpRightColorLink && item.UpRightColorLink == null);
        bool rightSymbol = (m_isRightSymbolLink && item.RightSymbolLink == null);
        bool rightColor = (m_isRightColorLink && item.RightColorLink == null);
        bool upSymbol = (m_isUpSymbolLink && item.UpSymbolLink == null);
        bool upColor = (m_isUpColorLink && item.UpColorLink == null);

        // Break any mirror poins after linking to them
        if (upLeftSymbol || upLeftColor) {
            BreakMirrors(item, LinkDirection.UpLeft);
        }
        if (upRightSymbol || upRightColor) {
            BreakMirrors(item, LinkDirection.UpRight);
        }
        if (rightSymbol || rightColor) {
            BreakMirrors(item, LinkDirection.Right);
        }
        if (upSymbol || upColor) {
            BreakMirrors(item, LinkDirection.Up);
        }

        // Symbol links are placed at the item's own position and only rotated; colour links
        // further down are offset toward the neighbour.
        if (upLeftSymbol)
        {
			GameObject link = PuzzleData.Instance.symbolLinkDiagonalBackPrefab;

			Vector3 pos = item.transform.position;
			pos.z = link.transform.localPosition.z;
			Quaternion quat = Quaternion.Euler(0, 0, -45);
			GameObject linkGo = (GameObject)Instantiate(link, pos, quat);

			// The neighbour gets the reverse direction with a null link object, so only this item
			// holds the instantiated link GameObject.
			GameObject linkedGo = m_grid[baseCell.Column - 1, baseCell.Row + 1].GetCellItem<LinkableItem>().gameObject;
			item.SetSymbolLink(LinkDirection.UpLeft, linkGo, linkedGo, linkDuration);
			linkedGo.GetComponent<LinkableItem>().SetSymbolLink(LinkDirection.DownRight, null, item.gameObject, linkDuration);

			anim = AnimateLink(linkGo);
		}
		if (upLeftColor)
		{
			GameObject link = PuzzleData.Instance.diagonalLinkPrefab;
			// Offsets by half the cell minus half the diagonal extent. For example, a cell size of
			// 1 with extents.x of 0.2 gives 0.4 along (-1,1), which is (-0.4, 0.4).
			Vector3 posOffset = (new Vector3(-1, 1, 0) * (m_grid.CellSize / 2 - diagonalExtents.x / 2));
			Vector3 pos = item.transform.position + posOffset;
			pos.z = link.transform.localPosition.z;
			Quaternion quat = Quaternion.Euler(0, 0, 135);
			GameObject linkGo = (GameObject)Instantiate(link, pos, quat);

			GameObject linkedGo = m_grid[baseCell.Column - 1, baseCell.Row + 1].GetCellItem<LinkableItem>().gameObject;
            item.SetColorLink(LinkDirection.UpLeft, linkGo, linkedGo);
            linkedGo.GetComponent<LinkableItem>().SetColorLink(LinkDirection.DownRight, null, item.gameObject);

			anim = AnimateLink(linkGo);
		}
		if (upRightSymbol) 
        {
			GameObject link = PuzzleData.Instance.symbolLinkDiagonalPrefab;
			Vector3 pos = item.transform.position;
			pos.z = link.transform.localPosition.z;

			Quaternion quat = Quaternion.Euler(0, 0, 45);
			GameObject linkGo = (GameObject)Instantiate(link, pos, quat);

			GameObject linkedGo = m_grid[baseCell.Column + 1, baseCell.Row + 1].GetCellItem<LinkableItem>().gameObject;
			item.SetSymbolLink(LinkDirection.UpRight, linkGo, linkedGo, linkDuration);
			linkedGo.GetComponent<LinkableItem>().SetSymbolLink(LinkDirection.DownLeft, null, item.gameObject, linkDuration);

			anim = AnimateLink(linkGo);
		}
		if (upRightColor) 
        {
			GameObject link = PuzzleData.Instance.diagonalLinkPrefab;
			Vector3 posOffset = (new Vector3(1, 1, 0) * (m_grid.CellSize / 2 - diagonalExtents.x / 2));
			Vector3 pos = item.transform.position + posOffset;
			pos.z = link.transform.localPosition.z;

            Quaternion quat = Quaternion.Euler(0, 0, 45);
			GameObject linkGo = (GameObject)Instantiate(link, pos, quat);

			GameObject linkedGo = m_grid[baseCell.Column + 1, baseCell.Row + 1].GetCellItem<LinkableItem>().gameObject;
            item.SetColorLink(LinkDirection.UpRight, linkGo, linkedGo);
            linkedGo.GetComponent<LinkableItem>().SetColorLink(LinkDirection.DownLeft, null, item.gameObject);

			anim = AnimateLink(linkGo);
		}
        if (rightSymbol)
        {
			GameObject link = PuzzleData.Instance.symbolLinkHorizontalPrefab;
			Vector3 pos = item.transform.position;
			pos.z = link.transform.localPosition.z;

			GameObject linkGo = (GameObject)Instantiate(link, pos, Quaternion.identity);
			GameObject linkedGo = m_grid[baseCell.Column + 1, baseCell.Row].GetCellItem<LinkableItem>().gameObject;
			item.SetSymbolLink(LinkDirection.Right, linkGo, linkedGo, linkDuration);
			linkedGo.GetComponent<LinkableItem>().SetSymbolLink(LinkDirection.Left, null, item.gameObject, linkDuration);

			anim = AnimateLink(linkGo);
		} 
        if (rightColor)
        {
			GameObject link = PuzzleData.Instance.directLinkPrefab;
			// Direct links subtract the full extent; for example, a cell size of 1 with extents.x
			// of 0.3 shifts the link 0.2 to the right.
			Vector3 posOffset = (m_grid.CellSize * 0.5f - directExtents.x) * Vector3.right;
			Vector3 pos = item.transform.position + posOffset;
			pos.z = link.transform.localPosition.z;
	
			GameObject linkGo = (GameObject)Instantiate(link, pos, Quaternion.identity);
			GameObject linkedGo = m_grid[baseCell.Column + 1, baseCell.Row].GetCellItem<LinkableItem>().gameObject;
            item.SetColorLink(LinkDirection.Right, linkGo, linkedGo);
            linkedGo.GetComponent<LinkableItem>().SetColorLink(LinkDirection.Left, null, item.gameObject);

			anim = AnimateLink(linkGo);
		}
		if (upSymbol) 
        {
			GameObject link = PuzzleData.Instance.symbolLinkVerticalPrefab;
			Vector3 pos = item.transform.position;
			pos.z = link.transform.localPosition.z;
	
			GameObject linkGo = (GameObject)Instantiate(link, pos, Quaternion.Euler(0, 0, 90));
			GameObject linkedGo = m_grid[baseCell.Column, baseCell.Row + 1].GetCellItem<LinkableItem>().gameObject;
			item.SetSymbolLink(LinkDirection.Up, linkGo, linkedGo, linkDuration);
			linkedGo.GetComponent<LinkableItem>().SetSymbolLink(LinkDirection.Down, null, item.gameObject, linkDuration);

			anim = AnimateLink(linkGo);
		}
		if (upColor) 
        {
			GameObject link = PuzzleData.Instance.directLinkPrefab;
			Vector3 posOffset = (m_grid.CellSize * 0.5f - directExtents.x) * Vector3.up;
			Vector3 pos = item.transform.position + posOffset;
			pos.z = link.transform.localPosition.z;
	
			GameObject linkGo = (GameObject)Instantiate(link, pos, Quaternion.Euler(0, 0, 90));
			GameObject linkedGo = m_grid[baseCell.Column, baseCell.Row + 1].GetCellItem<LinkableItem>().gameObject;
            item.SetColorLink(LinkDirection.Up, linkGo, linkedGo);
            linkedGo.GetComponent<LinkableItem>().SetColorLink(LinkDirection.Down, null, item.gameObject);

            anim = AnimateLink(linkGo);
		}
		// Called once after all links for this item are made, not once per link.
		LevelManager.Instance.HandleItemGotNewLink(item);

        // anim is non-null here, because IsNewLinksAvailable returned true only when at least one
        // of the eight booleans above holds.
        anim.setOnComplete(OnAnimationComplete);
    }

    private void OnAnimationComplete() {
        State.fsm.ProcessEvent(Events.AnimationComplete);
    }

    /// <summary>
    /// Used as an FSM transition condition. It records the attempt for LateUpdate even when no link
    /// results.
    /// </summary>
    public bool IdleToLinkStateCondition(FSM.State from, FSM.State to) {
        m_triedToLinkThisFrame = true;
        return IsNewLinksAvailable();
    }

	/// <summary>
	/// Clears all eight flags and then tests each in-range neighbour. A link needs the matching
	/// symbol or colour ability on this item, a CanSymbolLinkItems or CanColorLinkItems match, and
	/// an idle neighbour. Diagonals are tested only when the level enables DiagonalLinks. Calling
	/// this method can have a side effect: a scissor between diagonal items cancels both flags and
	/// receives HandleLink instead.
	/// </summary>
	public bool IsNewLinksAvailable() {
        LinkableItem item = m_item.GetComponent<LinkableItem>();
        GridCell baseCell = item.Cell;
        if (baseCell == null || m_grid == null) {
			return false;
		}

		var diagonalLinks = LevelManager.Instance.DiagonalLinks;

		m_isRightSymbolLink = m_isUpSymbolLink = m_isUpRightSymbolLink = m_isUpLeftSymbolLink = false;
		m_isRightColorLink = m_isUpColorLink = m_isUpRightColorLink = m_isUpLeftColorLink = false;

        // This row bound guards the up, up-left and up-right checks; each diagonal also checks its
        // own column bound.
        if (baseCell.Row + 1 < m_grid.Height) {
			if (baseCell.Column - 1 >= 0 && diagonalLinks) {
                GridCell cellUpLeft = m_grid[baseCell.Column - 1, baseCell.Row + 1];
                // For up-left the cell between is the left neighbour, while for up-right it is
                // this item's own cell.
                GridCell cellBetween = m_grid[baseCell.Column - 1, baseCell.Row];
                LinkableItem itemUpLeft = cellUpLeft.GetCellItem<LinkableItem>();
                ScissorItem scissor = cellBetween.GetCellItem<ScissorItem>();
                if (itemUpLeft) {
					m_isUpLeftSymbolLink = (item.HasSymbol && LinkableItem.CanSymbolLinkItems(item, itemUpLeft) && itemUpLeft.IsIdle());
					m_isUpLeftColorLink = (item.HasColor && LinkableItem.CanColorLinkItems(item, itemUpLeft) && itemUpLeft.IsIdle());
					if (scissor != null && (m_isUpLeftSymbolLink || m_isUpLeftColorLink)) {
						m_isUpLeftSymbolLink = m_isUpLeftColorLink = false;
						scissor.HandleLink(m_item, itemUpLeft.gameObject);
					}
				}
			}
			if (baseCell.Column + 1 < m_grid.Width && diagonalLinks) {
                GridCell cellUpRight = m_grid[baseCell.Column + 1, baseCell.Row + 1];
                GridCell cellBetween = baseCell;
                LinkableItem itemUpRight = cellUpRight.GetCellItem<LinkableItem>();
				ScissorItem scissor = cellBetween.GetCellItem<ScissorItem>();
				if (itemUpRight) {
					m_isUpRightSymbolLink = (item.HasSymbol && LinkableItem.CanSymbolLinkItems(item, itemUpRight) && itemUpRight.IsIdle());
					m_isUpRightColorLink = (item.HasColor && LinkableItem.CanColorLinkItems(item, itemUpRight) && itemUpRight.IsIdle());
					if (scissor != null && (m_isUpRightSymbolLink || m_isUpRightColorLink)) {
						m_isUpRightSymbolLink = m_isUpRightColorLink = false;
						scissor.HandleLink(m_item, itemUpRight.gameObject);
					}
				}
			}
            GridCell cellUp = m_grid[baseCell.Column, baseCell.Row + 1];
            LinkableItem itemUp = cellUp.GetCellItem<LinkableItem>();
            if (itemUp) {
				m_isUpSymbolLink = (item.HasSymbol && LinkableItem.CanSymbolLinkItems(item, itemUp) && itemUp.IsIdle());
				m_isUpColorLink = (item.HasColor && LinkableItem.CanColorLinkItems(item, itemUp) && itemUp.IsIdle());
			}
		}
        if (baseCell.Column + 1 < m_grid.Width) {
            GridCell cellRight = m_grid[baseCell.Column + 1, baseCell.Row];
            LinkableItem itemRight = cellRight.GetCellItem<LinkableItem>();
            if (itemRight) {
				m_isRightSymbolLink = (item.HasSymbol && LinkableItem.CanSymbolLinkItems(item, itemRight) && itemRight.IsIdle());
				m_isRightColorLink = (item.HasColor && LinkableItem.CanColorLinkItems(item, itemRight) && itemRight.IsIdle());
			}
		}

        // True only if some allowed direction has no stored link yet.
        return ((item.RightSymbolLink == null && m_isRightSymbolLink) ||
                (item.UpRightSymbolLink == null && m_isUpRightSymbolLink) ||
                (item.UpSymbolLink == null && m_isUpSymbolLink) ||
                (item.UpLeftSymbolLink == null && m_isUpLeftSymbolLink) ||
                (item.RightColorLink == null && m_isRightColorLink) ||
                (item.UpRightColorLink == null && m_isUpRightColorLink) ||
                (item.UpColorLink == null && m_isUpColorLink) ||
                (item.UpLeftColorLink == null && m_isUpLeftColorLink));
	}

    /// <summary>
    /// After a link attempt, sends BombTick only if this item's TurnIndex is the current turn and
    /// it has not ticked yet, then marks it ticked, so a turn produces at most one tick per item.
    /// </summary>
    void LateUpdate()
    {
        if (m_triedToLinkThisFrame) {
            m_triedToLinkThisFrame = false;
            var csParams = m_item.GetComponent<ItemStateParams>();
            if (csParams != null && csParams.TurnIndex == LevelManager.Instance.TurnIndex && !csParams.IsBombTicked) {
                EventManager.SendSimpleEvent(Events.BombTick);
                csParams.IsBombTicked = true;
            }
        }
    }
}
