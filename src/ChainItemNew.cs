/*
 * Lets the player drag an item off the chain with the mouse. A press on an item whose follower is
 * ready and at the chain centre breaks that follower's link, clears its item and detaches the
 * item; dragging then moves it under the cursor. A release above the follower puts the item back
 * in its recorded local pose and restores the link. A release at or below it turns on physics and
 * tells the chain to move its items. m_parent, captured in Awake or by SetParent, is the follower
 * that every check refers to.
 */
using UnityEngine;

public class ChainItemNew : MonoBehaviour {

    [SerializeField] private ChainIngameManager m_cim;
    [SerializeField] private ChainIngame m_chainIngame;

    Transform m_parent;
    Vector3 m_localPosInParent;
    Vector3 m_localRotInParent;

    /// <summary>
    /// Set when an item is pulled off; drag and release act only while it is true.
    /// </summary>
    bool m_linkBroken;
    private Vector3 m_offset;
    private Vector3 m_curPosition;
    private Vector3 m_screenPoint;

    void Awake()
    {
        m_parent = gameObject.transform.parent;
        m_localPosInParent = gameObject.transform.localPosition;
        m_localRotInParent = gameObject.transform.localEulerAngles;
    }

    void OnMouseDown()
    {
        if (m_chainIngame.ChainReady() && m_parent.GetComponent<ChainIngameFollower>().IsReady() &&
            m_parent.GetComponent<ChainIngameFollower>().IsInChainCenter())
        {
            // The screen depth of the world origin is reused for every mouse conversion, so the
            // drag stays in that depth plane.
            m_screenPoint = Camera.main.WorldToScreenPoint(Vector3.zero);
            m_offset = -Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, m_screenPoint.z));
            BreakLink();
            m_parent.GetComponent<ChainIngameFollower>().SetItem(null);

            gameObject.transform.parent = null;

            m_linkBroken = true;
            // The amount passed to the chain is 6.23 minus the absolute world y of the press;
            // pressing at y = 2.0 moves it by 4.23.
            m_chainIngame.Move(6.23f - Mathf.Abs(m_offset.y));
        }
    }

    void OnMouseUp()
    {
        if (m_parent.GetComponent<ChainIngameFollower>().IsReady() &&
            m_parent.GetComponent<ChainIngameFollower>().IsInChainCenter() && m_linkBroken)
        {
            // Compares world heights: only a drop above the follower's pivot puts the item back.
            if(gameObject.transform.position.y > m_parent.position.y)
            {
                gameObject.transform.parent = m_parent;
                gameObject.transform.localPosition = m_localPosInParent;
                gameObject.transform.localEulerAngles = m_localRotInParent;
                m_linkBroken = false;
            
                m_parent.GetComponent<ChainIngameFollower>().SetItem(gameObject);
                // transform.parent is m_parent again here, so this restores that same follower's
                // link.
                transform.parent.GetComponent<ChainIngameFollower>().ShowLink();
            }
            else
            {
                // Going non-kinematic hands the item to 2D physics, and the chain then shifts its
                // remaining items.
                gameObject.rigidbody2D.isKinematic = false;
                m_chainIngame.MoveItems();
            }
        }
    }

    void OnMouseDrag()
    {
        if (m_parent.GetComponent<ChainIngameFollower>().IsReady() && 
            m_parent.GetComponent<ChainIngameFollower>().IsInChainCenter() && m_linkBroken)
        {
            Vector3 curScreenPoint = new Vector3(Input.mousePosition.x, Input.mousePosition.y, m_screenPoint.z);
            Vector3 curPosition = Camera.main.ScreenToWorldPoint(curScreenPoint);
            // Keeps the item's own z, so only x and y follow the cursor.
            gameObject.transform.position = new Vector3(curPosition.x, curPosition.y, gameObject.transform.position.z);  
        }
    }

    /// <summary>
    /// Needs calling after the item is reparented to another follower, since every mouse check uses
    /// m_parent.
    /// </summary>
    public void SetParent()
    {
        m_parent = gameObject.transform.parent.transform;
    }

    void BreakLink()
    {
        transform.parent.GetComponent<ChainIngameFollower>().BreakLink();
    }
}
