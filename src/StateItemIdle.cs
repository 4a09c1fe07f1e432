/*
 * Refreshes the linked-state sprites on entering the idle state, but only when the object has a
 * SimpleItem.
 */
using UnityEngine;

public class StateItemIdle : StateBehaviour {
    public GameObject m_item;

	public override void OnEnter(FSM.State state)
	{
        var si = m_item.GetComponent<SimpleItem>();
        if (si) {
            si.UpdateSpritesOfLinkedState();
        }
    }
}
