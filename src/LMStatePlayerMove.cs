/*
 * Runs the player's drag-and-drop turn. Each frame, OnUpdate turns mouse input, or a one-shot
 * simulated drop, into press, hold and release steps. A press over the grid area takes an item
 * from the turn queue. Holding moves the item toward the pointer, limited by
 * AdjustMovingItemPosition and EnsureBounds, while a column marker follows the nearest column.
 * Releasing drops the item into that column's top open row, or hands it back to the queue, and a
 * successful drop stamps the item with the current turn and move indexes before sending
 * ItemDropped to the item and then to the state machine. Separately, a right-click sends
 * ItemDestroy to an item, and a timer plays a glow wave over the board at intervals.
 */
using UnityEngine;

public class LMStatePlayerMove : StateBehaviour
{
    [SerializeField]
    private SelectedColumn m_selectedColumn;
    [SerializeField]
    private GameObject m_newItemMarkPrefab;
    [SerializeField]
    private ColumnFull m_columnFullEffect;
    [SerializeField]
    private float m_idleGlowTimeout = 4.0f;    // sec

    /// <summary>
    /// Item being dragged, or null. It is set on press and cleared on release, and OnExit destroys
    /// it if a drag is still going when the state ends.
    /// </summary>
    private GameObject m_currentItem;
    private LevelGrid m_grid;
    private TurnQueue m_turnQueue;

    private float m_idleGlowTimer;

    /// <summary>
    /// One-shot request from the keyboard or TestEventDropItem. OnUpdate reads it as a press and a
    /// release in the same frame, so the queue's item is picked up and dropped at once, and the
    /// flag is cleared straight after.
    /// </summary>
    private bool m_testDropItem = false;
    /// <summary>
    /// Kept in screen space, because OnUpdate treats it exactly like Input.mousePosition.
    /// </summary>
    private Vector3 m_testDropItemPosition;

    /// <summary>
    /// World-space region that limits where presses and releases count. A rect with zero or
    /// negative area means there is no limit.
    /// </summary>
    private Rect m_allowedInputRect;
    public Rect AllowedInputRect { get { return m_allowedInputRect; } }

    /// <summary>
    /// World height kept free below the top edge of the view; GetInputTopLimit subtracts it.
    /// </summary>
    [SerializeField]
    private float m_hudTop = 1.0f;    // world units

    private void Start()
    {
        m_grid = LevelManager.Instance.Grid;
        m_turnQueue = LevelManager.Instance.TurnQueue;

        EventManager.Connect<TestEventDropItem>(OnTestDropItem);
    }

    private void OnDestroy()
    {
        EventManager.Disconnect<TestEventDropItem>(OnTestDropItem);
    }

    private Vector3 AdjustMovingItemPosition(Vector3 pos)
    {
        // Lifts the item by up to one cell as the pointer nears the grid top: t is 1 at the grid's
        // top height and 0 at the queue's height. With CellSize 1, Height 8 and the queue at y 10,
        // a pointer at y 9 gives t = 1 - 1/2 = 0.5, so the item rises half a cell; beyond the
        // queue, t clamps to 0.
        float topHeight = m_grid.Height * m_grid.CellSize;
        float botHeight = m_turnQueue.transform.position.y;
        float t = 1.0f - (pos.y - topHeight) / (botHeight - topHeight);
        t = Mathf.Clamp01(t);
        pos.y += m_grid.CellSize * t;
        pos.z = -1.0f;       // See ItemDropParticles.
        // Capped after the lift, so the lift can never push the item into the HUD band.
        float maxY = GetInputTopLimit();
        if (pos.y > maxY)
        {
            pos.y = maxY;
        }
        return pos;
    }

    public void SetAllowedInputRect(Rect worldRect)
    {
        m_allowedInputRect = worldRect;
    }

    private float GetInputTopLimit()
    {
        // Orthographic size is half the view height, so camera y plus that size is the top edge of
        // the view. For example, a camera at 5 with size 6 and m_hudTop 1 gives a limit of 10.
        return LevelCameras.MainCamera.transform.position.y + LevelCameras.MainCamera.orthographicSize - m_hudTop;
    }


    private void OnTestDropItem(TestEventDropItem data)
    {
        // Converted to screen space because OnUpdate turns it back into world space with
        // ScreenToWorldPoint, as it does for mouse input.
        m_testDropItemPosition = LevelCameras.MainCamera.WorldToScreenPoint(data.position);
        m_testDropItem = true;
    }

