/*
 * Clones decoration objects onto an item when it is dropped into a group, picking them by group
 * size and by the item's color and symbol. Start indexes the children of the "Colors" and
 * "Symbols" objects into two maps keyed by tier and index. It then subscribes to
 * OnDroppedItemInGroup on the LevelManager's ModifiedItemGroupsProcessor, so that component must
 * exist by then. Each drop resolves a tier from the group length, clones the matching templates,
 * and either parents the clones to the item or destroys them.
 */
using UnityEngine;
using System.Collections.Generic;

public class ItemDecorator : MonoBehaviour
{
    private const int GROUPS = 4;

    public static ItemDecorator Instance{get; private set;}

    [SerializeField] private bool m_debug;
    [SerializeField] private List<int> m_limits = new List<int>();

    private Dictionary<int, Transform> m_colorMap = new Dictionary<int, Transform>();
    private Dictionary<int, Transform> m_symbolMap = new Dictionary<int, Transform>();

    private void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Packs tier and index into one int, e.g. tier 2, index 5 gives 205; indexes of 100 or more
    /// would collide with the next tier.
    /// </summary>
    private int GetKey(int groupIndex, int colorOrSymbolIndex)
    {
        return groupIndex * 100 + colorOrSymbolIndex;
    }

    private void Start()
    {
        Transform colors = transform.Find("Colors");
        for(int i = 0; i < colors.childCount; i++)
        {
            Transform origin = colors.GetChild(i);

            // Children are interleaved by tier, so child i belongs to tier i % 4 with index i / 4,
            // e.g. child 9 gives tier 1, index 2, key 102.
            int groupIndex = i % GROUPS;
            int colorIndex = Mathf.FloorToInt(i / (float)GROUPS);

            int key = GetKey(groupIndex, colorIndex);
            m_colorMap.Add(key, origin);
        }
            
        Transform symbols = transform.Find("Symbols");
        for(int i = 0; i < symbols.childCount; i++)
        {
            Transform origin = symbols.GetChild(i);

            int groupIndex = i % GROUPS;
            int symbolIndex = Mathf.FloorToInt(i / (float)GROUPS);

            int key = GetKey(groupIndex, symbolIndex);
            m_symbolMap.Add(key, origin);
        }

        ModifiedItemGroupsProcessor itemGroupsProcessor = LevelManager.Instance.GetComponent<ModifiedItemGroupsProcessor>();
        itemGroupsProcessor.OnDroppedItemInGroup += OnDroppedItemInGroup;
    }

    private void OnDroppedItemInGroup(int cellIndex, int groupLength)
    {
        // Cells whose item is not a LinkableItem get no decoration.
        LinkableItem item = LevelManager.Instance.Grid[cellIndex].GetCellItem<LinkableItem>();

        if(item != null)
        {
            LinkableItem linkable = item;

            DecoTuple decorations = Instance.GetDecoration(groupLength, linkable.ColorIndex, linkable.SymbolIndex);

            if(decorations != null)
            {
                // A clone is attached only when the item has that feature and links for it;
                // otherwise it is destroyed so no loose copy stays in the scene.
                if(item.HasColor && item.HasColorLinks() && decorations.m_colorObject != null)
                {
                    GameObject holder = decorations.m_colorObject;
                    holder.transform.parent = item.transform;
                    holder.transform.position = item.transform.position;

                    item.DecorationTransformColor = holder.transform;
                }
                else if(decorations.m_colorObject != null)
                {
                    Destroy(decorations.m_colorObject);
                }

                if(item.HasSymbol && item.HasSymbolLinks() && decorations.m_symbolObject != null)
                {
                    GameObject holder = decorations.m_symbolObject;
                    holder.transform.parent = item.transform;
                    holder.transform.position = item.transform.position;

                    item.DecorationTransformSymbol = holder.transform;
                }
                else if(decorations.m_symbolObject != null)
                {
                    Destroy(decorations.m_symbolObject);
                }
            }
        }
    }

    /// <summary>
    /// In debug mode the raw group length is the tier. Otherwise it scans the thresholds from last
    /// to first and returns the highest index whose limit is at most the length, e.g. limits
    /// [3,5,8] with length 6 give 1. A length under every limit gives -1.
    /// </summary>
    private int GetGroupIndex(int group)
    {
        if(m_debug)
        {
            return group;
        }

        for(int i = m_limits.Count - 1; i >= 0; i--)
        {
            if(group >= m_limits[i])
            {
                return i;
            }
        }

        return -1;
    }

    public class DecoTuple
    {
        public GameObject m_colorObject;
        public GameObject m_symbolObject;
    }

    private DecoTuple GetDecoration(int group, int colorIndex, int symbolIndex)
    {
        int groupIndex = GetGroupIndex(group);
        // No tier means no decorations at all, and the caller checks for null.
        if(groupIndex < 0)
        {
            return null;
        }
            
        DecoTuple pairs = new DecoTuple();

        // A negative index means the item has no color, so that slot stays null.
        if(colorIndex >= 0)
        {
            int key = GetKey(groupIndex, colorIndex);

            if(m_colorMap.ContainsKey(key))
            {
                // The template is cloned, so the child kept in the map can be reused for later
                // drops.
                pairs.m_colorObject = Instantiate(m_colorMap[key].gameObject) as GameObject;
            }
        }

        if(symbolIndex >= 0)
        {
            int key = GetKey(groupIndex, symbolIndex);

            if(m_symbolMap.ContainsKey(key))
            {
                pairs.m_symbolObject = Instantiate(m_symbolMap[key].gameObject) as GameObject;
            }
        }

        return pairs;
    }
}
