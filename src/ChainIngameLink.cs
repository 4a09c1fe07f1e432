/*
 * Drives one chain link sprite that hangs from a ChainIngameFollower pivot. It records its resting
 * local pose at start and can break off on request: it detaches, flips at random and fades out
 * while its Animator plays a break. Once the animator reaches its BreakFinished state, the link
 * reattaches to the pivot. On reattach and in ShowLink the sprite is shown only if the pivot
 * currently holds an item. ResetLink forces the idle pose at once, while ShowLink brings the link
 * back with a short fade-in.
 */
using System;
using UnityEngine;

public class ChainIngameLink : MonoBehaviour {

    [SerializeField] private ChainIngameFollower m_referencePivot;
    [SerializeField] protected Animator anim;

    Vector3 m_originalPosition;
    Vector3 m_originalRotation;
    Vector3 m_localScale;
    Vector3 m_originalLocalScale;

    /// <summary>
    /// Set by BreakLink and cleared on every reattach path; while it is true, Update polls the
    /// animator for the end of the break.
    /// </summary>
    bool m_freeFall;

    void Awake()
    {
        SetStartValues();
    }

    void OnDestroy()
    {
    }

    public void SetStartValues()
    {
        // Captures the resting pose relative to the parent pivot, which every reattach path
        // restores, so this must run while the link still sits under its pivot, as it does from
        // Awake.
        m_originalPosition = transform.localPosition;
        m_originalRotation = transform.localEulerAngles;
        m_originalLocalScale = transform.localScale;
        m_localScale = m_originalLocalScale;
        m_referencePivot = transform.parent.GetComponent<ChainIngameFollower>();

        // Restores full opacity, since BreakLink fades the sprite to zero alpha.
        Color tempColor = anim.GetComponent<SpriteRenderer>().color;
        tempColor.a = 1;
        anim.GetComponent<SpriteRenderer>().color = tempColor;

        ShowSprite(false);
    }

    // Update is called once per frame
    void Update () {

        if (m_freeFall)
        {
            // Only layer 0's current state is checked each frame; until it is BreakFinished the
            // link stays detached.
            if(anim.GetCurrentAnimatorStateInfo(0).IsName("BreakFinished"))
            {
                if(m_referencePivot.GetItem() != null)
                {
                    ShowSprite(true);
                } else
                {
                    ShowSprite(false);
                }
                anim.SetTrigger("begin");
                // Reparents first, because localPosition and localScale are then read relative to
                // the pivot; rotation is left as it is here, unlike in ResetLink.
                this.transform.parent = m_referencePivot.transform;
                this.transform.localPosition = m_originalPosition;
                this.transform.localScale = m_originalLocalScale;
                m_freeFall = false;
            }
        }
    }

    public void ResetLink()
    {
        this.transform.parent = m_referencePivot.transform;
        this.transform.localPosition = m_originalPosition;
        this.transform.localEulerAngles = m_originalRotation;
        this.transform.localScale = m_originalLocalScale;

        // Cancels any running fade from BreakLink or ShowLink so it cannot overwrite the alpha set
        // just below.
        LeanTween.cancel(anim.gameObject);
        Color tempColor = anim.GetComponent<SpriteRenderer>().color;
        tempColor.a = 1;
        anim.GetComponent<SpriteRenderer>().color = tempColor;

        anim.Play("Begin");

        m_freeFall = false;
        ShowSprite(false);
    }

    public void BreakLink()
    {
        // Picks 1 or -1 with equal odds, since the int Range(0, 2) returns 0 or 1.
        int randVal = UnityEngine.Random.Range(0, 2) == 0 ? 1 : -1;

        // Only the sign is kept: the x scale becomes exactly 1 or -1 whatever the original x scale
        // was, so the break plays mirrored at random.
        m_localScale.x = randVal * 1;
        transform.localScale = m_localScale;
        anim.SetTrigger("break");

        m_freeFall = true;

        // Detaching to the scene root leaves the link in world space while the pivot moves on.
        this.transform.parent = null;

        LeanTween.alpha(anim.gameObject, 0, 0.5f);
    }

    public void ShowLink()
    {
        m_freeFall = false;
        anim.Play("Begin");
        this.transform.parent = m_referencePivot.transform;
        this.transform.localPosition = m_originalPosition;
        if(m_referencePivot.GetItem() != null)
        {
            ShowSprite(true);
        }
        else
        {
            ShowSprite(false);
        }
        // Fades back in over 0.25 s, reversing the 0.5 s fade-out started by BreakLink.
        LeanTween.alpha(anim.gameObject, 1, 0.25f);
    }

    public void MakeVisible()
    {
        ShowSprite(true);
    }

    void ShowSprite(bool show)
    {
        // Toggles the renderer on the Animator's object, not a renderer on this object.
        anim.renderer.enabled = show;
    }

}
