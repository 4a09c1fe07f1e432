/*
 * Physics version of a chain link. Breaking it detaches it, makes its Rigidbody2D dynamic and
 * throws it with a random impulse. Once it falls below y = -500 it goes back to its parent, turns
 * kinematic and takes its saved local pose again, showing only if the reference follower holds an
 * item. ResetLink and ShowLink do the same return at once, and ResetLink leaves the sprite hidden.
 */
using UnityEngine;

public class ChainLink : MonoBehaviour {

    [SerializeField] private ChainIngameFollower m_referencePivot;
    Transform m_parent;
    bool m_freeFall;
    /// <summary>
    /// These and the m_original values come from the same Awake pose; ResetLink uses the m_original
    /// ones, while ShowLink and Update use these.
    /// </summary>
    Vector3 m_localPositionInParent;
    Vector3 m_localRotInParent;
    Vector3 m_originalPosition;
    Vector3 m_originalRotation;
    Transform m_originalParent;

    void Awake()
    {
        m_originalPosition = transform.localPosition;
        m_originalRotation = transform.localEulerAngles;
        m_referencePivot = transform.parent.GetComponent<ChainIngameFollower>();

        m_parent = transform.parent;
        m_originalParent = m_parent;
        m_localPositionInParent = transform.localPosition;
        m_localRotInParent = transform.localEulerAngles;

        ShowSprite(false);
    }

    void Update()
    {
        if(m_freeFall)
        {
            // Falling below -500 in world y ends the fall.
            if (transform.position.y < -500)
            {
                transform.parent = m_parent;
                // Kinematic again before the pose is restored, so gravity no longer acts on it.
                rigidbody2D.isKinematic = true;
                transform.localPosition = m_localPositionInParent;
                transform.localEulerAngles = m_localRotInParent;
                if(m_referencePivot.GetItem() != null)
                {
                    ShowSprite(true);
                }
                else
                {
                    ShowSprite(false);
                }
                m_freeFall = false;
            }
        }
    }

    public void ResetLink()
    {
        m_freeFall = false;
        transform.parent = m_originalParent;
        rigidbody2D.isKinematic = true;
        transform.localPosition = m_originalPosition;
        transform.localEulerAngles = m_originalRotation;

        ShowSprite(false);
    }

    public void BreakLink()
    {
        transform.parent = null;
        // WakeUp makes sure a sleeping body reacts to the impulse below.
        rigidbody2D.WakeUp();
        rigidbody2D.isKinematic = false;
        // The impulse is random: sideways anywhere in -5..5 and upward in 2.5..5, so (-3.1, 4.0)
        // sends the link up and to the left before gravity pulls it down.
        float xVal = UnityEngine.Random.Range(-5.0f, 5.0f);
        float yVal = UnityEngine.Random.Range(2.5f, 5.0f);
        rigidbody2D.AddForce(new Vector2(xVal, yVal), ForceMode2D.Impulse);
        m_freeFall = true;
    }

    public void ShowLink()
    {
        transform.parent = m_parent;
        rigidbody2D.isKinematic = true;
        transform.localPosition = m_localPositionInParent;
        transform.localEulerAngles = m_localRotInParent;
        m_freeFall = false;
        if (m_referencePivot.GetItem() != null)
        {
            ShowSprite(true);
        }
        else
        {
            ShowSprite(false);
        }
    }

    public void MakeVisible()
    {
        ShowSprite(true);
    }

    void ShowSprite(bool show)
    {
        GetComponent<SpriteRenderer>().enabled = show;
    }

}
