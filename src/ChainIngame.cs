using UnityEngine;

/// <summary>
/// The chain the turn queue items hang on. Pivots (ChainIngameFollower) sit on slot markers along
/// the chain, slot 0 being the centre where the active item hangs; moving the chain shifts every
/// pivot one slot, and the pivot pushed off one end comes back, empty, at the other.
/// </summary>
public class ChainIngame : MonoBehaviour {

    [SerializeField] private ChainIngameFollower[] m_pivots = new ChainIngameFollower[0];
    [SerializeField] private Transform[] m_slots = new Transform[0];
    [SerializeField] private ChainJoint[] m_joints = new ChainJoint[0];
    [SerializeField] private ChainUV[] m_chainUVs = new ChainUV[0];
    [SerializeField] private float m_scrollTime = 0.4f;
    [Header("Wobble")]
    [SerializeField] private float m_wobbleAngle = 1.0f;
    [SerializeField] private float m_wobbleFrequency = 2.0f;
    [SerializeField] private float m_wobbleDamping = 3.0f;

    // Pivot i sits at slot (i - m_offset) modulo the slot count.
    private int m_offset;
    private bool m_scrolling;
    private bool m_scrollRight = true;
    private float m_scrollTimeLeft;
    private float m_wobble;
    private float m_wobbleTime;
    private ChainIngameManager m_movedListener;

    void Update()
    {
        if (m_scrolling)
        {
            m_scrollTimeLeft -= Time.deltaTime;
            if (m_scrollTimeLeft <= 0 && ChainReady())
            {
                m_scrolling = false;
                for (int i = 0; i < m_chainUVs.Length; i++)
                    m_chainUVs[i].ScrollUV(false, m_scrollRight);
            }
        }

        if (m_wobble != 0)
        {
            m_wobbleTime += Time.deltaTime;
            float amplitude = m_wobble * Mathf.Exp(-m_wobbleDamping * m_wobbleTime);
            if (Mathf.Abs(amplitude) < 0.01f)
            {
                amplitude = 0;
                m_wobble = 0;
            }
            SetPivotsAngle(amplitude * Mathf.Sin(2 * Mathf.PI * m_wobbleFrequency * m_wobbleTime));
        }

        if (m_movedListener != null && ChainReady())
        {
            ChainIngameManager listener = m_movedListener;
            m_movedListener = null;
            listener.ChainMoved();
        }
    }

    public void InitJoints()
    {
        for (int i = 0; i < m_joints.Length; i++)
            m_joints[i].Init();
    }

    /// <summary>
    /// Sends every pivot towards its slot; they ease there on the following frames.
    /// </summary>
    public void MoveChain()
    {
        ApplyTargets(-1);
    }

    public void ScrollChain()
    {
        StartScroll(m_scrollRight);
    }

    /// <summary>
    /// Empties every pivot and puts its links back in their rest state.
    /// </summary>
    public void ResetItems()
    {
        m_wobble = 0;
        SetPivotsAngle(0);
        for (int i = 0; i < m_pivots.Length; i++)
        {
            m_pivots[i].SetItem(null);
            m_pivots[i].ResetLink();
        }
    }

    /// <summary>
    /// Pivot i goes back to slot i; a pending move callback is dropped.
    /// </summary>
    public void ResetChainItemPivotPositionTargets()
    {
        m_offset = 0;
        m_movedListener = null;
        ApplyTargets(-1);
    }

    /// <summary>
    /// Puts every pivot on its slot at once.
    /// </summary>
    public void InitItemPivots()
    {
        for (int i = 0; i < m_pivots.Length; i++)
            m_pivots[i].Snap();
    }

    /// <summary>
    /// The queue burned: every pivot holding an item drops it and breaks its link.
    /// </summary>
    public void BreakLinks()
    {
        for (int i = 0; i < m_pivots.Length; i++)
        {
            if (m_pivots[i].GetItem() != null)
            {
                m_pivots[i].SetItem(null);
                m_pivots[i].BreakLink();
            }
        }
    }

    public void AddItemToChain(int index, GameObject item)
    {
        AttachItem(PivotAtSlot(index), item);
    }

    /// <summary>
    /// Steps the chain back one slot so that the centre pivot is free for the extra item.
    /// </summary>
    public void PrepareAddExtraItemToChain()
    {
        MoveItemsLeft();
    }

