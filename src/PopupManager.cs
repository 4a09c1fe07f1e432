/*
 * Owns every popup and the overlays shown behind them. Awake creates one popup per prefab under a
 * shared root and indexes it by concrete type, which is how GetPopup finds it. OpenPopup and
 * ClosePopup raise or lower the popup's overlay, notify the top HUD and tween the popup between
 * its start, original and end positions. A popup joins the opened list only when its open tween
 * ends and leaves it when its close tween ends. Update drives the state machine, the debug keys
 * and Escape routing, and static helpers open the popup sets for a starting level and for
 * notifications.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class PopupManager : SingletonMonoBehaviour<PopupManager>
{
    public enum Direction
    {
        None, Left, Right, Up, Down
    }

    public enum OverlayType
    {
        None, Gray, Curtain, Invisible, ServerInteraction, PleaseWait
    }

    public Camera PopupCamera
    {
        get
        {
            return m_popupCamera;
        }
    }

    public OverlayBase GrayOverlay
    {
        get
        {
            return m_overlayGray;
        }
    }

    public HudTop HudTop
    {
        get
        {
            return m_hudTop;
        }
    }

    public DebugPanel DebugPanel
    {
        get
        {
            return m_debugPanel;
        }
    }

    public OverlayBase CurtainOverlay
    {
        get
        {
            return m_overlayCurtain;
        }
    }

    public float ButtonShowDuration
    {
        get
        {
            return m_buttonShowDuration;
        }
    }

    public float ButtonMaxScale
    {
        get
        {
            return m_buttonMaxScale;
        }
    }

    public float ButtonWobbleTime
    {
        get
        {
            return m_buttonWobbleTime;
        }
    }

    [SerializeField]
    private AnimationCurve m_openCurve;
    [SerializeField]
    private AnimationCurve m_closeCurve;
    [SerializeField]
    private OverlayBase m_overlayGray;
    [SerializeField]
    private OverlayBase m_overlayCurtain;
    [SerializeField]
    private OverlayBase m_overlayInvisible;
    [SerializeField]
    private OverlayBase m_overlayServerInteraction;
    [SerializeField]
    private OverlayBase m_overlayPleaseWait;
    [SerializeField]
    private OverlayBase m_dynamicOverlay;
    [SerializeField]
    private DebugPanel m_debugPanel;
    [SerializeField]
    private DebugNetworkPanel m_debugNetworkPanel;
    [SerializeField]
    private GameObject m_buttonToggleDebugPanel;
    [SerializeField]
    private GameObject m_buttonToggleDebugNetworkPanel;
    [SerializeField]
    private GameObject m_buildInfo;
    [SerializeField]
    private RectTransform m_popupsRoot;
    [SerializeField]
    private GameObject m_bottomHud;
    [SerializeField]
    private HudTop m_hudTop;
    [SerializeField]
    private List<GameObject> m_popupPrefabs;
    [SerializeField]
    private Camera m_popupCamera;
    [SerializeField]
    private float m_openDuration = 0.5f;
    [SerializeField]
    private float m_closeDuration = 0.5f;
    /// <summary>
    /// Started in Awake with a single idle state and ticked every frame in Update.
    /// </summary>
    [SerializeField]
    private FSM m_fsm = new FSM();
    [SerializeField]
    private float m_buttonShowDuration = 0.7f;
    [SerializeField]
    private float m_buttonMaxScale = 1.1f;
    [SerializeField]
    private float m_buttonWobbleTime = 2f;

    /// <summary>
    /// Holds one instance per concrete popup type; two prefabs with the same type make
    /// Dictionary.Add throw in Awake.
    /// </summary>
    private Dictionary<System.Type, PopupBase> m_allPopups = new Dictionary<System.Type, PopupBase>();
    /// <summary>
    /// Holds popups whose open tween has finished, in completion order; the last entry receives
    /// Escape presses that are not routed to a specific popup.
    /// </summary>
    private List<PopupBase> m_openedPopups = new List<PopupBase>();

    #region Popups
    public T GetPopup<T>() where T : PopupBase
    {
        PopupBase popup = null;

        // The lookup uses the exact type, so asking for a base class returns null even when a
        // derived popup exists.
        if (m_allPopups.TryGetValue(typeof(T), out popup))
        {
            return popup as T;
        }

        return null;
    }

    public void OpenPopup(PopupBase popup)
    {
        // The dynamic overlay is moved to the front before the popup is, so it ends up directly
        // behind the popup.
        if (popup.IsUsingDynamicOverlay)
        {
            m_dynamicOverlay.GetComponent<RectTransform>().SetAsLastSibling();
            ShowOverlay(m_dynamicOverlay);
        }

        popup.GetComponent<RectTransform>().SetAsLastSibling();
        // Shows the overlay that matches the popup's OverlayType; None maps to no overlay and is
        // skipped, and an overlay that is already active is not shown again.
        ShowOverlay(popup);

        m_hudTop.HandleOpenPopup(popup);

        popup.gameObject.SetActive(true);
        (popup.gameObject.transform as RectTransform).localPosition = popup.StartPosition;
        (popup.gameObject.transform as RectTransform).SetAsLastSibling();

        // Estimated time makes the slide-in run even when Time.timeScale is 0.
        LeanTween.moveLocal(popup.gameObject, popup.OriginalPosition, m_openDuration).setEase(m_openCurve).setOnComplete(
            () =>
            {
                // The popup counts as open only after the tween, so IsAnyPopupOpen and Escape
                // handling ignore it while it slides in.
                m_openedPopups.Add(popup);
                popup.OnOpened();
            }
        ).setUseEstimatedTime(true);
    }

    public void ClosePopup(PopupBase popup, bool hideOverlay = true)
    {
        if (popup.IsUsingDynamicOverlay)
        {
            HideOverlay(m_dynamicOverlay);
        }

        // When hideOverlay is true, the popup's overlay is hidden unless another opened popup uses
        // the same overlay type; when false, the overlay stays up.
        HideOverlay(popup, hideOverlay);

        m_hudTop.HandleClosePopup(popup);

        RectTransform popupTransform = popup.gameObject.transform as RectTransform;

        // Animates anchoredPosition from its current value to EndPosition, whereas opening moves
        // localPosition.
        LeanTween.value(popup.gameObject, v =>
            {
                popupTransform.anchoredPosition = v; 
            }, popupTransform.anchoredPosition, popup.EndPosition, m_closeDuration)

            .setEase(m_closeCurve)
            .setOnComplete(
                () =>
                {
                    m_openedPopups.Remove(popup);
                    popup.OnClosed();
                    popup.gameObject.SetActive(false);

                    // Once the last opened popup is gone, the gray and invisible overlays are
                    // hidden no matter which popups used them.
                    if (m_openedPopups.Count == 0)
                    {
                        HideOverlay(m_overlayGray);
                        HideOverlay(m_overlayInvisible);
                    }
                }
            ).setUseEstimatedTime(true);
    }

    public void CloseAllPopups()
    {
        foreach (PopupBase pb in m_openedPopups)
            pb.Close();
    }

    public bool IsAnyPopupOpen()
    {
        return m_openedPopups.Count > 0;
    }

    public void DebugToggleMapHud()
    {
        m_bottomHud.SetActive(!m_bottomHud.activeSelf);
    }

    public void Refresh()
    {
        // The bottom HUD shows only in the map scene and the debug panel only in the scene named
        // Popups; the network panel is always turned off here.
        bool bottomHud = Application.loadedLevelName.Equals(GameManager.Instance.MAP_SCENE_NAME);
        m_bottomHud.SetActive(bottomHud);

        bool debugPanel = Application.loadedLevelName.Equals("Popups");
        m_debugPanel.gameObject.SetActive(debugPanel);

        bool debugNetworkPanel = false;
        m_debugNetworkPanel.gameObject.SetActive(debugNetworkPanel);
    }

    public void ToggleDebugPanel()
    {
        m_debugPanel.gameObject.SetActive(!m_debugPanel.gameObject.activeSelf);
    }

    public void ToggleDebugNetworkPanel()
    {
        m_debugNetworkPanel.gameObject.SetActive(!m_debugNetworkPanel.gameObject.activeSelf);
    }

    #endregion

    #region MonoBehaviour
    protected override void Awake()
    {
        base.Awake();

        foreach (GameObject prefab in m_popupPrefabs)
        {
            // Each popup is reparented under the root, reset to unit scale, placed at its start
            // position and given a zero sizeDelta so it spans its anchors. It then stays inactive
            // until it is opened.
            GameObject popupObj = GameObject.Instantiate(prefab, Vector3.zero, Quaternion.identity) as GameObject;
            PopupBase popup = popupObj.GetComponent<PopupBase>();

            popupObj.transform.SetParent(m_popupsRoot);
            popupObj.GetComponent<RectTransform>().localPosition = Vector3.zero;
            popupObj.GetComponent<RectTransform>().localScale = Vector3.one;
            popupObj.GetComponent<RectTransform>().anchoredPosition = popup.StartPosition;
            popupObj.GetComponent<RectTransform>().sizeDelta = Vector2.zero;

            m_allPopups.Add(popup.GetType(), popup);
            popupObj.SetActive(false);
        }

        m_fsm.Start(BuildFSM(), gameObject);

        Refresh();

        // Runs after Refresh, so in non-debug builds it overrides Refresh's choice and hides all
        // debug panels, toggle buttons and build info.
        if (!BuildConfig.BuildType.Equals("debug"))
        {
            m_buttonToggleDebugPanel.SetActive(false);
            m_buttonToggleDebugNetworkPanel.SetActive(false);
            m_debugPanel.gameObject.SetActive(false);
            m_debugNetworkPanel.gameObject.SetActive(false);
            m_buildInfo.gameObject.SetActive(false);
        }
    }

    private void Update()
    {
        m_fsm.Update();

        if (Input.GetKeyUp(KeyCode.P))
        {
            ToggleDebugPanel();
        }

        if (Input.GetKeyUp(KeyCode.Q))
        {
            Inventory.Instance.RefillSoftLives();
        }

        // Escape goes first to level info, then level failed, then level complete, whichever is
        // open first in that order. Otherwise the most recently opened popup gets it. Popups still
        // sliding in are not in the list yet, and Escape does nothing while the list is empty.
        if (m_openedPopups.Count > 0 && Input.GetKeyUp(KeyCode.Escape))
        {
            if (m_openedPopups.Contains(GetPopup<PopupLevelInfo>()))
            {
                GetPopup<PopupLevelInfo>().OnBackButtonPress();
            }
            else if (m_openedPopups.Contains(GetPopup<PopupLevelFailed>()))
            {
                GetPopup<PopupLevelFailed>().OnBackButtonPress();
            }
            else if (m_openedPopups.Contains(GetPopup<PopupLevelComplete>()))
            {
                GetPopup<PopupLevelComplete>().OnBackButtonPress();
            }
            else
            {
                m_openedPopups[m_openedPopups.Count - 1].OnBackButtonPress();
            }
        }
    }
    #endregion

    #region FSM
    private FSM.State BuildFSM()
    {
        FSM.State stateIdle = new FSM.State() { name = "stateIdle" };
        return stateIdle;
    }
    #endregion

    #region Overlays
    public void ShowPleaseWaitOverlay()
    {
        ShowOverlay(GetOverlayByType(OverlayType.PleaseWait));
    }

    public void HidePleaseWaitOverlay()
    {
        HideOverlay(GetOverlayByType(OverlayType.PleaseWait));
    }

    public void ShowProcessingPurchaseOverlay()
    {
        ShowOverlay(GetOverlayByType(OverlayType.ServerInteraction));
    }

    public void HideProcessingPurchaseOverlay()
    {
        HideOverlay(GetOverlayByType(OverlayType.ServerInteraction));
    }

    public void ShowInvisibleOverlay()
    {
        ShowOverlay(GetOverlayByType(OverlayType.Invisible));
    }

    public void HideInvisibleOverlay()
    {
        HideOverlay(GetOverlayByType(OverlayType.Invisible));
    }

    public bool IsCurtainOverlayActive()
    {
        return m_overlayCurtain.gameObject.activeSelf;
    }

    public void ShowOverlayCurtain(bool force)
    {
        ShowOverlay(m_overlayCurtain, force);
    }

    public void HideOverlayCurtain()
    {
        m_overlayCurtain.Hide(null);
        // Hide gets no callback here, so a timer of one close duration (0.5 s by default)
        // deactivates the curtain instead.
        LeanTween.delayedCall(m_closeDuration, () =>
            {
                m_overlayCurtain.gameObject.SetActive(false);
            }
        );
    }

    public void ShowOverlay(OverlayBase overlay, bool force = false)
    {
        // Skips an overlay that is already active, so a second call leaves a running show
        // untouched.
        if (overlay != null && !overlay.gameObject.activeSelf)
        {
            overlay.gameObject.SetActive(true);
            overlay.Show(force);
        }
    }

    public void HideOverlay(OverlayBase overlay, bool force = false)
    {
        if (overlay != null)
        {
            // force deactivates the overlay at once; otherwise it is deactivated in the callback
            // given to Hide.
            if (force)
            {
                overlay.gameObject.SetActive(false);
            }
            else 
            {
                overlay.Hide(() =>
                    {
                        overlay.gameObject.SetActive(false);
                    }
                );
            }
        }
    }

    public void ShowLoadingScreen(System.Action onCompleteAction, bool force = false)
    {
        // Works only when the curtain overlay carries a LoadingScreen; otherwise nothing happens
        // and onCompleteAction is never called.
        var loadingScreen = m_overlayCurtain.GetComponent<LoadingScreen>();

        if (loadingScreen != null)
        {
            loadingScreen.SetLoadingScreenVisibility();
            loadingScreen.FadeInLoadingScreen(onCompleteAction, force);
        }
    }

    private void ShowOverlay(PopupBase popup)
    {
        ShowOverlay(GetOverlayByPopup(popup));
    }

    private void HideOverlay(PopupBase popup, bool hideOverlay)
    {
        if (hideOverlay)
        {
            // Checks the other opened popups, and one with the same overlay type keeps the overlay
            // visible. For example, with two Gray popups open, closing one leaves the gray overlay
            // up.
            foreach (PopupBase pb in m_openedPopups)
            {
                if (popup.Equals(pb))
                {
                    continue;
                }

                if (popup.OverlayType.Equals(pb.OverlayType))
                {
                    return;
                }
            }

            HideOverlay(GetOverlayByPopup(popup));
        }
    }

    private OverlayBase GetOverlayByPopup(PopupBase popup)
    {
        return GetOverlayByType(popup.OverlayType);
    }

    private OverlayBase GetOverlayByType(OverlayType type)
    {
        switch (type)
        {
            case OverlayType.Gray:                return m_overlayGray;
            case OverlayType.Curtain:             return m_overlayCurtain;
            case OverlayType.Invisible:           return m_overlayInvisible;
            case OverlayType.ServerInteraction:   return m_overlayServerInteraction;
            case OverlayType.PleaseWait:          return m_overlayPleaseWait;
        }

        // None yields null, which both ShowOverlay and HideOverlay ignore.
        return null;
    }
    #endregion
    #region Popups
    public static void ShowPopupsForStartingLevel(int levelIndex)
    {
        PopupManager.Instance.m_overlayCurtain.UpdateModel(levelIndex);

        PopupManager.Instance.GetPopup<PopupLevelInfo>().UpdateModel(levelIndex);
        PopupManager.Instance.GetPopup<PopupLevelInfo>().Open();

        PopupManager.Instance.GetPopup<PopupLevelBrief>().UpdateModel(levelIndex);
        PopupManager.Instance.GetPopup<PopupLevelBrief>().Open();

        LevelManager.LevelParams levelParams = GameManager.Instance.GetLevelParams(levelIndex);
        // Timed levels, with a time limit above 0, get the character challenge popup and all
        // others the leaderboard, shown beside level info and the level brief.
        if (levelParams.m_timeLimit > 0)
        {
            PopupManager.Instance.GetPopup<PopupCharacterChallenge>().UpdateModel(levelIndex, PopupCharacterChallenge.StartingPopup.LevelInfo);
            PopupManager.Instance.GetPopup<PopupCharacterChallenge>().Open();
        }
        else 
        {
            PopupManager.Instance.GetPopup<PopupLeaderboard>().UpdateModel(levelIndex);
            PopupManager.Instance.GetPopup<PopupLeaderboard>().Open();
        }

        Fabric.EventManager.Instance.PostEvent("Play/Map/StartLevelPopup/Show");
    }
    #endregion
    #region Notifications
    public static void ShowPopupNotifications(System.Action onExitClosing = null)
    {
        // When no dialog is due the callback runs at once; otherwise it is passed to the
        // notifications popup through UpdateModel.
        if(GameProgress.Instance.HasToShowNotificationDialog()) 
        {
            PopupManager.Instance.GetPopup<PopupNotifications>().UpdateModel(onExitClosing);
            PopupManager.Instance.GetPopup<PopupNotifications>().Open();
        }
        else if(onExitClosing != null) 
        {
            onExitClosing();
        }
    }
    #endregion

    #region Event system callbacks
    public static bool IsPointerOverUI()
    {
        bool result = false;

        // With touch input, any touch that has not ended or been cancelled and is over UI counts,
        // and the loop stops at the first hit.
        if (EventSystem.current.currentInputModule is TouchInputModule)
        {
            for (int i = 0; i < Input.touchCount; ++i)
            {
                Touch touch = Input.touches[i];
                if (touch.phase != TouchPhase.Canceled && touch.phase != TouchPhase.Ended)
                {
                    if (EventSystem.current.IsPointerOverGameObject(Input.touches[i].fingerId))
                    {
                        result = true;
                        break;
                    }
                }
            }
        }
        // Use mouse input and default event system
        else if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonUp(0) || Input.GetMouseButton(0))
        {
            // The mouse is checked only on frames when the left button is pressed, held or
            // released, so hovering alone returns false.
            result = EventSystem.current.IsPointerOverGameObject();
        }

        return result;
    }
    #endregion
}
