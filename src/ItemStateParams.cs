using UnityEngine;

/// <summary>
/// Per-piece animation bookkeeping; move and turn indices start at -1 meaning unset.
/// </summary>
public class ItemStateParams : MonoBehaviour
{
    int m_moveIndex = -1;
    int m_turnIndex = -1;

    /// <summary>
    /// For waiting before state change
    /// </summary>
    public float StateDelay { get; set; }

     /// <summary>
    /// Flag to identify is scissor item already animated.
    /// </summary>
    public bool IsScissorAnimated { get; set; }

    public int TurnIndex {
        get {
            return m_turnIndex;
        }
        set {
            m_turnIndex = value;
        }
    }

    public int MoveIndex {
        get {
            return m_moveIndex;
        }
        set {
            m_moveIndex = value;
        }
    }

    public Vector3 BurnMiddlePosition { get; set; }
    public bool IsFirstLinkAnimated { get; set; }

    public bool IsBombTicked { get; set; }
}
