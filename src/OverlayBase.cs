/*
 * Fades a full-screen image in and out behind popups, and reports taps on it. Awake makes the
 * image transparent: white for the curtain type, and black for the gray, server-interaction and
 * please-wait types. Show tweens the alpha from its current value up to the maximum. Hide tweens
 * it down to the minimum and then runs the callback it was given. For the curtain type,
 * UpdateModel must be called with a level before Show, because Show uses that level to choose the
 * episode background and to update an attached loading screen.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;

//handles an overlay that is positioned behind popups to focus the players attention on them
public class OverlayBase : MonoBehaviour, IPointerClickHandler
{
    [SerializeField] protected float    m_fadeInDuration;
    [SerializeField] protected float    m_fadeOutDuration;

    [SerializeField] protected float    m_minAlpha;
    [SerializeField] protected float    m_maxAlpha;

    [SerializeField] protected Image    m_overlay;
    [SerializeField] private PopupManager.OverlayType m_overlayType;

    /// <summary>
    /// Level index set by UpdateModel and read only by the curtain branch of Show.
    /// </summary>
    private int m_levelNumber;

    /// <summary>
    /// Callback passed to the latest Hide. It runs when that fade ends, or at once for the
    /// invisible type.
    /// </summary>
    protected System.Action m_onHidden;

    public void UpdateModel(int levelNumber)
    {
        m_levelNumber = levelNumber;
    }

    private void Awake()
    {
        switch (m_overlayType)
        {
            case PopupManager.OverlayType.Curtain:
                m_overlay.color = new Color(1, 1, 1, 0);
                break;

            case PopupManager.OverlayType.Gray:
            case PopupManager.OverlayType.ServerInteraction:
            case PopupManager.OverlayType.PleaseWait:
                m_overlay.color = new Color(0, 0, 0, 0);
                break;
        }
    }

    public void Show(bool force = false)
    {
        // Stopping any running tween first keeps a new fade from fighting one still in progress.
        // Each fade starts from the current alpha, so reversing midway continues without a jump.
        LeanTween.cancel(gameObject);
        switch (m_overlayType)
        {
            case PopupManager.OverlayType.Curtain:
                int episodeIndex = SingletonMonoBehaviour<GameManager>.Instance.GetEpisodeIndexByLevelIndex(m_levelNumber);

                var texture = PuzzleData.Instance.GetBackgroundTexture(episodeIndex, false);
                // The sprite covers the whole texture and is pivoted at its bottom centre.
                var sprite = Sprite.Create(texture, new Rect(0.0f, 0.0f, texture.width, texture.height), new Vector2(0.5f, 0f), 200.0f / 0.9765625f, 0, SpriteMeshType.FullRect);
                sprite.name = texture.name;
                GetComponent<Image>().sprite = sprite;

                var loadingScreen = GetComponent<LoadingScreen>();
                if (loadingScreen != null)
                {
                    loadingScreen.UpdateAlpha(0);
                    loadingScreen.UpdateWorldInfo(episodeIndex, m_levelNumber);
                }

                // Forcing sets the maximum alpha at once instead of fading.
                if (force)
                {
                    m_overlay.color = new Color(1, 1, 1, m_maxAlpha);
                }
                else
                {
                    // Estimated time keeps the fade running even when game time is paused or
                    // scaled.
                    LeanTween.value(gameObject, (v) => {
                        m_overlay.color = new Color(1, 1, 1, v);
                    }, m_overlay.color.a, m_maxAlpha, m_fadeInDuration).setUseEstimatedTime(true);
                }
                break;

            case PopupManager.OverlayType.Gray:
            case PopupManager.OverlayType.ServerInteraction:
            case PopupManager.OverlayType.PleaseWait:
                if (force)
                {
                    m_overlay.color = new Color(0, 0, 0, m_maxAlpha);
                }
                else
                {
                    LeanTween.value(gameObject, (v) => {
                        m_overlay.color = new Color(0, 0, 0, v);
                    }, m_overlay.color.a, m_maxAlpha, m_fadeInDuration).setUseEstimatedTime(true);
                }
                break;
        }
    }

    public void Hide(System.Action onHidden = null)
    {
        LeanTween.cancel(gameObject);

        m_onHidden = onHidden;

        switch (m_overlayType)
        {
            case PopupManager.OverlayType.Curtain:
                LeanTween.value(gameObject, (v) =>
                {
                    m_overlay.color = new Color(1, 1, 1, v);
                }, m_overlay.color.a, m_minAlpha, m_fadeInDuration).setOnComplete(() =>
                {
                    if (m_onHidden != null)
                        m_onHidden();
                }).setUseEstimatedTime(true);

                // For the curtain, an attached loading screen starts its own fade-out alongside
                // the alpha tween.
                var loadingScreen = GetComponent<LoadingScreen>();
                if (loadingScreen != null)
                    loadingScreen.FadeOutLoadingScreen();
                break;

            case PopupManager.OverlayType.Gray:
            case PopupManager.OverlayType.ServerInteraction:
            case PopupManager.OverlayType.PleaseWait:
                LeanTween.value(gameObject, (v) =>
                {
                    m_overlay.color = new Color(0, 0, 0, v);
                }, m_overlay.color.a, m_minAlpha, m_fadeInDuration).setOnComplete(() =>
                {
                    if (m_onHidden != null)
                        m_onHidden();
                }).setUseEstimatedTime(true);
            break;

            // The invisible type skips the fade and runs the callback immediately.
            case PopupManager.OverlayType.Invisible:
                if (m_onHidden != null)
                    m_onHidden();
                break;
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // Taps are broadcast as a simple event rather than handled here, so listeners decide what
        // a tap on the overlay does.
        EventManager.SendSimpleEvent(Events.OverlayPointerClick);
    }
}
