using UnityEngine;

/// <summary>
/// One pivot of the ingame chain: follows the slot target the chain gives it, carries at most one
/// item as a child, and shows or breaks the link sprites under it.
/// </summary>
public class ChainIngameFollower : MonoBehaviour {

    [SerializeField] private float m_speed = 8.0f;

    private Transform m_target;
    private bool m_inCenter;
    private GameObject m_item;
    // Cached at Awake: a broken link leaves this pivot, and ShowLink must still reach it.
    private ChainIngameLink[] m_links;
    private ChainLink[] m_physicsLinks;

    void Awake()
    {
        m_links = GetComponentsInChildren<ChainIngameLink>(true);
        m_physicsLinks = GetComponentsInChildren<ChainLink>(true);
    }

    void Update()
    {
        if (m_target != null)
        {
            // Moves at m_speed units per second and stops exactly on the target.
            float distance = Vector3.Distance(transform.position, m_target.position);
            if (distance > 0f)
                transform.position = Vector3.Lerp(transform.position, m_target.position, m_speed * Time.deltaTime / distance);
        }
    }

    /// <summary>
    /// Gives the pivot the slot it eases to; the centre slot is where the active item hangs.
    /// </summary>
    public void SetTarget(Transform target, bool inCenter)
    {
        m_target = target;
        m_inCenter = inCenter;
    }

    /// <summary>
    /// Jumps to the target at once.
    /// </summary>
    public void Snap()
    {
        transform.position = m_target.position;
    }

    public bool IsReady()
    {
        return m_target == null || (transform.position - m_target.position).sqrMagnitude < 0.0001f;
    }

    public bool IsInChainCenter()
    {
        return m_inCenter;
    }

    public GameObject GetItem()
    {
        return m_item;
    }

    public void SetItem(GameObject item)
    {
        m_item = item;
    }

    public void BreakLink()
    {
        for (int i = 0; i < m_links.Length; i++)
            m_links[i].BreakLink();
        for (int i = 0; i < m_physicsLinks.Length; i++)
            m_physicsLinks[i].BreakLink();
    }

    public void ShowLink()
    {
        for (int i = 0; i < m_links.Length; i++)
            m_links[i].ShowLink();
        for (int i = 0; i < m_physicsLinks.Length; i++)
            m_physicsLinks[i].ShowLink();
    }

    public void ResetLink()
    {
        for (int i = 0; i < m_links.Length; i++)
            m_links[i].ResetLink();
        for (int i = 0; i < m_physicsLinks.Length; i++)
            m_physicsLinks[i].ResetLink();
    }
}
