/*
 * Keeps a simulation item's back and symbol sprites upright every frame while its body rotates,
 * and records its grid cell.
 */
using UnityEngine;

public class BurnSimulationItem : MonoBehaviour
{
    public SpriteRenderer m_back;
    public SpriteRenderer m_symbol;

    public int CellIndex { get; set; }

    public void LateUpdate()
    {
        m_back.transform.rotation = Quaternion.identity;
        m_symbol.transform.rotation = Quaternion.identity;
    }
}