    /// <summary>
    /// Hangs the item on the centre pivot; the manager is told ChainMoved once the chain stands.
    /// </summary>
    public void AddExtraItemToChain(GameObject item, ChainIngameManager manager = null)
    {
        AttachItem(PivotAtSlot(0), item);
        if (manager != null)
            m_movedListener = manager;
    }

    /// <summary>
    /// Takes the item off the centre pivot and breaks its link; null if the centre is empty.
    /// </summary>
    public GameObject RemoveItem()
    {
        ChainIngameFollower pivot = PivotAtSlot(0);
        GameObject item = pivot.GetItem();
        if (item != null)
        {
            pivot.SetItem(null);
            pivot.BreakLink();
        }
        return item;
    }

    public void ReturnItem(GameObject item, ChainIngameManager manager)
    {
        AttachItem(PivotAtSlot(0), item);
        manager.ItemReturnedToChain();
    }

    public void MoveNext(ChainIngameManager manager)
    {
        MoveItemsRight();
        m_movedListener = manager;
    }

    /// <summary>
    /// Advances the chain one slot: the next item moves into the centre.
    /// </summary>
    public void MoveItems()
    {
        MoveItemsRight();
    }

    public void MoveItemsLeft()
    {
        Shift(-1);
    }

    public void MoveItemsRight()
    {
        Shift(1);
    }

    /// <summary>
    /// Swings the pivots by wobble * m_wobbleAngle degrees, dying away over time.
    /// </summary>
    public void Move(float wobble)
    {
        m_wobble = wobble * m_wobbleAngle;
        m_wobbleTime = 0;
    }

    /// <summary>
    /// True when every pivot stands on its slot.
    /// </summary>
    public bool ChainReady()
    {
        for (int i = 0; i < m_pivots.Length; i++)
        {
            if (!m_pivots[i].IsReady())
                return false;
        }
        return true;
    }

    int SlotOf(int pivotIndex)
    {
        int n = m_slots.Length;
        return ((pivotIndex - m_offset) % n + n) % n;
    }

    ChainIngameFollower PivotAtSlot(int slot)
    {
        for (int i = 0; i < m_pivots.Length; i++)
        {
            if (SlotOf(i) == slot)
                return m_pivots[i];
        }
        return null;
    }

    void Shift(int step)
    {
        // TurnQueue takes the centre item even while the manager's lock keeps it from RemoveItem;
        // a pivot whose item hangs elsewhere now lets it go as the chain moves on.
        for (int i = 0; i < m_pivots.Length; i++)
        {
            GameObject item = m_pivots[i].GetItem();
            if (item != null && item.transform.parent != m_pivots[i].transform)
            {
                m_pivots[i].SetItem(null);
                m_pivots[i].BreakLink();
            }
        }
        m_offset += step;
        // The pivot that wraps from one end to the other jumps there instead of crossing the chain.
        ApplyTargets(step > 0 ? m_slots.Length - 1 : 0);
        StartScroll(step > 0);
    }

    void ApplyTargets(int snapSlot)
    {
        for (int i = 0; i < m_pivots.Length; i++)
        {
            int slot = SlotOf(i);
            m_pivots[i].SetTarget(m_slots[slot], slot == 0);
            if (slot == snapSlot)
                m_pivots[i].Snap();
        }
    }

    void StartScroll(bool toRight)
    {
        m_scrollRight = toRight;
        m_scrolling = true;
        m_scrollTimeLeft = m_scrollTime;
        for (int i = 0; i < m_chainUVs.Length; i++)
            m_chainUVs[i].ScrollUV(true, toRight);
    }

    void AttachItem(ChainIngameFollower pivot, GameObject item)
    {
        item.transform.parent = pivot.transform;
        pivot.SetItem(item);
        pivot.ShowLink();
        ChainItemNew dragHandler = item.GetComponent<ChainItemNew>();
        if (dragHandler != null)
            dragHandler.SetParent();
    }

    void SetPivotsAngle(float angle)
    {
        for (int i = 0; i < m_pivots.Length; i++)
            m_pivots[i].transform.localEulerAngles = new Vector3(0, 0, angle);
    }
}
