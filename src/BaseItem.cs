/*
 * Abstract base for grid items that keeps each item registered with at most one GridCell. On Awake
 * the item looks up its owning cell from its game object and adds itself to it, SetCell moves it
 * from one cell to another, and OnDestroy removes it. Serialized flags expose fixed behaviour
 * options as read-only properties, while the hatchery row and column stay writable. Subclasses
 * supply event handling, the idle check and the dictionary data, and the data key falls back to
 * the runtime type name when none is set.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class BaseItem : MonoBehaviour, IDictionarySerializable
{
    public static readonly string StateNameIdle = "Idle";

    [SerializeField]
    bool m_isCloseCell = true;

    [SerializeField]
    bool m_canFall = true;

    [SerializeField]
    bool m_canLink = true;

    [SerializeField, Tooltip("Can break on hit the roof event")]
    bool m_canBreak = true;

    [SerializeField]
    bool m_isBooster;

    [SerializeField]
    int m_layer = -1;

    [SerializeField]
    int m_hatcheryRow = -1;

    [SerializeField]
    int m_hatcheryColumn = -1;

    [SerializeField]
    string m_dataKey;

    public GridCell Cell { get { return m_cell; } }

    public bool IsCloseCell { get { return m_isCloseCell; } }

    public bool CanFall { get { return m_canFall; } }

    public bool CanLink { get { return m_canLink; } }

    public bool CanBreak { get { return m_canBreak; } }

    public bool IsBooster { get { return m_isBooster; } }
    
    public int Layer { get { return m_layer; } }

    public int HatcheryRow { 
        get {
            return m_hatcheryRow;
        }
        set {
            m_hatcheryRow = value;
        }
    }

    public int HatcheryColumn {
        get {
            return m_hatcheryColumn;
        }
        set {
            m_hatcheryColumn = value;
        }
    }

    /// <summary>
    /// Hatchery rows start at zero, so the default of -1 means the item is not in a hatchery.
    /// </summary>
    public bool IsHatcheryItem { get { return m_hatcheryRow >= 0; } }

    GridCell m_cell;

    protected virtual void Awake() {
        m_cell = GridCell.GetItemCell(gameObject);

        if (m_cell) m_cell.AddItem(gameObject);
    }

    public void SetCell(GridCell cell) {
        // The item leaves its old cell before the new one is assigned, so it is never listed in
        // two cells at once. Passing null only detaches it.
        if (m_cell)m_cell.RemoveItem(gameObject);
        m_cell = cell;
        if (m_cell) m_cell.AddItem(gameObject);
    }

    public virtual void OnDestroy() {
        if (m_cell) {
            m_cell.RemoveItem(gameObject);
            m_cell = null;
        }
    }

    public abstract void ProcessEvent(Events eventId);

    public abstract bool IsIdle();

    public virtual string GetDataKey()
    {
        return string.IsNullOrEmpty(m_dataKey) ? GetType().Name : m_dataKey;
    }

    public abstract Dictionary<string, object> GetData();

    public abstract void SetData(Dictionary<string, object> data);
}
