/*
 * Scrolls the material's main texture horizontally each frame while m_scrollX is set, by
 * m_animSpeed texture units per second in the direction chosen through ScrollUV.
 */
using UnityEngine;

public class ChainUV : MonoBehaviour {

    [SerializeField] private float m_animSpeed;
    [SerializeField] private bool m_scrollX;
    private Vector2 m_uvOffset = Vector2.zero;
    private bool m_toRight = true;
    // Update is called once per frame
	void Update () {
        if (m_scrollX)
        {
            if (m_toRight)
            {
                m_uvOffset.x += Time.deltaTime * m_animSpeed;
                // Reading renderer.material gives this renderer its own material instance, so
                // other objects that share the material do not scroll.
                gameObject.renderer.material.mainTextureOffset = m_uvOffset;
            }
            else
            {
                m_uvOffset.x -= Time.deltaTime * m_animSpeed;
                gameObject.renderer.material.mainTextureOffset = m_uvOffset;
            }
        }
	}

    public void ScrollUV(bool m_val, bool movesToRight = true)
    {
        // m_val starts or stops scrolling and movesToRight sets the direction. Stopping also sets
        // the stored offset back to 0, so a later start scrolls from 0.
        if(movesToRight)
        {
            m_toRight = true;
        }
        else
        {
            m_toRight = false;
        }
        if(!m_val)
        {
            m_uvOffset.x = 0;
        }
        m_scrollX = m_val;
    }
}
