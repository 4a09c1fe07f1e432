/*
 * Base for grid items that link to neighbours by matching colour, symbol or both. Each item keeps
 * two kinds of per-direction arrays. One holds link objects for four directions, which are
 * parented under the item. The other holds the linked item's GameObject for all eight directions.
 * Links are torn down in pairs through the opposite direction. Creating a link raises a local
 * callback and a global LinkCreatedEvent, and other items such as diamonds react to that event.
 * Colour and symbol indices use -1 for none and below -1 for random, resolved once in Awake.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public abstract class LinkableItem : BaseItem
{
    [SerializeField]
    protected int m_symbolIndex = 0;
    [SerializeField]
    protected int m_colorIndex = 0;

    /// <summary>
    /// Indices as configured before Awake resolves them, so they may still hold a random marker
    /// below -1. SetData writes only these.
    /// </summary>
    protected int m_originalSymbolIndex;
    protected int m_originalColorIndex;

    /// <summary>
    /// Four slots indexed 0 to 3 (Right, UpRight, Up, UpLeft, per the properties below) hold the
    /// link objects this item owns.
    /// </summary>
    protected GameObject[] m_symbolLinks;
    protected GameObject[] m_colorLinks;
    /// <summary>
    /// Eight slots indexed by LinkDirection hold the GameObject of the item linked in that
    /// direction.
    /// </summary>
    protected GameObject[] m_symbolLinked;
    protected GameObject[] m_colorLinked;

    public Action<LinkableItem, bool> OnNewLinkCreated = (item, isColorLink) => { };

    protected LinkableItem()
    {
    }

    public int SymbolIndex 
    { 
        get
        {
            return m_symbolIndex;
        }
    }

    public int ColorIndex 
    { 
        get
        {
            return m_colorIndex;
        }
    }

    public int OriginalSymbolIndex
    {
        get
        {
            return m_originalSymbolIndex;
        }
    }

    public int OriginalColorIndex
    {
        get
        {
            return m_originalColorIndex;
        }
    }

    public bool HasSymbol 
    { 
        get 
        { 
            return m_symbolIndex >= 0; 
        } 
    }

    public bool HasColor 
    { 
        get 
        { 
            return m_colorIndex >= 0; 
        } 
    }

    public GameObject RightSymbolLink
    {
        get
        {
            return m_symbolLinks[0];
        }
    }

    public GameObject UpRightSymbolLink
    {
        get
        {
            return m_symbolLinks[1];
        }
    }

    public GameObject UpSymbolLink
    {
        get
        {
            return m_symbolLinks[2];
        }
    }

    public GameObject UpLeftSymbolLink
    {
        get
        {
            return m_symbolLinks[3];
        }
    }

    public GameObject RightColorLink
    {
        get
        {
            return m_colorLinks[0];
        }
    }

    public GameObject UpRightColorLink
    {
        get
        {
            return m_colorLinks[1];
        }
    }

    public GameObject UpColorLink
    {
        get
        {
            return m_colorLinks[2];
        }
    }

    public GameObject UpLeftColorLink
    {
        get
        {
            return m_colorLinks[3];
        }
    }

    public Transform DecorationTransformColor { set; get; }
    public Transform DecorationTransformSymbol { set; get; }

    /// <summary>
    /// Moves the decoration to the new parent's origin and drops this item's reference, so a second
    /// call does nothing.
    /// </summary>
    public void ParentDecorationTransformColor(Transform newParent)
    {
        if (DecorationTransformColor != null)
        {
            DecorationTransformColor.parent = newParent;
            DecorationTransformColor.localPosition = Vector3.zero;
            DecorationTransformColor = null;
        }
    }

    public void ParentDecorationTransformSymbol(Transform newParent)
    {
        if (DecorationTransformSymbol != null)
        {
            DecorationTransformSymbol.parent = newParent;
            DecorationTransformSymbol.localPosition = Vector3.zero;
            DecorationTransformSymbol = null;
        }
    }

    /// <summary>
    /// A colour or symbol switched off for the level is stored as -1, which makes HasColor or
    /// HasSymbol false.
    /// </summary>
    public virtual void SetColorAndSymbol(int colorIndex, int symbolIndex)
    {
        m_colorIndex = LevelManager.Instance.ItemColorEnabled ? colorIndex : -1;
        m_symbolIndex = LevelManager.Instance.ItemSymbolEnabled ? symbolIndex : -1;
    }

    /// <summary>
    /// Clears this item from each colour partner's linked array by finding its own GameObject
    /// there. It then drops all of its own references and sets the colour to none. Link objects are
    /// dereferenced here but not destroyed.
    /// </summary>
    public virtual void DestroyColor()
    {
        for (int i = 0; i < m_colorLinked.Length; ++i)
        {
            if (m_colorLinked[i] != null)
            {
                LinkableItem item = m_colorLinked[i].GetComponent<LinkableItem>();
                int oppositeDir = Array.IndexOf(item.m_colorLinked, gameObject);
                if ( oppositeDir >= 0 )
                    item.m_colorLinked[oppositeDir] = null;
            }
            m_colorLinked[i] = null;
        }
        for (int i = 0; i < m_colorLinks.Length; ++i)
        {
            m_colorLinks[i] = null;
        }
        m_colorIndex = -1;
    }

    public virtual void DestroySymbol()
    {
        for (int i = 0; i < m_symbolLinked.Length; ++i)
        {
            if (m_symbolLinked[i] != null)
            {
                LinkableItem item = m_symbolLinked[i].GetComponent<LinkableItem>();
                int oppositeDir = Array.IndexOf(item.m_symbolLinked, gameObject);
                if ( oppositeDir >= 0 )
                    item.m_symbolLinked[oppositeDir] = null;
            }
            m_symbolLinked[i] = null;
        }
        for (int i = 0; i < m_symbolLinks.Length; ++i)
        {
            m_symbolLinks[i] = null;
        }
        m_symbolIndex = -1;
    }

    /// <summary>
    /// The flag passed on is computed before the new link is stored, so it is true only when this
    /// is the item's first symbol link. Directions 4 to 7 record just the target and do not touch
    /// newLink.
    /// </summary>
    public virtual void SetSymbolLink(LinkDirection dir, GameObject newLink, GameObject linkTarget, float spriteDelay)
    {
        bool hasLinks = !HasSymbolLinks();
        if ((int)dir < m_symbolLinks.Length)
        {
            m_symbolLinks[(int)dir] = newLink;
            newLink.transform.parent = transform;
            newLink.name = dir.ToString();
        }
        m_symbolLinked[(int)dir] = linkTarget;

        OnNewLinkCreated(this, false);

        EventManager.SendEvent(new LinkCreatedEvent(this, false, hasLinks));
    }

    /// <summary>
    /// Same as SetSymbolLink for colour. The flag passed on is true only for the first colour link.
    /// </summary>
    public virtual void SetColorLink(LinkDirection dir, GameObject newLink, GameObject linkTarget)
    {
        bool hasLinks = !HasColorLinks();
        if ((int)dir < m_colorLinks.Length)
        {
            m_colorLinks[(int)dir] = newLink;
            newLink.transform.parent = transform;
            newLink.name = dir.ToString();
        }
        m_colorLinked[(int)dir] = linkTarget;

        OnNewLinkCreated(this, true);

        EventManager.SendEvent(new LinkCreatedEvent(this, true, hasLinks));
    }

    public virtual bool CanColorLink(int otherColorIndex)
    {
        return m_colorIndex == otherColorIndex;
    }

    public virtual bool CanSymbolLink(int otherSymbolIndex)
    {
        return m_symbolIndex == otherSymbolIndex;
    }

    /// <summary>
    /// Removes both ends of a link. The own slot is cleared before the partner is called with the
    /// opposite direction. For example, when A destroys Right, B clears its opposite slot and calls
    /// back into A, which finds nothing left and stops.
    /// </summary>
    public virtual void DestroyColorLink(LinkDirection dir)
    {
        if ((int)dir < m_colorLinks.Length && m_colorLinks[(int)dir] != null)
        {
            Destroy(m_colorLinks[(int)dir]);
            m_colorLinks[(int)dir] = null;
        }

        if (m_colorLinked[(int)dir] != null)
        {
            var item = m_colorLinked[(int)dir];
            m_colorLinked[(int)dir] = null;
            item.GetComponent<LinkableItem>().DestroyColorLink(LevelGrid.GetOppositeLinkDirection(dir));
        }
    }

    public virtual void DestroySymbolLink(LinkDirection dir)
    {
        if ((int)dir < m_symbolLinks.Length && m_symbolLinks[(int)dir] != null)
        {
            Destroy(m_symbolLinks[(int)dir]);
            m_symbolLinks[(int)dir] = null;
        }

        if (m_symbolLinked[(int)dir] != null)
        {
            var item = m_symbolLinked[(int)dir];
            m_symbolLinked[(int)dir] = null;
            item.GetComponent<LinkableItem>().DestroySymbolLink(LevelGrid.GetOppositeLinkDirection(dir));
        }
    }

    /// <summary>
    /// Either side's override may accept the pair, so a lenient CanColorLink on just one item is
    /// enough to allow the link.
    /// </summary>
    public static bool CanColorLinkItems(LinkableItem a, LinkableItem b)
    {
        return a.CanColorLink(b.ColorIndex) || b.CanColorLink(a.ColorIndex);
    }

    public static bool CanSymbolLinkItems(LinkableItem a, LinkableItem b)
    {
        return a.CanSymbolLink(b.SymbolIndex) || b.CanSymbolLink(a.SymbolIndex);
    }

    protected override void Awake()
    {
        base.Awake();

        // Linked targets get eight slots, and link objects get four, matching the four direction
        // properties.
        m_symbolLinked = new GameObject[8];
        m_colorLinked = new GameObject[8];
        m_symbolLinks = new GameObject[4];
        m_colorLinks = new GameObject[4];

        m_originalColorIndex = m_colorIndex;
        m_originalSymbolIndex = m_symbolIndex;

        // Any stored index below -1 asks LevelManager for a random value. -1 is kept as none.
        int colorIndex = m_colorIndex < -1 ? LevelManager.Instance.GetRandomColor() : m_colorIndex;
        int symbolIndex = m_symbolIndex < -1 ? LevelManager.Instance.GetRandomSymbol() : m_symbolIndex;

        SetColorAndSymbol(colorIndex, symbolIndex);
    }

    public bool HasLinkInDirection(LinkDirection dir)
    {
        // True if either kind of link is recorded for that direction, including links whose object
        // belongs to the other item.
        return m_symbolLinked[(int)dir] != null || m_colorLinked[(int)dir] != null;
    }

    public bool HasColorLinkInDirection(LinkDirection dir)
    {
        return m_colorLinked[(int)dir] != null;
    }

    public bool HasSymbolLinkInDirection(LinkDirection dir)
    {
        return m_symbolLinked[(int)dir] != null;
    }

    public bool HasLinks()
    {
        return HasSymbolLinks() || HasColorLinks();
    }

    public GameObject GetColorLinkInDirection(LinkDirection dir)
    {
        // Directions 4 and up have no own link object, so they return null rather than index past
        // the four slots.
        return (int)dir < m_colorLinks.Length ? m_colorLinks[(int)dir] : null;
    }

    public GameObject GetSymbolLinkInDirection(LinkDirection dir)
    {
        return (int)dir < m_symbolLinks.Length ? m_symbolLinks[(int)dir] : null;
    }

    public GameObject GetItemColorLinkedInDirection(LinkDirection dir)
    {
        return m_colorLinked[(int)dir];
    }

    public bool HasSymbolLinks()
    {
        foreach (var item in m_symbolLinked)
        {
            if (item != null)
            {
                return true;
            }
        }

        return false;
    }

    public bool HasColorLinks()
    {
        foreach (var item in m_colorLinked)
        {
            if (item != null)
            {
                return true;
            }
        }

        return false;
    }

    public override Dictionary<string, object> GetData()
    {
        var data = new Dictionary<string, object>();

        data.Add("ColorIndex", m_colorIndex);
        data.Add("SymbolIndex", m_symbolIndex);

        return data;
    }

    public override void SetData(Dictionary<string, object> data)
    {
        // Reads saved indices into the original fields only, while GetData saves the current ones.
        var colorIndex = (int)data["ColorIndex"];
        var symbolIndex = (int)data["SymbolIndex"];

        m_originalColorIndex = colorIndex;
        m_originalSymbolIndex = symbolIndex;
    }


    /// <summary>
    /// Fires "Stroke" on each owned link object that has an Animator. The item's own trigger fires
    /// if it owns a link object or has any linked target of that kind. Colour and symbol are
    /// handled separately and can both fire.
    /// </summary>
    public virtual void StrokeAnimation()
    {

        var animator = GetComponent<Animator>();

        if (HasColor)
        {
            bool isLinked = false;

            for (var i = 0; i < m_colorLinks.Length; i++)
            {

                if (m_colorLinks[i])
                {
                    isLinked = true;
                    var ItemLink = m_colorLinks[i].GetComponent<Animator>();
                    if (ItemLink)
                        ItemLink.SetTrigger("Stroke");

                }
            }
            if (isLinked)
                animator.SetTrigger("StrokeBack");
            else if (HasColorLinks())
                animator.SetTrigger("StrokeBack");

        }

        if (HasSymbol)
        {
            bool isLinked = false;

            for (var i = 0; i < m_symbolLinks.Length; i++)
            {

                if (m_symbolLinks[i])
                {
                    isLinked = true;
                    var ItemLink = m_symbolLinks[i].GetComponent<Animator>();
                    if (ItemLink)
                        ItemLink.SetTrigger("Stroke");
                }
            }
            if (isLinked)
                animator.SetTrigger("StrokeSymbol");
            else if (HasSymbolLinks())
                animator.SetTrigger("StrokeSymbol");
        }
    }
}
