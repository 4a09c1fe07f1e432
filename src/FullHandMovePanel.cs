/*
 * Shows a brief reward effect above the level grid when a full-hand move event arrives, with a
 * small and a regular variant. Start finds the grid, positions the panel and subscribes to the
 * move and level-reset events. Each event plays the text and spark tweens, but only while diamonds
 * are allowed. A delayed call then launches one flying diamond from the spark's position. Reset
 * cancels every tween and that pending call, so a level restart clears any effect still running.
 */
using UnityEngine;
using System;

public class FullHandMovePanel : MonoBehaviour
{
    [Header("References")]

    [SerializeField] GameObject m_text;
    /// <summary>
    /// Hidden at scale zero between effects. It grows in, then is disabled when the diamond flies
    /// off.
    /// </summary>
    [SerializeField] SpriteRenderer m_spark;
    [SerializeField] GameObject m_flyingSparkPrefab;
    [SerializeField] AudioSource m_mainSfx;
    [SerializeField] Sprite m_fullHandTextSprite;

    [Header("Small")]
    [SerializeField] Sprite m_smallFullHandTextSprite;
    [SerializeField] GameObject m_smallFlyingSparkPrefab;

    [Header("Animation")]
    [SerializeField] float m_appearTime = 0.75f;
    [SerializeField] float m_disappearTime = 1.25f;
    [SerializeField] float m_appearTextOffsetY = 0.75f;

    LevelGrid m_grid;

    void Awake()
    {
        m_text.SetActive(false);
    }

    /// <summary>
    /// Places the panel at the horizontal middle of the grid's top edge, converted into HUD space.
    /// For example, a grid 8 cells wide and 10 high with cell size 1 gives an offset of (4, 10)
    /// from the grid origin. Start must set m_grid before this runs.
    /// </summary>
    void Reset()
    {
        Vector3 worldPos = m_grid.transform.position;
        worldPos += Vector3.right * m_grid.Width * m_grid.CellSize * 0.5f + Vector3.up * m_grid.Height * m_grid.CellSize;
        transform.position = LevelCameras.WorldFromMainToHudPoint(worldPos);

        // Cancelling tweens on gameObject also drops the pending FlyingSpark delayed call, which
        // is registered on this object.
        LeanTween.cancel(gameObject);
        LeanTween.cancel(m_text);
        LeanTween.cancel(m_spark.gameObject);

        m_spark.transform.localScale = Vector3.zero;
        m_text.SetActive(false);
    }

	void Start ()
    {
        // The grid has to be known before Reset, which reads its size and position.
        m_grid = LevelManager.Instance.Grid;

        Reset();

        EventManager.Connect(Events.FullHandMove, new Action(OnFullHandMove));
        EventManager.Connect(Events.SmallFullHandMove, new Action(OnSmallFullHandMove));

        EventManager.Connect(Events.LevelReset, new Action(Reset));
    }

    void OnDestroy()
    {
        EventManager.Disconnect(Events.FullHandMove, new Action(OnFullHandMove));
        EventManager.Disconnect(Events.SmallFullHandMove, new Action(OnSmallFullHandMove));

        EventManager.Disconnect(Events.LevelReset, new Action(Reset));
    }

    void OnSmallFullHandMove()
    {
        ShowFullHandMoveAnimation(true);
    }

    void OnFullHandMove()
    {
        ShowFullHandMoveAnimation(false);
    }

    void ShowFullHandMoveAnimation(bool isSmall)
    {
        if (GameManager.Instance.IsDiamondsAllowed())
        {
            m_text.GetComponent<SpriteRenderer>().sprite = isSmall ? m_smallFullHandTextSprite : m_fullHandTextSprite;

            m_text.SetActive(true);
            // The text rises from local Y 0 to the offset while fading in. setFrom forces the
            // start values, so a replay restarts cleanly.
            LeanTween.moveLocalY(m_text, m_appearTextOffsetY, m_appearTime).setFrom(Vector3.zero).setEase(LeanTweenType.easeInOutCubic);
            LeanTween.alpha(m_text, 1, m_appearTime).setFrom(Vector3.zero).setEase(LeanTweenType.easeInOutCubic);
            // The fade-out is delayed by the appear time, so it starts exactly when the fade-in
            // ends.
            LeanTween.alpha(m_text, 0, m_disappearTime).setEase(LeanTweenType.easeInOutCubic).setDelay(m_appearTime);

            m_spark.enabled = true;
            LeanTween.alpha(m_spark.gameObject, 1, m_appearTime).setFrom(Vector3.zero).setEase(LeanTweenType.easeInOutCubic);
            // Scale has no setFrom, so it is zeroed by hand and every play grows the spark from
            // nothing.
            m_spark.transform.localScale = Vector3.zero;
            LeanTween.scale(m_spark.gameObject, Vector3.one, 1.0f).setEase(LeanTweenType.easeInOutBack);

            // With the defaults the diamond launches at 0.75 + 1.25 * 0.5 = 1.375 s, halfway
            // through the text fade-out.
            LeanTween.delayedCall(gameObject, m_appearTime + m_disappearTime * 0.5f, () => { FlyingSpark(isSmall); });

            Fabric.EventManager.Instance.PostEvent("Play/UI/FullHand/Appear");
        }
    }

    void FlyingSpark(bool isSmall)
    {
        m_spark.enabled = false;

        // The spark sits in HUD space, so its position is converted back to main-camera space
        // before the diamond animation is spawned there.
        Vector3 target = LevelCameras.WorldFromHudToMainPoint(m_spark.transform.position);
        target.z = -3;
        SmartMoveMark.GenerateDiamondAnimations(1, isSmall ? m_smallFlyingSparkPrefab : m_flyingSparkPrefab, target, isSmall ? DiamondType.Small : DiamondType.Advanced);
    }
}
