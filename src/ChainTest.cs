/*
 * Mouse driver for a ChainIngameManager: a left press removes an item when the chain is ready, a
 * left release returns it, and a right press moves to the next item. Holding the left button, or
 * releasing mouse button 3, acts on the m_goTemp object.
 */
using UnityEngine;
using System.Collections.Generic;

public class ChainTest : MonoBehaviour {

    [SerializeField] private ChainIngameManager m_chain;
    [SerializeField] private GameObject m_goTemp;
    [SerializeField] private bool m_chainReady;
    [SerializeField] private List<GameObject> m_items;
    
    void Update () {

        // Refreshed every frame from the manager; because the field is serialized, the inspector
        // shows the value.
        m_chainReady = m_chain.IsChainReady();
        if (Input.GetMouseButtonDown(0))
        {
            if(m_chainReady)
            {
                m_chain.RemoveItem();
            }
        }
        if(Input.GetMouseButton(0))
        {
            if(m_goTemp)
            {
                // Nudges m_goTemp right by 0.001 units per frame while the button is held, so its
                // speed depends on frame rate.
                m_goTemp.transform.position = new Vector3(m_goTemp.transform.position.x + 0.001f, m_goTemp.transform.position.y, m_goTemp.transform.position.z);
            }
        }

        if (Input.GetMouseButtonUp(3))
        {
            m_goTemp.rigidbody2D.isKinematic = false;
        }

        if(Input.GetMouseButtonUp(0))
        {
            m_chain.ReturnItem();
        }

        if(Input.GetMouseButtonDown(1))
        {
            m_chain.MoveNext();
        }
    }

}
