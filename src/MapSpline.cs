/*
 * Holds the serialized setup for a map spline: a node prefab and root, the ordered node
 * transforms, a resolution, a level component prefab with its spacing, an item holder and gate
 * distances. Read-only properties expose the resolution, the node list and the item holder's
 * transform.
 */
using System.Collections.Generic;
using UnityEngine;

public class MapSpline : MonoBehaviour
{
    #region Members

    [SerializeField] private GameObject             m_splineNodePrefab  = null;
    [SerializeField] private Transform              m_splineNodesRoot   = null;
    [SerializeField] private List<Transform>        m_splineNodes       = null;
    [SerializeField] private int                    m_splineResolution  = 0;
    [SerializeField] private GameObject             m_levelComponent    = null;
    [SerializeField] private float                  m_componentDistance = 1f;
    [SerializeField] private GameObject             m_itemHolder        = null;
    public List<int>                                m_gateDistances     = new List<int>();
    #endregion

    #region Properties

    public int              SplineSlices { get { return m_splineResolution; } }
    public List<Transform>  Nodes        { get { return m_splineNodes;     } }
    /// <summary>
    /// Reading this throws if no item holder is assigned in the Inspector.
    /// </summary>
    public Transform        ItemsRoot    { get { return m_itemHolder.transform; } }

    #endregion
}
