/*
 * Keeps up to eight diamonds around a grid item, one per link direction, and pays them out when
 * links reach them. Each slot stores its type in serializable data, and its on-screen object sits
 * in a parallel array built in Awake; SetDiamond keeps the two in step. Once awake, the item
 * listens for link-created events. A link leaving its own cell, or a diagonal link from a
 * horizontal neighbour, collects the matching diamonds. Each collected diamond flies to the star
 * bar and adds bonus score. GetData and SetData carry only the type data, and the visuals are
 * rebuilt from it while playing.
 */
using UnityEngine;
using System.Collections.Generic;
using JsonFx.Json;

/// <summary>
/// Payload sent once per collected diamond. It carries the type the slot held just before it was
/// cleared.
/// </summary>
public class TestCollectDiamondEvent
{
    public DiamondType type;
}

public class DiamondsItem : BaseItem
{
    [Header("References")]
    [SerializeField] private GameObject[] m_diamondPrefabs;

    private GameObject[] m_diamonds;
    private LevelGrid m_grid;

    [System.Serializable]
    public class Diamond
    {
        [HideInInspector]
        public string name;
        public DiamondType type;
    }
    /// <summary>
    /// Every lookup indexes this array with (int)LinkDirection, so entry i is the diamond for
    /// direction (LinkDirection)i. The names are inspector labels only, and any type that is not
    /// None counts as a diamond.
    /// </summary>
    public Diamond[] m_diamondsData = new Diamond[8]
    {
        new Diamond() { name = LinkDirection.Right.ToString() },
        new Diamond() { name = LinkDirection.UpRight.ToString() },
        new Diamond() { name = LinkDirection.Up.ToString() },
        new Diamond() { name = LinkDirection.UpLeft.ToString() },
        new Diamond() { name = LinkDirection.Left.ToString() },
        new Diamond() { name = LinkDirection.DownLeft.ToString() },
        new Diamond() { name = LinkDirection.Down.ToString() },
        new Diamond() { name = LinkDirection.DownRight.ToString() }
    };

    public bool HasDiamond(LinkDirection diamondDir)
    {
        return m_diamondsData[(int)diamondDir].type != DiamondType.None;
    }

    public int DiamondsCount()
    { 
        int count = 0;
        for(int i = 0; i < m_diamondsData.Length; ++i)
            if(m_diamondsData[i].type != DiamondType.None)
                count++;
        return count; 
    }

    
    /// <summary>
    /// Counts the slots whose type equals the argument exactly, so passing DiamondType.None returns
    /// the number of empty slots instead.
    /// </summary>
    public int DiamondsCount(DiamondType type)
    { 
        int count = 0;
        for(int i = 0; i < m_diamondsData.Length; ++i)
            if (m_diamondsData[i].type == type)
                ++count;
        return count; 
    }

    /// <summary>
    /// The grid is fetched before UpdateDiamonds because diamond positions depend on its CellSize.
    /// The object array is sized to the data array so that both share direction indices.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        m_grid = LevelManager.Instance.Grid;

        // create containers
        m_diamonds = new GameObject[m_diamondsData.Length];

        UpdateDiamonds();

