/*
 * Pre-level brief popup showing either the level's challenge icon and text, or, when GameManager
 * has a current brag, the opponent's score and avatar. After StartCountdownAndEnableManualClosing
 * is called it closes on its own after m_openedDuration seconds or on an overlay click, and its
 * background trigger stays off until then. Closing also closes PopupCharacterChallenge, cancels
 * the pending auto-close, flies a copy of the challenge icon to the HUD when the level cameras
 * exist, and may offer a booster discount. When the flight completes, the HUD icon is shown and
 * LevelManager continues.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class PopupLevelBrief : PopupBase
{
    #region Fields
    [SerializeField]
    private RectTransform m_background;

    /// <summary>
    /// Seconds before the automatic Close.
    /// </summary>
    [SerializeField]
    private float m_openedDuration;

    [SerializeField]
    private Image m_timeIcon;

    [SerializeField]
    private Image m_challengeIcon;

    [SerializeField]
    private float m_challengeIconFlyDuration = 1.0f;

    [SerializeField]
    private LeanTweenType m_challengeIconFlyEasing = LeanTweenType.easeInSine;

    /// <summary>
    /// Copy of the challenge icon that is reparented and moved to the HUD on closing, leaving
    /// m_challengeIcon in its layout.
    /// </summary>
    [SerializeField]
    private Image m_challengeIconForFlyOff;

    [SerializeField]
    private AvatarSprite m_avatarSprite;

    [SerializeField]
    private Text m_challengeText;

    [SerializeField]
    private Text m_bragText;

    [SerializeField]
    private EventTrigger m_backgroundEventTrigger;

    /// <summary>
    /// Set by UpdateModel and used to pick the challenge icon and text, so it must be set before
    /// UpdateView or SetChallengeText.
    /// </summary>
    private int m_levelNumber;

    /// <summary>
    /// Pending auto-close, cancelled on closing so a manual close is not followed by a second
    /// Close.
    /// </summary>
    LTDescr m_delayedCall;
    #endregion

    #region Methods

    public void UpdateModel(int levelNumber)
    {
        m_levelNumber = levelNumber;
    }

    public void SetChallengeText(Text text)
    {
        PopupUtils.SetChallengeText(text, m_levelNumber);
    }

    /// <summary>
    /// Enable manual closing and start countdown until auto closing
    /// </summary>
    public void StartCountdownAndEnableManualClosing()
    {
        m_delayedCall = LeanTween.delayedCall(m_openedDuration, () =>
        {
            Close();
        });
        // Close is registered for overlay clicks here and removed in OnEnterClosing.
        EventManager.Connect(Events.OverlayPointerClick, Close);
        m_backgroundEventTrigger.enabled = true;
    }

    protected override void UpdateView()
    {
        m_timeIcon.enabled = false;

        // No brag shows the challenge icon and text; a brag hides both icons and shows the brag
        // text with the opponent score and that opponent's avatar.
        if (SingletonMonoBehaviour<GameManager>.Instance.CurrentBrag == null)
        {
            m_challengeIcon.gameObject.SetActive(true);
            m_challengeIconForFlyOff.gameObject.SetActive(false);
            m_challengeIcon.enabled = true;
            m_challengeText.enabled = true;
            m_bragText.enabled = false;
            m_avatarSprite.gameObject.SetActive(false);
            
            m_challengeText.GetComponent<TextLocale>().RefreshTranslation();
            PopupUtils.SetChallengeIcon(m_challengeIcon, m_levelNumber);
            PopupUtils.SetChallengeIcon(m_challengeIconForFlyOff, m_levelNumber);
        }
        else
        {
            m_challengeIcon.gameObject.SetActive(false);
            m_challengeIconForFlyOff.gameObject.SetActive(false);
            // The fly-off icon still gets the challenge sprite, since closing flies it in either
            // case.
            PopupUtils.SetChallengeIcon(m_challengeIconForFlyOff, m_levelNumber);
            m_challengeText.enabled = false;
            m_bragText.enabled = true;
            m_avatarSprite.gameObject.SetActive(true);
            m_bragText.text = string.Format(SingletonMonoBehaviour<Localizer>.Instance.Resolve("TID_BRAG_DESCRIPTION").translation, SingletonMonoBehaviour<GameManager>.Instance.CurrentBrag.opponentScore);
            // Find yields null when no friend's SocialId matches opponentId.
            m_avatarSprite.SetSocialFriend(SingletonMonoBehaviour<SocialFriends, SingletonPolicyDontDestroy>.Instance.AllFriends.Find((SocialFriend f) => f.SocialId == SingletonMonoBehaviour<GameManager>.Instance.CurrentBrag.opponentId));
        }
    }

    protected override void OnEnterOpening(FSM.State state)
    {
        base.OnEnterOpening(state);
        // Manual closing stays off until the countdown starts.
        m_backgroundEventTrigger.enabled = false;
    }

    protected override void OnEnterClosing(FSM.State state)
    {
        PopupManager.Instance.GetPopup<PopupCharacterChallenge>().Close();

        if (m_delayedCall != null)
        {
            m_delayedCall.cancel();
        }

        base.OnEnterClosing(state);
        // The flight needs both the level cameras and the HUD camera to map its target position.
        if (LevelCameras.Instance != null && LevelCameras.HudCamera != null)
        {
            FlyChallengeIconToHud();
        }
        EventManager.Disconnect(Events.OverlayPointerClick, Close);

        ShowDiscountPopup();
    }

    void ShowDiscountPopup() {
        // Skipped on the map scene and when GetBoosterDiscountIndex gives 0 or less.
        if (!Application.loadedLevelName.Equals(SingletonMonoBehaviour<GameManager>.Instance.MAP_SCENE_NAME))
        {
            int discountIndex = SingletonMonoBehaviour<GameManager>.Instance.GetBoosterDiscountIndex();
            if (discountIndex > 0)
            {
                float probability = SingletonMonoBehaviour<GameConfig, SingletonPolicyDontDestroy>.Instance.DiscountBoosterProbabilityByDiscountLevelIndex(discountIndex);
                // The check 1 - p < Random.Range(0, 1) passes about p of the time: p = 0.3 passes
                // when the roll exceeds 0.7. A p at or below float.Epsilon never passes unless the
                // debug panel forces the offer.
                if ((probability > float.Epsilon && 1f - probability < Random.Range(0f, 1f)) ||
                    PopupManager.Instance.DebugPanel.AlwaysOfferDiscount)
                {
                    // Opens only if the popup accepts the model.
                    if (PopupManager.Instance.GetPopup<PopupExtraBoosterOrTurns>().UpdateModel(discountIndex, false))
                    {
                        PopupManager.Instance.GetPopup<PopupExtraBoosterOrTurns>().Open();
                    }
                }
            }
        }
    }

    void FlyChallengeIconToHud()
    {
        m_challengeIcon.enabled = false;

        m_challengeIconForFlyOff.gameObject.SetActive(true);

        //Make challengeIconForFlyOff the same hud as challengeIcon
        m_challengeIconForFlyOff.rectTransform.SetParent(m_challengeIcon.rectTransform.parent);
        // Parenting to the icon's parent first lets the same local position be copied; the next
        // SetParent keeps that world position under the PopupManager.
        m_challengeIconForFlyOff.rectTransform.localPosition = m_challengeIcon.rectTransform.localPosition;
        m_challengeIconForFlyOff.rectTransform.SetParent(PopupManager.Instance.gameObject.GetComponent<RectTransform>(), true);

        // The HUD target is projected to screen space with the HUD camera and back into the popup
        // camera's world, so the icon lands over it.
        Vector3 targetPosition = LevelCameras.HudCamera.WorldToScreenPoint(LevelManager.Instance.ChallengeIconGroup.position);
        targetPosition = PopupManager.Instance.PopupCamera.ScreenToWorldPoint(targetPosition);

        LeanTween.move(m_challengeIconForFlyOff.gameObject, targetPosition, m_challengeIconFlyDuration).
            setEase(m_challengeIconFlyEasing).
            setOnComplete(() =>
                {
                    // Once the icon arrives, the HUD icon is shown, the level continues if a
                    // LevelManager exists, and the flying copy is hidden.
                    EventManager.SendSimpleEvent(Events.ShowChallengeIcon);
                    if (LevelManager.Instance != null)
                    {
                        LevelManager.Instance.ContinueAfterLevelBrief();
                    }
                    m_challengeIconForFlyOff.gameObject.SetActive(false);
                });
    }
    #endregion
}