    private void TestingKeyboardInput()
    {
        if (Input.inputString.Length > 0)
        {
            char ch = Input.inputString[0];

            // Digits '1' to '9' map to columns 0 to 8, so '3' gives column 2. On a narrower grid
            // the column is clamped to the last one.
            if (ch >= '1' && ch <= '9')
            {
                int column = ch - '1';

                m_testDropItem = true;
                m_testDropItemPosition = LevelCameras.MainCamera.WorldToScreenPoint(m_grid.GetCellCenter(Mathf.Clamp(column, 0, m_grid.Width - 1)));
            }
        }
    }

    public override void OnUpdate(FSM.State state)
    {
        // A click over a popup or a HUD collider ends the whole frame here, so none of the later
        // steps run on that frame, including the idle glow timer.
        if (Input.GetMouseButtonDown(0))
        {
            if (PopupManager.IsPointerOverUI())
            {
                return;
            }

            Ray ray = LevelCameras.HudCamera.ScreenPointToRay(Input.mousePosition);
            RaycastHit2D hit = Physics2D.Raycast(ray.origin, ray.direction, 100.0f, LayerMask.GetMask("HUD"));
            if (hit.collider != null)
            {
                return;
            }
        }

        // Release also fires when an item is held but the button is no longer down, so a missed
        // button-up still ends the drag. A test drop sets both press and release.
        bool pressCheck = (Input.GetMouseButtonDown(0) || m_testDropItem);
        bool holdCheck = Input.GetMouseButton(0);
        bool releaseCheck = (Input.GetMouseButtonUp(0) || (m_currentItem != null && !Input.GetMouseButton(0)))
            || m_testDropItem;
        // The test position replaces the mouse for this frame only, because the flag is cleared
        // right away.
        Vector3 inputPos = m_testDropItem ? m_testDropItemPosition : Input.mousePosition;
        m_testDropItem = false;

        if (pressCheck)
        {
            if (!LevelManager.Instance.IsPaused)
            {
                Vector3 worldPos = LevelCameras.MainCamera.ScreenToWorldPoint(inputPos);
                Vector2 testPanelSize = LevelManager.Instance.TestPanelSize;
                // Screen coordinates start at the bottom-left, so this box covers the top-left
                // corner of the screen.
                Rect testPanelBox = new Rect(0.0f, Screen.height - testPanelSize.y, testPanelSize.x, testPanelSize.y);

                bool overTestPanel = (LevelManager.Instance.IsShowTestPanel && testPanelBox.Contains(inputPos));
                float maxY = GetInputTopLimit();
                bool inputAllowed = (m_allowedInputRect.width * m_allowedInputRect.height <= 0.0f
                    || m_allowedInputRect.Contains(worldPos));
                if (!overTestPanel && inputAllowed && worldPos.y < maxY)
                {
                    // An item is taken only if the press is more than half a cell below the
                    // queue's position, or inside its active item area. DequeItem may still return
                    // nothing.
                    if (worldPos.y < m_turnQueue.transform.position.y - m_grid.CellSize * 0.5f || m_turnQueue.IsPointInActiveItemArea(worldPos))
                    {
                        m_currentItem = m_turnQueue.DequeItem(worldPos);
                        if (m_currentItem)
                        {
                            m_currentItem.GetComponent<LinkableItem>().ProcessEvent(Events.DragItem);
                            m_turnQueue.HandleDragItem(m_currentItem);
                            EventManager.SendSimpleEvent(Events.PlayerMoveDragItem);

                            m_selectedColumn.Show();
                            m_columnFullEffect.Hide();
                        }
                    }
                }
            }
        }

        if (holdCheck)
        {
            if (m_currentItem)
            {
                Vector3 newPos = LevelCameras.MainCamera.ScreenToWorldPoint(inputPos);
                newPos = AdjustMovingItemPosition(newPos);
                newPos = EnsureBounds(newPos);
                // Eases toward the target. With Time.deltaTime at 1/60, the item covers 1/6 of the
                // remaining distance each frame.
                m_currentItem.transform.position = Vector3.Lerp(m_currentItem.transform.position, newPos, Time.deltaTime * 10.0f);

                Vector3 columnPos = m_selectedColumn.transform.position;
                columnPos.x = GetClosestColumnX(newPos);
                m_selectedColumn.transform.position = columnPos;

                int closestColumn = GetClosestColumn(newPos);
                int topOpenRow = m_grid.GetTopOpenRow(closestColumn);
                // Marker height is Height minus the top open row, for example 8 - 5 = 3. A full
                // column, where topOpenRow is below 0, gets height 0 and a red back.
                int height = (topOpenRow >= 0) ? (m_grid.Height - topOpenRow) : 0;
                m_selectedColumn.SetHeight(height);
                m_selectedColumn.SetBackColor(topOpenRow >= 0 ? Color.white : Color.red);

                // True only when topOpenRow is negative: Height 8 with -1 gives 9 > 8. So the
                // full-column effect shows only over a full column and fades otherwise.
                if (m_grid.Height - topOpenRow > m_grid.Height)
                {
                    m_columnFullEffect.Show(GetClosestColumnX(newPos));
                }
                else
                {
                    m_columnFullEffect.FadeOut();
                }

                // Moving item up-down slightly.
                if (newPos.y < m_grid.Height * m_grid.CellSize + m_grid.CellSize*0.6f)
                {
                    // The nudge is added after the lerp, and the next frame's lerp pulls the item
                    // back, which gives a small wobble.
                    m_currentItem.transform.position += Vector3.up * Mathf.Sin(Time.time * 2.0f) * 0.01f;
                }
            }
        }

        if (releaseCheck)
        {
            if (m_currentItem)
            {
                GameObject item = m_currentItem;
                // Cleared before any event is sent. OnExit destroys whatever is still held, so
                // this keeps it from destroying this item if the state machine leaves the state
                // during the drop.
                m_currentItem = null;

                Vector3 inputWorld = LevelCameras.MainCamera.ScreenToWorldPoint(inputPos);
                Vector3 worldPos = EnsureBounds(inputWorld);
                worldPos = new Vector3(GetClosestColumnX(worldPos), worldPos.y, 0.0f);
                // The x is already a column center, so dividing by CellSize truncates to that
                // column; with CellSize 1, a center of 3.5 gives column 3.
                int column = (int)(worldPos.x / m_grid.CellSize);
                int topOpenRow = m_grid.GetTopOpenRow(column);

                // Tested against the raw pointer, not the clamped position. A release outside the
                // allowed rect therefore returns the item even when its clamped spot would fit.
                bool inputReleaseAllowed = (m_allowedInputRect.width * m_allowedInputRect.height <= 0.0f
                    || m_allowedInputRect.Contains(inputWorld));

                if (topOpenRow >= 0 && inputReleaseAllowed)
                {
                    item.transform.position = worldPos;
                    LinkableItem linkable = item.GetComponent<LinkableItem>();
                    linkable.SetCell(m_grid[column, topOpenRow]);
                    ItemStateParams isp = linkable.GetComponent<ItemStateParams>();
                    // These indexes let ModifiedItemGroupsProcessor find the most recently dropped
                    // item in a linked group.
                    isp.TurnIndex = LevelManager.Instance.TurnIndex;
                    isp.MoveIndex = LevelManager.Instance.MoveIndex;
                    linkable.ProcessEvent(Events.ItemDropped);
                    AddNewItemMark(linkable);

                    // The item handles its own ItemDropped before the state machine receives the
                    // event.
                    State.fsm.ProcessEvent(Events.ItemDropped);
                    m_turnQueue.HandleDropItem(item);
                     
                    //Fabric Audio
                    if ((LevelManager.Instance.TurnIndex == 0) && (LevelManager.Instance.MoveIndex == 1))
                        Fabric.EventManager.Instance.PostEvent("Play/Game/Item/FirstItem", Fabric.EventAction.PlaySound);
                }
                else
                {
                    m_turnQueue.ReturnItem(item);
                }

                // Sent whether the item landed or went back to the queue.
                EventManager.SendSimpleEvent(Events.PlayerMoveDropItem);
            }
            // Runs on every release, even when no item was held.
            m_columnFullEffect.Hide();
            m_selectedColumn.Hide();
        }

        if (Input.GetMouseButtonUp(1))
        {
            // On right-button release, raycasts through the main camera on all layers and sends
            // ItemDestroy to any LinkableItem it hits.
            Ray ray = LevelCameras.MainCamera.ScreenPointToRay(Input.mousePosition);
            RaycastHit2D hit = Physics2D.Raycast(ray.origin, ray.direction, 100.0f);
            if (hit.collider != null)
            {
                LinkableItem item = hit.collider.GetComponent<LinkableItem>();

                if (item != null)
                {
                    item.ProcessEvent(Events.ItemDestroy);
                }
            }
        }

        // Counts frame time. Each time the total reaches m_idleGlowTimeout (4 s by default), it
        // resets to zero and one glow wave plays.
        m_idleGlowTimer += Time.deltaTime;
        if (m_idleGlowTimer >= m_idleGlowTimeout)
        {
            m_idleGlowTimer = 0.0f;
            ShowIdleGlow();
        }
    }

