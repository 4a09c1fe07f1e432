/*
 * A collectible time bonus that scales in, bobs while idle, and flies to the HUD target when its
 * item forms a new link. On arrival it adds 5 to the time limit, sends TimeBonusCollected and
 * destroys itself. Collect is subscribed to the item's OnNewLinkCreated by the spawner and removes
 * itself first, so a later link cannot collect it again.
 */
using UnityEngine;

public class TimeBonus : MonoBehaviour
{
    [SerializeField]
    private GameObject m_container;
    [SerializeField]
    private float m_flyTime = 0.5f;

    private TimeBonusStates m_state;

    public void Init()
    {
        m_state = TimeBonusStates.Appearing;
        transform.localPosition = Vector3.zero;
        m_container.transform.localScale = Vector3.zero;

        LeanTween.scale(m_container, Vector3.one, 0.4f).setEase(LeanTweenType.easeOutBack).setOnComplete(() =>
        {
            m_state = TimeBonusStates.Idle;
        });
    }

    public void Update()
    {
        // Adds 0.002·sin(time) each frame, so the displacement builds up frame by frame rather
        // than being set absolutely; it is skipped while the game is paused.
        if (m_state == TimeBonusStates.Idle && Time.timeScale > 0)
        {
            float offset = 0.002f * Mathf.Sin(Time.time);

            m_container.transform.position += new Vector3(0, offset, 0);
        }
    }

    public void Collect(LinkableItem item, bool isColorLink)
    {
        // Unsubscribing first ensures the fly-off and the time reward happen only once.
        item.OnNewLinkCreated -= Collect;
        m_state = TimeBonusStates.FlyOff;
        Fabric.EventManager.Instance.PostEvent("Play/Game/Powerup/Selected", Fabric.EventAction.PlaySound);

        // The target is a HUD-space position converted into main-camera world space.
        Vector3 target = LevelCameras.WorldFromHudToMainPoint(LevelManager.Instance.TimeBonusesTarget.position);

        LeanTween.move(m_container, target, m_flyTime).setEase(LeanTweenType.easeOutSine).setOnComplete(() =>
        {
            LevelManager.Instance.AddTimeLimit(5);
            EventManager.SendSimpleEvent(Events.TimeBonusCollected);
            Destroy(gameObject);
        });

        // Show vfx on top of timer clock
        LeanTween.delayedCall(gameObject, m_flyTime * 0.8f, () => 
        {
            GameObject vfx = CFX_SpawnSystem.GetNextObject(PuzzleData.Instance.psTimeBonus, true);
            if (vfx != null)
            {
                Vector3 vfxPos = LevelManager.Instance.TimeBonusesTarget.position;
                vfxPos.z = -3;
                vfx.transform.position = vfxPos;
            }
        });
        // The trail is switched on only for the fly-off, so it is not drawn while the bonus is
        // idle.
        TrailRenderer trail = m_container.GetComponent<TrailRenderer>();
        if(trail)
        {
            trail.enabled = true;
        }
    }

    private enum TimeBonusStates
    {
        Appearing,
        Idle,
        FlyOff
    }

}
