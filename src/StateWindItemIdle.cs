/*
 * While the wind item has no colour links, its back sprite bobs vertically around the cell centre
 * on a sine wave. On the frame colour links first appear, the back's local x and y are reset and
 * the wind particle effect is stopped. m_cellCenterPos is taken on entering the state and is kept
 * from earlier if the item has no cell.
 */
using UnityEngine;

public class StateWindItemIdle : StateBehaviour {

    public GameObject m_item;
    public GameObject m_back;
    public GameObject m_symbol;

    public ParticleSystem m_windEffect;

    SimpleItem m_windItem;

    Vector3 m_cellCenterPos;

    bool m_isAnimatedBack = false;

    float m_animPhase = 0;
    float m_amplitude;
    float m_animTime = 0;

    void Awake()
    {
        m_windItem = m_item.GetComponent<SimpleItem>();   
    }

    void Start()
    {
        // Random value in [1,2] that scales how fast the sine phase advances, not the bob height.
        m_amplitude = 1 + 1 * UnityEngine.Random.value;
    }

    public override void OnEnter(FSM.State state)
    {
        m_windItem.UpdateSpritesOfLinkedState();
        if(m_windItem.Cell != null)
        {   
            m_cellCenterPos = LevelManager.Instance.Grid.GetCellCenter(m_windItem.Cell.Column, m_windItem.Cell.Row);
        }
    }
    
    void ResetLocalPosition2D(Transform item)
    {
        Vector3 pos = item.localPosition;
        pos.x = pos.y = 0;
        item.localPosition = pos;
    }

    public override void OnUpdate(FSM.State state)
    {
        bool isNeedToPlayVfx = false;
        if(m_windItem.Cell != null)
        {     
            bool hasColorLinks = m_windItem.HasColorLinks();
            // True only on the frame the item goes from having no colour links to having some.
            isNeedToPlayVfx = m_isAnimatedBack && hasColorLinks;
            m_isAnimatedBack = !hasColorLinks;
        }

        if(m_isAnimatedBack)
        {
           Vector3 current = m_back.transform.position;

           // The height is fixed at 0.05 units; for example, a time of 1 with m_amplitude 1.5
           // gives sin(1.5)·0.05, about 0.0499.
           Vector3 target = m_cellCenterPos + Vector3.up * Mathf.Sin(m_animPhase + m_animTime * m_amplitude) * 0.05f;
           target.z = current.z;

           m_back.transform.position = target;
        }
        else if (isNeedToPlayVfx)
        {
            ResetLocalPosition2D(m_back.transform);
            m_windEffect.Stop();
        }

        m_animTime += Time.deltaTime;
    }
}
