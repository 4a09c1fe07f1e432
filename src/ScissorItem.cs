/*
 * Item that plays a pulse on its back and glow when a link passes through it, once per pair of
 * linked objects. HandleLink starts the animation and records both ends, then LateUpdate marks
 * both ItemStateParams as scissor-animated. It ignores events, always reports idle and saves empty
 * data.
 */
using UnityEngine;
using System.Collections.Generic; 

public class ScissorItem : BaseItem
{
    [Header("References")]
    [SerializeField]
    private GameObject m_back;
    [SerializeField]
    private GameObject m_glow;

    [Header("Animation")]
    [SerializeField]
    private float m_tweenTime = 0.2f;
    [SerializeField]
    private float m_targetScale = 1.5f;
    
    bool m_isAnimating;

    ItemStateParams m_itemParamsFrom;
    ItemStateParams m_itemParamsTo;

    protected override void Awake()
    {
        base.Awake();
    }
    
    #region BaseItem
    public override void ProcessEvent(Events eventId)
    {
    }

    public override bool IsIdle()
    {
        return true;
    }
    #endregion

    #region ISaveablePanel

    public override Dictionary<string, object> GetData()
    {
        return new Dictionary<string, object>();
    }

    public override void SetData(Dictionary<string, object> data)
    {
    }
    #endregion

    public void HandleLink(GameObject from, GameObject to)
    {
        ItemStateParams fromParams = from.GetComponent<ItemStateParams>();
        ItemStateParams toParams = to.GetComponent<ItemStateParams>();

        // Animates when either end is not yet marked, and only if no pulse is running; calls made
        // during a pulse are dropped without recording their ends.
        if(!fromParams.IsScissorAnimated || !toParams.IsScissorAnimated)
        {
            if (!m_isAnimating)
            {
                m_itemParamsFrom = fromParams;
                m_itemParamsTo = toParams;

                // Cleared by the scale tween's completion callback, not by the glow's.
                m_isAnimating = true;

                // Scale ping-pongs from 1 to m_targetScale and back with a loop count of 2, each
                // leg taking m_tweenTime (1.5 over 0.2 s by default).
                LeanTween.scale(m_back, Vector3.one * m_targetScale, m_tweenTime)
                    .setFrom(Vector3.one)
                    .setLoopPingPong()
                    .setLoopCount(2)
                    .setOnComplete(() =>
                    {
                        m_isAnimating = false;
                    });

                // The glow renderer is enabled only for the length of its alpha tween.
                m_glow.GetComponent<SpriteRenderer>().enabled = true;
                LeanTween.alpha(m_glow, 1, m_tweenTime)
                    .setLoopPingPong()
                    .setLoopCount(2)
                    .setOnComplete(() =>
                    {
                        m_glow.GetComponent<SpriteRenderer>().enabled = false;                        
                    });
            }
        }        
    }

    void LateUpdate()
    {
        // Marks the recorded ends and clears the references, so a pair that has triggered a pulse
        // won't trigger another.
        if(m_itemParamsFrom)
        {
            m_itemParamsFrom.IsScissorAnimated = true;
            m_itemParamsFrom = null;
        }

        if (m_itemParamsTo)
        {
            m_itemParamsTo.IsScissorAnimated = true;
            m_itemParamsTo = null;
        }
    }
}
