/*
 * Drives the HUD button for one booster. Start looks the booster up in the level, shows or hides
 * the button by whether the level allows it, and subscribes to count updates. While the button is
 * visible, a coroutine polls every 0.2 s whether the booster can be used and dims the view when it
 * cannot. Pressing scales the view up. Releasing scales it back, and when that tween finishes the
 * booster is used if the button is still enabled.
 */
using System.Collections;
using UnityEngine;
using Utils;

public class BoosterButton : MonoBehaviour
{
    [SerializeField]
    GameObject m_view;

    [SerializeField]
    SpriteFontText m_counterText;

    [SerializeField]
    PuzzleData.BoosterId m_boosterId;

    [SerializeField]
    float m_disabledAlpha = 0.5f;

    /// <summary>
    /// Stays null until Start, so the coroutine must not touch it before m_isStarted is set.
    /// </summary>
    BoosterBase m_booster = null;
    Vector3 m_initScale;
    bool m_isVisible = false;
    bool m_isStarted = false;

    public bool IsEnabled { get; protected set; }


    void Start()
    {
        m_initScale = m_view.transform.localScale;
        m_booster = LevelManager.Instance.GetBoosterInChildren(m_boosterId);
        m_isVisible = m_booster.IsBoosterAllowedForLevel();

        SetEnabled(m_isVisible, true);

        UpdateCounter(new BoosterCountUpdatedEvent { m_boosterId = m_boosterId, m_count = Inventory.Instance.GetBoostersCount(m_boosterId) });
        EventManager.Connect<BoosterCountUpdatedEvent>(UpdateCounter);

        m_isStarted = true;
    }

    void OnEnable()
    {
        StartCoroutine(UpdateBoosterButton());
    }

    IEnumerator UpdateBoosterButton()
    {
        // On first activation OnEnable runs before Start, so this waits until m_booster has been
        // looked up.
        while (!m_isStarted)
        {
            yield return null;
        }

        m_isVisible = m_booster.IsBoosterAllowedForLevel();
        // Forced so the view is refreshed even if IsEnabled already matches, because visibility
        // may have changed since the last run.
        SetEnabled(m_isVisible, true);

        // Deactivating the GameObject stops this loop, and OnEnable starts a fresh one on
        // reactivation.
        while (m_isVisible)
        {
            SetEnabled(CanUseBooster(), false);
            yield return new WaitForSeconds(0.2f);
        }
    }

    void OnDestroy()
    {
        EventManager.Disconnect<BoosterCountUpdatedEvent>(UpdateCounter);
    }

    bool CanUseBooster()
    {
        return (m_booster) ? m_booster.CanUseBooster() : false;
    }

    void UpdateCounter(BoosterCountUpdatedEvent data)
    {
        if (data.m_boosterId == m_boosterId)
        {
            // A count of zero or below shows "+" instead of a number.
            SetCounterText((data.m_count > 0) ? data.m_count.ToString() : "+");
        }
    }

    void OnMouseDown()
    {
        if (IsEnabled)
        {
            LeanTween.scale(m_view, m_initScale * 1.2f, 0.1f).setUseEstimatedTime(true);
        }
    }

    void OnClick()
    {
        if (IsEnabled)
        {
            LevelManager.Instance.UseBooster(m_boosterId);
            SetEnabled(CanUseBooster(), false);
        }
    }

    void OnMouseUp()
    {
        // OnClick runs as the tween's completion callback, so the booster is used 0.1 s after
        // release, and only if the button is still enabled then.
        LeanTween.scale(m_view, m_initScale, 0.1f).setOnComplete(OnClick).setUseEstimatedTime(true);
        
        if (IsEnabled)
        {
            Fabric.EventManager.Instance.PostEvent("Play/UI/Button/Click");
        }
    }

    public void SetEnabled(bool isEnabled, bool force = false)
    {
        // force reapplies colours and collider even when the state is unchanged.
        if (IsEnabled != isEnabled || force)
        {
			// A hidden button gets alpha 0 and a disabled visible one gets m_disabledAlpha. For
			// example, with m_isVisible false and isEnabled false, the collider is off and every
			// child is fully transparent.
			float alpha = m_isVisible ? m_disabledAlpha : 0.0f;

            IsEnabled = isEnabled;

            GetComponent<BoxCollider2D>().enabled = IsEnabled;
            SpriteRenderer[] spriteRenderers = m_view.GetComponentsInChildren<SpriteRenderer>();
            if (spriteRenderers != null)
            {
                EnumExt.ForEach(spriteRenderers, (x) =>
                {
                    // Only alpha changes; the existing RGB of each renderer is kept.
                    x.color = new Color(x.color.r, x.color.g, x.color.b, IsEnabled ? 1.0f : alpha);
                });
            }

            TextMesh[] textMeshes = m_view.GetComponentsInChildren<TextMesh>();
            if (textMeshes != null)
            {
                EnumExt.ForEach(textMeshes, (x) =>
                {
                    x.color = new Color(x.color.r, x.color.g, x.color.b, IsEnabled ? 1.0f : alpha);
                });
            }

            SpriteFontText[] spriteFontTexts = m_view.GetComponentsInChildren<SpriteFontText>();
            if (spriteFontTexts != null)
            {
                EnumExt.ForEach(spriteFontTexts, (x) =>
                {
                    x.Color = new Color(x.Color.r, x.Color.g, x.Color.b, IsEnabled ? 1.0f : alpha);
                });
            }
        }
    }

    public void SetCounterText(string text)
    {
        m_counterText.Text = text;
    }
}
