using UnityEngine;
using System.Collections.Generic;
using System;
using UnityEngine.UI;

/// <summary>
/// Sets up loading screen UI.
/// </summary>
public class LoadingScreen : MonoBehaviour
{
    [SerializeField] Text m_worldTitle;
    [SerializeField] Image m_worldGemSprite;
    [SerializeField] Text m_worldGemDescription;
    [SerializeField] GameObject m_worldInfo;

    int m_worldIndex;

    int m_levelNumber;

    [Serializable]
    public class WorldInfo
    {
        public string m_worldTitleTID;
        public Sprite m_worldGemSprite;
        public string m_worldGemDescriptionTID;
    }

    [SerializeField] List<WorldInfo> m_worldInfos = new List<WorldInfo>();

    [Serializable]
    public class PowerupInfo
    {
        public GameObject m_powerup;
        public int m_appearingLevel;
    }

    [SerializeField] List<PowerupInfo> m_powerupInfos = new List<PowerupInfo>();

    /// <summary>
    /// Determines whether loading screen content is the diamond world description or a power-up description.
    /// </summary>
    int m_lastCurrentScreen = -1;

    void Start()
    {
        EventManager.Connect<LocalizationReloaded>(OnLocalizationReloaded);
    }

    void OnDestroy()
    {
        EventManager.Disconnect<LocalizationReloaded>(OnLocalizationReloaded);
    }

    void OnLocalizationReloaded(LocalizationReloaded e)
    {
        UpdateWorldInfo(m_worldIndex, m_levelNumber);
    }

    /// <summary>
    /// Either show the diamond world description is visible or one of the power-ups.
    /// </summary>
    public void SetLoadingScreenVisibility()
    {
        for (int i = 0; i < m_powerupInfos.Count; i++)
        {
            m_powerupInfos[i].m_powerup.SetActive(false);
        }

        // Index 0 is the world info and 1..Count map to power-ups at index - 1.
        int appearIndex = GameProgress.Instance.GetLoadingScreenRotation(m_powerupInfos.Count + 1);

        if (appearIndex == 0)
        {
            m_worldInfo.SetActive(true);
        }
        else
        {
            m_worldInfo.SetActive(false);

            bool isFound = false;
            bool wasRepeat = false;

            while (!isFound)
            {
                // A power-up qualifies only if it is unlocked for the current level and was not
                // the screen shown last time.
                if (m_powerupInfos[appearIndex - 1].m_appearingLevel <= m_levelNumber && m_lastCurrentScreen != appearIndex)
                {
                    isFound = true;
                    m_powerupInfos[appearIndex - 1].m_powerup.SetActive(true);
                }
                else
                {
                    appearIndex++;

                    // The search wraps round once to index 1; a second pass through the whole list
                    // falls back to the world info.
                    if (appearIndex - 1 >= m_powerupInfos.Count)
                    {
                        // if wasRepeat, then anyway all infos aren't allowed to be shown, set the diamond world info
                        if (!wasRepeat)
                        {
                            wasRepeat = true;
                            appearIndex = 1;
                        }
                        else
                        {
                            // set the diamond world info
                            appearIndex = 0;
                            isFound = true;

                            m_worldInfo.SetActive(true);
                        }
                    }
                }
            }
        }

        // Remembered so the next call avoids showing the same power-up twice in a row.
        m_lastCurrentScreen = appearIndex;

        // With a single child, the content root is activated and started fully transparent, ready
        // to fade in.
        if (transform.childCount == 1)
        {
            transform.GetChild(0).gameObject.SetActive(true);
            UpdateAlpha(0f);
        }
    }

    /// <summary>
    /// Update the diamond world description.
    /// </summary>
    /// <param name="worldIndex">Diamond world index. On index 0 it's World 1 (and it has no diamond).</param>
    public void UpdateWorldInfo(int worldIndex, int levelNumber)
    {
        // The level number must be set before SetLoadingScreenVisibility, which uses it to filter
        // power-ups.
        m_levelNumber = levelNumber;

        // Out-of-range indices are pinned to the first or last entry, so an empty list throws.
        worldIndex = Mathf.Clamp(worldIndex, 0, m_worldInfos.Count - 1);

        m_worldIndex = worldIndex;

        m_worldTitle.text = Localizer.Instance.Resolve(m_worldInfos[worldIndex].m_worldTitleTID).translation;
        m_worldGemDescription.text = Localizer.Instance.Resolve(m_worldInfos[worldIndex].m_worldGemDescriptionTID).translation;
        m_worldGemSprite.sprite = m_worldInfos[worldIndex].m_worldGemSprite;
    }

    /// <summary>
    /// Fade in the loading screen (set from alpha 0 to 1).
    /// </summary>
    public void FadeInLoadingScreen(Action onCompleteAction, bool force)
    {
        if (force)
        {
            UpdateAlpha(1.0f);

            if (onCompleteAction != null)
            {
                onCompleteAction();
            }
        }
        else
        {
            // Estimated time keeps the fade running while the time scale is zero.
            LeanTween.value(transform.GetChild(0).gameObject, UpdateAlpha, 0.0f, 1.0f, 0.2f)
                .setEase(LeanTweenType.linear)
                .setUseEstimatedTime(true)
                .setOnComplete(onCompleteAction);
        }
    }

    /// <summary>
    /// Fade out the loading screen (from alpha 1 to 0).
    /// </summary>
    public void FadeOutLoadingScreen()
    {
        CanvasGroup canvasGroup = GetComponentInChildren<CanvasGroup>();

        if (canvasGroup != null)
        {
            // Skips the tween when the screen is already fully transparent.
            if (canvasGroup.alpha > 0.0f)
            {
                LeanTween.value(transform.GetChild(0).gameObject, UpdateAlpha, canvasGroup.alpha, 0.0f, 0.2f)
                    .setEase(LeanTweenType.linear)
                    .setUseEstimatedTime(true);
            }
        }
    }

    public void UpdateAlpha(float f)
    {
        CanvasGroup canvasGroup = GetComponentInChildren<CanvasGroup>();

        if (canvasGroup != null)
        {
            canvasGroup.alpha = f;
        }
    }
}