    private void AddNewItemMark(LinkableItem item)
    {
        // Only items that can link and are not boosters get a mark. The mark is parented to the
        // item, so it moves with it and is destroyed with it.
        if (item.CanLink && !item.IsBooster)
        {
            GameObject itemMark = (GameObject)Instantiate(m_newItemMarkPrefab, item.transform.position, item.transform.rotation);
            itemMark.transform.parent = item.transform;
            itemMark.name = "SmartItemMark";
        }
    }

    public override void OnEnter(FSM.State state)
    {
        EventManager.SendSimpleEvent(Events.LevelPlayerMove);
    }

    public override void OnExit(FSM.State state)
    {
        // A drag still going when the state ends is destroyed, not returned to the queue.
        if (m_currentItem)
        {
            Destroy(m_currentItem);
            m_currentItem = null;
        }

        m_selectedColumn.Hide();
        m_columnFullEffect.Hide();
    }

    private Vector3 EnsureBounds(Vector3 newPos)
    {
        // Keeps the whole item inside the grid's sides and at least half a cell above its top
        // edge; there is no upper limit here. With bounds x 0 to 7 and CellSize 1, x -0.2 becomes
        // 0.5 and x 7.4 becomes 6.5.
        Rect rect = m_grid.GetBounds();
        float halfItemSize = m_grid.CellSize / 2.0f;

        if (newPos.x < rect.xMin + halfItemSize)
        {
            newPos.x = rect.xMin + halfItemSize;
        }

        if (newPos.x > rect.xMax - halfItemSize)
        {
            newPos.x = rect.xMax - halfItemSize;
        }

        if (newPos.y < rect.yMax + halfItemSize)
        {
            newPos.y = rect.yMax + halfItemSize;
        }

        return newPos;
    }

