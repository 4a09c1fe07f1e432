/*
 * Plays a fish jump effect at random intervals. After a random wait between m_timingSecondsMin and
 * m_timingSecondsMax seconds, it plays the jump, fin and water ripple animations. Each run of the
 * FishJump coroutine then starts the next run with a fresh delay. Before every wait the fish is
 * scaled to zero, and with m_randomRotation its parent gets a new random angle.
 */
using UnityEngine;
using System.Collections;

public class FishJumpController : MonoBehaviour {

    [SerializeField]
    private Transform m_fishJumpParentObject;
    [SerializeField]
    private Animation m_fishJumpAnim;
    [SerializeField]
    private Animation m_fishJumpFin;
    [SerializeField]
    private Animation m_fishJumpWaterRippleAnim;
    [SerializeField]
    private float m_timingSecondsMin = 5.0f;
    [SerializeField]
    private float m_timingSecondsMax = 10.0f;
    [SerializeField]
    private bool m_randomRotation;

    Vector3 m_localEulerAngles;

    float m_countdown;
    private float m_idleTimeBeforeEffect = 4.0f;
    bool m_trigger;

    // Use this for initialization
    void Start()
    {
        m_localEulerAngles = m_fishJumpParentObject.localEulerAngles;
        SetNewFishJumpPlace();
        // The float Range includes both ends, so the defaults give 5 to 10 s.
        m_idleTimeBeforeEffect = Random.Range(m_timingSecondsMin, m_timingSecondsMax);
        StartCoroutine(FishJump(m_idleTimeBeforeEffect));
    }

    IEnumerator FishJump(float idleTime)
    {
        SetNewFishJumpPlace();
        yield return new WaitForSeconds(idleTime);
        m_fishJumpAnim.Play();
        m_fishJumpFin.Play();
        m_fishJumpWaterRippleAnim.Play();
        m_idleTimeBeforeEffect = Random.Range(m_timingSecondsMin, m_timingSecondsMax);
        // Each run ends after starting the next one, so the cycle goes on until the object is
        // destroyed or deactivated.
        StartCoroutine(FishJump(m_idleTimeBeforeEffect));
   }

    void SetNewFishJumpPlace()
    {
        // The fish is scaled to zero at the start of every wait.
        m_fishJumpAnim.transform.localScale = Vector3.zero;
        m_localEulerAngles = m_fishJumpParentObject.localEulerAngles;
        if(m_randomRotation)
        {
            // Only the x angle is random; y and z are set to 270 degrees.
            m_localEulerAngles = new Vector3(Random.Range(0.0f, 360.0f), 270.0f, 270.0f);
            m_fishJumpParentObject.localEulerAngles = m_localEulerAngles;
          

        }
    }

    void OnBecameVisible()
    {
        // The jump and ripple Animation components are enabled only while this object's renderer
        // is visible.
        m_fishJumpAnim.enabled = true;
        m_fishJumpWaterRippleAnim.enabled = true;
    }

    void OnBecameInvisible()
    {
        m_fishJumpAnim.enabled = false;
        m_fishJumpWaterRippleAnim.enabled = false;

    }
}
