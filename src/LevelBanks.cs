/*
 * Keeps a row of column banks, child objects carrying a ColumnBank, just above the top of a
 * LevelGrid with one cell per column. Banks are built in one of two ways: as defaults from the
 * first prefab, one per grid column, or from saved data in SetData, which matches each entry to a
 * prefab by its data key. Both paths end in SetupPosition, which lays out the children by column.
 * A level reset re-runs the layout, and a level complete makes each bank collect with staggered
 * delays. Editor gizmos redraw the row outline and re-layout when the grid size changes.
 */
using System.Collections.Generic;
using UnityEngine;

public class LevelBanks : MonoBehaviour, IDictionarySerializable
{
    [Header("References")]
    [SerializeField]
    private LevelGrid m_grid;
    [SerializeField]
    private ColumnBank[] m_bankPrefabs;

    /// <summary>
    /// Grid width and height seen at the last gizmo draw, so OnDrawGizmos re-lays out only when the
    /// size changes. It starts at zero, so the first draw with a non-empty grid always lays out.
    /// </summary>
    private Vector2 m_lastGridSize;

    public LevelGrid Grid
    {
        get { return m_grid; }
    }

    public ColumnBank[] BankPrefabs
    {
        get { return m_bankPrefabs; }
    }

    private void Start()
    {
        SetupPosition();
        EventManager.Connect(Events.LevelReset, OnLevelReset);
        EventManager.Connect(Events.LevelComplete, OnLevelComplete);

        // Does nothing if children already exist, so banks that are already in place are kept.
        CreateDefaultBanks();
    }

    void OnDestroy()
    {
        EventManager.Disconnect(Events.LevelReset, OnLevelReset);
        EventManager.Disconnect(Events.LevelComplete, OnLevelComplete);
    }

    void OnLevelReset()
    {
        SetupPosition();
    }

    void OnLevelComplete()
    {
        // The delay grows by half a second per child in transform order: the first bank collects
        // at 0 s and the third at 1.0 s.
        int index = 0;
        float delayStep = 0.5f;
        foreach (Transform child in transform)
        {
            ColumnBank c = child.GetComponent<ColumnBank>();
            c.Collect(index * delayStep);
            index++;
        }
    }

    /// <summary>
    /// Runs only in play mode and only when the level manager reports banks in all levels. Without
    /// force it returns once any child exists. With force (used by SetData on null data) it
    /// destroys the current banks and rebuilds them.
    /// </summary>
    void CreateDefaultBanks(bool force = false)
    {
        if (Application.isPlaying)
        {
            if (LevelManager.Instance.IsBanksInAllLevels)
            {
                if (transform.childCount == 0 || force)
                {
                    var banks = transform.GetComponentsInChildren<ColumnBank>();
                    // DestroyImmediate removes the old banks at once, so SetupPosition's
                    // childCount later in the same frame sees only the new ones.
                    foreach (var bank in banks)
                        DestroyImmediate(bank.gameObject);
                    for (int col = 0; col < m_grid.Width; col++)
                    {
                        var go = m_bankPrefabs[0].gameObject;
                        ColumnBank bank = ((GameObject)GameObject.Instantiate(go, transform.position, transform.rotation)).GetComponent<ColumnBank>();
                        bank.transform.parent = transform;
                        // A bank learns its column only from the 'Col' entry, and SetupPosition
                        // and GetBank both rely on the resulting Column.
                        bank.SetData(new Dictionary<string, object>() { { "Col", col } });
                    }
                    SetupPosition();
                }
            }
        }
    }

    /// <summary>
    /// Linear search over the children by Column; returns the first match, or null when no bank
    /// sits in that column.
    /// </summary>
    public ColumnBank GetBank(int col)
    {
        foreach (Transform child in transform)
        {
            ColumnBank bank = child.GetComponent<ColumnBank>();
            if (bank.Column == col)
                return bank;
        }
        return null;
    }

    public void BreakBank(int column)
    {
        ColumnBank bank = GetBank(column);
        if (bank)
        {
            bank.Break();
            // Destroy is deferred to the end of the frame, so until then GetBank can still return
            // this broken bank.
            Destroy(bank.gameObject);
        }
    }