    private int GetClosestColumn(Vector3 worldPos)
    {
        // The cast truncates toward zero, so x -0.5 gives 0 and x 2.9 gives 2. Results outside 0
        // to Width-1 are clamped.
        int column = (int)(worldPos.x / m_grid.CellSize);

        if (column < 0)
        {
            column = 0;
        }
        else if (column >= m_grid.Width)
        {
            column = m_grid.Width - 1;
        }

        return column;
    }

    private float GetClosestColumnX(Vector3 worldPos)
    {
        return m_grid.GetCellCenter(GetClosestColumn(worldPos), 0).x;
    }

    public void ShowIdleGlow()
    {
        // Each flying order starts 0.6 s after the previous one. Within an order, each column
        // holding a cell of that order delays later columns by 0.1 s, so for order 2 the third
        // such column starts at 0.6 + 0.2 = 0.8 s.
        float indexOffset = 0.1f;
        int maxOrder = 0;
        // Holds one order per cell, indexed row * Width + column. Cells whose order falls outside
        // 1 to maxOrder never glow.
        int[] flyingOrder = m_grid.GetFlyingOrder(false, out maxOrder);

        for (int order = 1; order <= maxOrder; ++order)
        {
            float columnOffset = 0.0f;

            for (int column = 0; column < m_grid.Width; ++column)
            {
                bool columnHasItems = false;

                for (int row = 0; row < m_grid.Height; ++row)
                {
                    int cellIndex = row * m_grid.Width + column;
                    
                    if (flyingOrder[cellIndex] == order)
                    {
                        LinkableItem item = m_grid[cellIndex].GetCellItem<LinkableItem>();

                        if (item)
                        {
                            ItemGlowEffect glowEffect = item.GetComponent<ItemGlowEffect>();

                            if (glowEffect)
                            {
                                glowEffect.Show((flyingOrder[cellIndex] - 1) * 0.6f + columnOffset);
                            }
                        }

                        // The column counts toward the offset even when its cell has no item or no
                        // glow effect.
                        columnHasItems = true;
                    }
                }

                if (columnHasItems)
                {
                    columnOffset += indexOffset;
                }
            }
        }
    }
}

/// <summary>
/// Payload for a simulated drop. The position is in world coordinates and is converted to screen
/// space when received.
/// </summary>
public class TestEventDropItem
{
    public Vector3 position;
}