        EventManager.Connect<LinkCreatedEvent>(OnLinkCreated);
    }

    private void UpdateDiamonds()
    {
        for (int i = 0; i < m_diamondsData.Length; ++i)
        {
            SetDiamond((LinkDirection)i, m_diamondsData[i].type);
        }
    }

    /// <summary>
    /// Creates a diamond object only when the slot has none yet, using the prefab at index
    /// (int)diamondType; None destroys the slot's object. The type data is written in both
    /// branches.
    /// </summary>
    public void SetDiamond(LinkDirection dir, DiamondType diamondType, bool isTesting = false)
    {
        if (diamondType != DiamondType.None)
        {
            if (m_diamonds[(int)dir] == null)
            {
                GameObject diamondPrefab = m_diamondPrefabs[(int)diamondType];
                GameObject newDiamond = (GameObject)Instantiate(diamondPrefab);
                newDiamond.name = dir.ToString();
                newDiamond.transform.parent = transform;
                // Places the diamond half a cell from the item's centre along the direction
                // vector; for example, a CellSize of 2 gives an offset of the direction vector
                // times 1.
                newDiamond.transform.localPosition = LevelGrid.LinkDirectionToVector(dir) * m_grid.CellSize * 0.5f;
                // Test diamonds are pushed to z -3 and tinted yellow so they stand apart; normal
                // ones take the prefab's own z.
                newDiamond.transform.localPosition += Vector3.forward * (isTesting ? -3.0f : diamondPrefab.transform.localPosition.z);
                newDiamond.transform.localRotation = Quaternion.identity;
                newDiamond.SetActive(true);
                m_diamonds[(int)dir] = newDiamond;

                if (isTesting)
                {
                    newDiamond.GetComponent<SpriteRenderer>().color = Color.yellow;
                }
            }
        }
        else
        {
            Destroy(m_diamonds[(int)dir]);
            m_diamonds[(int)dir] = null;
        }

        m_diamondsData[(int)dir].type = diamondType;
    }

    public override void OnDestroy()
    {
        EventManager.Disconnect<LinkCreatedEvent>(OnLinkCreated);

        base.OnDestroy();
    }

    /// <summary>
    /// Two cases are handled. In the first, the link starts from this cell, and each direction with
    /// both a diamond and a link on the linking item is collected. In the second, the link starts
    /// from a left or right neighbour in the same row, and its diagonals reach this item's side
    /// diagonals.
    /// </summary>
    private void OnLinkCreated(LinkCreatedEvent data)
    {
        LinkableItem item = data.Item;

        if (item.Cell == Cell) // link from me
        {
            for (int i = 0; i < 8; ++i)
            {
                if (HasDiamond((LinkDirection)i) && item.HasLinkInDirection((LinkDirection)i))
                {
                    Collect((LinkDirection)i);
                }
            }
        }

        if (Cell != null) // link to me
        {
            // from other left
            if ((Cell.Column > 0) && (item.Cell == m_grid[Cell.Column - 1, Cell.Row]))
            {
                // For example, a left neighbour linking UpRight collects this item's UpLeft
                // diamond, and one linking DownRight collects DownLeft. The right neighbour
                // mirrors this below.
                if (HasDiamond(LinkDirection.UpLeft) && item.HasLinkInDirection(LinkDirection.UpRight))
                {
                    Collect(LinkDirection.UpLeft);
                }
                if (HasDiamond(LinkDirection.DownLeft) && item.HasLinkInDirection(LinkDirection.DownRight))
                {
                    Collect(LinkDirection.DownLeft);
                }
            }

            // from other right
            if ((Cell.Column < m_grid.Width - 1) && (item.Cell == m_grid[Cell.Column + 1, Cell.Row]))
            {
                if (HasDiamond(LinkDirection.UpRight) && item.HasLinkInDirection(LinkDirection.UpLeft))
                {
                    Collect(LinkDirection.UpRight);
                }
                if (HasDiamond(LinkDirection.DownRight) && item.HasLinkInDirection(LinkDirection.DownLeft))
                {
                    Collect(LinkDirection.DownRight);
                }
            }
        }
    }

    private int GetDiamondScore(DiamondType diamondType)
    {
        switch (diamondType)
        {
            case DiamondType.White: return LevelManager.Instance.DiamondScore;
            case DiamondType.FullHand: return LevelManager.Instance.DiamondFullHandScore;
            case DiamondType.SmallFullHand: return LevelManager.Instance.DiamondSmallFullHandScore;
            default: return 0;
        }
    }

    /// <summary>
    /// The slot type is cleared first, so later HasDiamond checks in the same link event see the
    /// slot as empty and cannot collect it twice.
    /// </summary>
    private void Collect(LinkDirection dir)
    {
        DiamondType diamondType = m_diamondsData[(int)dir].type;
        m_diamondsData[(int)dir].type = DiamondType.None;

        EventManager.SendEvent(new TestCollectDiamondEvent() { type = diamondType });

        var diamond = m_diamonds[(int)dir];
        // The score popup shows at once. The score itself is only added when the flight tween
        // finishes, after which the diamond object is destroyed.
        var chainScore = ChainScore.Instantiate(diamond.transform.position);
        chainScore.SetValue(GetDiamondScore(diamondType));
        chainScore.Animate(0.0f);

        Vector3 targetPosition = LevelManager.Instance.Starbar.BurnedDiamondsTargetPosition;
        if (diamondType == DiamondType.SmallFullHand)
        {
            // SmallFullHand diamonds play the small sound; every other type plays the big one.
            Fabric.EventManager.Instance.PostEvent("Play/Game/Diamond/Small/Score");
        }
        else
        {
            Fabric.EventManager.Instance.PostEvent("Play/Game/Diamond/Big/Score");
        }
        GameProgress.Instance.AddCollectedDiamond(1);

        LeanTween.move(diamond, targetPosition, 0.5f).setOnComplete(
                ()=>{
                    Destroy(diamond); 
                    LevelManager.Instance.AddBonusScore(GetDiamondScore(diamondType));
                });
        LeanTween.alpha(diamond, 0.0f, 0.5f).setEase(LeanTweenType.easeInCubic);
    }

    public override void ProcessEvent(Events eventId)
    {
    }

    public override bool IsIdle()
    {
        return true;
    }

    public override Dictionary<string, object> GetData()
    {
        var data = new Dictionary<string, object>();

        data.Add("DiamondsData", m_diamondsData);

        return data;
    }

    public override void SetData(Dictionary<string, object> data)
    {
        // Replaces the whole data array with the coerced JSON value. Objects are refreshed only in
        // play mode, since m_diamonds and m_grid exist only after Awake.
        m_diamondsData = JsonReader.CoerceType<Diamond[]>(data["DiamondsData"]);

        if (Application.isPlaying)
        {
            UpdateDiamonds();
        }
    }
}