    void SetupPosition()
    {
        if (m_grid)
        {
            // The row's origin is the grid origin raised by Height cells: with Height 8 and
            // CellSize 1 it sits 8 units up.
            transform.position = m_grid.transform.position + m_grid.Height * m_grid.CellSize * Vector3.up;
            var columns = transform.childCount;
            for (int j = 0; j < columns; j++)
            {
                var bankTransform = transform.GetChild(j);
                ColumnBank bank = bankTransform.GetComponent<ColumnBank>();
                // Banks are placed by their Column, not by child order, and centred in their cell:
                // column 2 with CellSize 1 lands at x = 2.5.
                bankTransform.localPosition = Vector3.right * m_grid.CellSize * (0.5f + bank.Column);
            }
        }
    }

    void OnDrawGizmos()
    {
        if (m_grid)
        {
            if (m_lastGridSize.x != m_grid.Width || m_lastGridSize.y != m_grid.Height)
            {
                m_lastGridSize = new Vector2(m_grid.Width, m_grid.Height);
                SetupPosition();
            }

        }

        if (m_grid)
        {
            float _width = m_grid.CellSize * m_grid.Width;
            float _height = m_grid.CellSize;

            Gizmos.color = Color.green;
            // The outline is Width cells wide and one cell tall, drawn as Width + 1 vertical lines
            // and two horizontal lines.
            for (int i = 0; i <= m_grid.Width; i++)
            {
                Vector3 a = transform.position + transform.right * (m_grid.CellSize * i);
                Vector3 b = a + transform.up * _height;
                Gizmos.DrawLine(a, b);
            }

            for (var i = 0; i <= 1; ++i)
            {
                Vector3 a = transform.position + transform.up * (m_grid.CellSize * i);
                Vector3 b = a + transform.right * _width;
                Gizmos.DrawLine(a, b);
            }
        }
    }

    public Dictionary<string, object> GetData()
    {
        var banks = transform.GetComponentsInChildren<ColumnBank>();
        var banksData = new Dictionary<string, object>[banks.Length];
        for (var i = 0; i < banks.Length; ++i)
        {
            // Each entry is a one-key dictionary from a bank's data key to its data, which lets
            // SetData pick the matching prefab on load.
            banksData[i] = new Dictionary<string, object>{
                { banks[i].GetDataKey(), banks[i].GetData() }
            };
        }
        var ret = new Dictionary<string, object>() {
            { "BanksData",  banksData}
        };
        return ret;
    }

    public string GetDataKey()
    {
        return "LevelBanks";
    }

    /// <summary>
    /// Always clears the current banks first. Null data rebuilds the defaults. Otherwise data must
    /// contain 'BanksData', and each saved entry is instantiated from the prefab with the same key
    /// and given its saved data.
    /// </summary>
    public void SetData(Dictionary<string, object> data)
    {
        var banks = transform.GetComponentsInChildren<ColumnBank>();
        foreach (var bank in banks)
            DestroyImmediate(bank.gameObject);
        if (data != null)
        {
            // JsonFx's CoerceType turns the loosely typed value into an array of dictionaries. A
            // null result skips both rebuilding and layout.
            var banksData = JsonFx.Json.JsonReader.CoerceType<Dictionary<string, object>[]>(data["BanksData"]);
            if (banksData != null)
            {
                for (int i = 0; i < banksData.Length; i++)
                {
                    foreach (var bankData in banksData[i].Keys)   // bankData is the data key of a bank prefab
                    {
                        var go = GetColumnBankPrefab(bankData);
                        ColumnBank bank = ((GameObject)GameObject.Instantiate(go, transform.position, transform.rotation)).GetComponent<ColumnBank>();
                        bank.transform.parent = transform;
                        bank.SetData((Dictionary<string, object>)banksData[i][bankData]);
                    }
                }
                SetupPosition();
            }
        }
        else
        {
            CreateDefaultBanks(true);
        }
    }

    /// <summary>
    /// Returns the first prefab whose data key equals dataKey, or null when none does.
    /// </summary>
    GameObject GetColumnBankPrefab(string dataKey) // dataKey is same as GetDataKey
    {
        for (int i = 0; i < m_bankPrefabs.Length; i++)
        {
            if (dataKey.Equals(m_bankPrefabs[i].GetDataKey()))
                return m_bankPrefabs[i].gameObject;
        }
        return null;
    }
}
