/*
 * Abstract base for boosters: each subclass decides whether the booster can be used and is allowed
 * in the current level, and performs its effect. The id and the two flags come from values set in
 * the Unity inspector and are exposed read-only.
 */
using UnityEngine;

public abstract class BoosterBase : MonoBehaviour
{
    [SerializeField]
    private PuzzleData.BoosterId        m_boosterId;

    [SerializeField]
    private bool                        m_isCancelable;

    [SerializeField]
    private bool                        m_isLevelBooster;

    public abstract bool CanUseBooster();
    public abstract bool IsBoosterAllowedForLevel();
    public abstract void UseBooster();

    public PuzzleData.BoosterId BoosterId
    {
        get
        {
            return m_boosterId;
        }
    }

    public bool IsCancelable
    {
        get
        {
            return m_isCancelable;
        }
    }

    public bool IsLevelBooster
    {
        get
        {
            return m_isLevelBooster;
        }
    }
}
