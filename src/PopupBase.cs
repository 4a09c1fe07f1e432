/*
 * Gives every popup a four-state lifecycle and shared helpers. Awake moves the popup to its
 * off-screen start position and starts a state machine built by BuildFSM. Closed goes to opening
 * on an open event, opening goes to opened and closing goes to closed when an animation-complete
 * event arrives, and opened goes to closing on a close event. Entering opening refreshes the view
 * and hands the popup to the popup manager, and entering closing asks the manager to close it;
 * OnOpened and OnClosed feed the completion events back in. Subclasses hook into the states
 * through the virtual enter and exit methods, and use Buy and the error helpers for purchases.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

//base class for all popups. stores and handles the FSM so inheriting popups can concentrate on their own logic
public class PopupBase : MonoBehaviour
{
    /// <summary>
    /// When set, Open shows the no-internet error instead of opening while the device has no
    /// network.
    /// </summary>
    [SerializeField] private bool m_isInternetRequired;
    [SerializeField] private bool m_isUsingDynamicOverlay;

    [SerializeField] private FSM m_fsm = new FSM();

    [SerializeField] private PopupManager.OverlayType m_overlayType = PopupManager.OverlayType.Gray;

    [SerializeField] private PopupManager.Direction m_openDirection  = PopupManager.Direction.Right;
    [SerializeField] private PopupManager.Direction m_closeDirection = PopupManager.Direction.Left;

    protected RectTransform m_rectTransform;

    [SerializeField] private bool m_isControllingCounters = true;

    /// <summary>
    /// Callback run once when the closing state is exited, that is, after the popup has fully
    /// closed.
    /// </summary>
    protected Action m_onExitClosing;

    private static readonly string m_stateClosedName = "stateClosed";
    private static readonly string m_stateOpeningName = "stateOpening";
    private static readonly string m_stateOpenedName = "stateOpened";
    private static readonly string m_stateClosingName = "stateClosing";

    //this controls the hide and show of overlays after popups are closed
    private bool m_hideOverlay = true;

    #region Public interface
    public Vector2 OriginalPosition
    {
        get
        {
            return Vector2.zero;
        }
    }

    /// <summary>
    /// Off-screen point the popup slides in from: one PopupManager width or height away, on the
    /// side opposite the open direction. With a manager 1080 wide, opening to the right starts at
    /// (-1080, 0).
    /// </summary>
    public Vector2 StartPosition
    {
        get
        {
            float x = SingletonMonoBehaviour<PopupManager>.Instance.gameObject.transform.GetComponent<RectTransform>().sizeDelta.x;
            float y = SingletonMonoBehaviour<PopupManager>.Instance.gameObject.transform.GetComponent<RectTransform>().sizeDelta.y;

            switch (m_openDirection)
            {
                case PopupManager.Direction.Right:
                    return new Vector2(-x, 0);

                case PopupManager.Direction.Left:
                    return new Vector2(x, 0);

                case PopupManager.Direction.Up:
                    return new Vector2(0, -y);

                case PopupManager.Direction.Down:
                    return new Vector2(0, y);

                case PopupManager.Direction.None:
                default:
                    return new Vector2(0, 0);
            }
        }
    }

    /// <summary>
    /// Point the popup slides out to, on the same side as the close direction. With a width of
    /// 1080, closing to the left ends at (-1080, 0); None or any other value gives the centre.
    /// </summary>
    public Vector2 EndPosition
    {
        get
        {
            float x = SingletonMonoBehaviour<PopupManager>.Instance.gameObject.transform.GetComponent<RectTransform>().sizeDelta.x;
            float y = SingletonMonoBehaviour<PopupManager>.Instance.gameObject.transform.GetComponent<RectTransform>().sizeDelta.y;

            switch (m_closeDirection)
            {
                case PopupManager.Direction.Right:
                    return new Vector2(x, 0);

                case PopupManager.Direction.Left:
                    return new Vector2(-x, 0);

                case PopupManager.Direction.Up:
                    return new Vector2(0, y);

                case PopupManager.Direction.Down:
                    return new Vector2(0, -y);

                case PopupManager.Direction.None:
                default:
                    return new Vector2(0, 0);
            }
        }
    }

    public PopupManager.OverlayType OverlayType
    {
        get { return m_overlayType; }
    }

    protected virtual void UpdateView()
    {
    }

    public bool IsControllingCounters
    {
        get { return m_isControllingCounters; }
    }

    public bool IsUsingDynamicOverlay
    {
        get { return m_isUsingDynamicOverlay; }
    }

    /// <summary>
    /// The reachability check happens before the state machine sees any event, so an offline
    /// request leaves the popup's state unchanged. The caller's onError becomes the error popup's
    /// callback.
    /// </summary>
    public void Open(Action onError = null)
    {
        if (m_isInternetRequired && Application.internetReachability == NetworkReachability.NotReachable)
        {
            SingletonMonoBehaviour<PopupManager>.Instance.GetPopup<PopupGenericError>().UpdateModel(PopupGenericError.Mode.NoInternetConnection, "TID_GENERIC_ERROR_NO_INTERNET", onError);
            SingletonMonoBehaviour<PopupManager>.Instance.GetPopup<PopupGenericError>().Open();
        }
        else
        {
            m_fsm.ProcessEvent(Events.OpenPopup);
        }
    }

    public void Close()
    {
        m_fsm.ProcessEvent(Events.ClosePopup);
    }

    public void OnOpened()
    {
        m_fsm.ProcessEvent(Events.AnimationComplete);
    }

    /// <summary>
    /// Both completion hooks raise the same event; the current state decides whether it finishes
    /// opening or finishes closing.
    /// </summary>
    public void OnClosed()
    {
        m_fsm.ProcessEvent(Events.AnimationComplete);
    }

    public void Close(Action onFinished)
    {
        m_onExitClosing = onFinished;
        m_fsm.ProcessEvent(Events.ClosePopup);
    }

    /// <summary>
    /// Lets one close keep the overlay up, as HandleNotEnoughCoins does.
    /// </summary>
    public void Close(bool hideOverlay)
    {
        m_hideOverlay = hideOverlay;
        m_fsm.ProcessEvent(Events.ClosePopup);
    }

    public void Close(Action onFinished, bool hideOverlay)
    {
        m_onExitClosing = onFinished;
        m_hideOverlay = hideOverlay;
        m_fsm.ProcessEvent(Events.ClosePopup);
    }
    #endregion

    #region Status methods
    /// <summary>
    /// The state is compared by name against the names given in BuildFSM.
    /// </summary>
    public bool IsOpened()
    {
        return m_fsm.CurrentStateName.Equals(m_stateOpenedName);
    }

    protected bool IsClosed()
    {
        return m_fsm.CurrentStateName.Equals(m_stateClosedName);
    }
    #endregion

    #region Error handling
    /// <summary>
    /// The local coin count is checked first, so a player who cannot afford the price gets the
    /// not-enough handler without a server call. Otherwise the purchase goes to the server behind a
    /// processing overlay. A business-logic error is treated as not enough coins, and any other
    /// error goes to the generic handler as text. The overlay is hidden after whichever handler
    /// ran.
    /// </summary>
    protected void Buy(int price, string itemProductId, int discount, Action handleNotEnoughCoins, Action handleSuccess, Action<String> handleGenericError)
    {
        if (SingletonMonoBehaviour<Inventory, SingletonPolicyDontDestroy>.Instance.CanSpendHardCoins(price))
        {
            SingletonMonoBehaviour<PopupManager>.Instance.ShowProcessingPurchaseOverlay();

            GameClient.Instance.BuyItem(itemProductId, discount, (GameRequestError err, string itemProdId) =>
            {
                switch (err)
                {
                    case GameRequestError.NoError:
						handleSuccess();
                        break;

                    case GameRequestError.HttpErrorBusinessLogic: //the user didn't have enough coins
						handleNotEnoughCoins();
                        break;

                    default:
						handleGenericError(err.ToString());
                        break;
                }

                SingletonMonoBehaviour<PopupManager>.Instance.HideProcessingPurchaseOverlay();
            });
        }
        else
        {
            handleNotEnoughCoins();
        }
    }

    /// <summary>
    /// Closes this popup first and opens the generic error only once closing has finished.
    /// </summary>
    protected void HandleGenericError(String error, Action onClose = null)
    {
        Close(() =>
        {
            SingletonMonoBehaviour<PopupManager>.Instance.GetPopup<PopupGenericError>().UpdateModel(PopupGenericError.Mode.OtherError, error, onClose);
            SingletonMonoBehaviour<PopupManager>.Instance.GetPopup<PopupGenericError>().Open();
        });
    }

    /// <summary>
    /// Closes without hiding the overlay, so it stays up for the next popup. The missing amount is
    /// the absolute difference, so needing 50 with 30 in hand gives 20. A product is then picked as
    /// the game config says: either the most popular one, or the smallest one covering the
    /// shortfall. Without a product the player sees the no-internet error instead of the offer.
    /// </summary>
    protected void HandleNotEnoughCoins(int coinsRequired, System.Action onBuyCallback, System.Action onRejectCallback = null)
    {
        Close(() =>
        {
            int missingCoins = Mathf.Abs(coinsRequired - SingletonMonoBehaviour<Inventory, SingletonPolicyDontDestroy>.Instance.HardCoinsCount);

            PaymentService.Product product = null;

            if (SingletonMonoBehaviour<GameConfig, SingletonPolicyDontDestroy>.Instance.OfferMostPopularInNotEnoughCoins)
            {
                product = PopupUtils.GetMostPopularProduct();
            }
            else
            {
                product = PopupUtils.GetMinimumProductByMissingCoins(missingCoins);
            }

            if (product == null)
            {
                SingletonMonoBehaviour<PopupManager>.Instance.GetPopup<PopupGenericError>().UpdateModel(PopupGenericError.Mode.NoInternetConnection, "TID_GENERIC_ERROR_NO_INTERNET", onRejectCallback);
                SingletonMonoBehaviour<PopupManager>.Instance.GetPopup<PopupGenericError>().Open();
            }
            else
            {
                SingletonMonoBehaviour<PopupManager>.Instance.GetPopup<PopupNotEnoughCoins>().UpdateModel(missingCoins, product, onBuyCallback, onRejectCallback);
                SingletonMonoBehaviour<PopupManager>.Instance.GetPopup<PopupNotEnoughCoins>().Open();
            }
        }, false);
    }
    #endregion

    /// <summary>
    /// The popup starts parked at its start position, and the state machine begins in the closed
    /// state returned by BuildFSM.
    /// </summary>
    protected virtual void Awake()
    {
        m_rectTransform = GetComponent<RectTransform>();
        m_rectTransform.localPosition = StartPosition;

        m_fsm.Start(BuildFSM(), gameObject);
    }

    /// <summary>
    /// The state machine advances only through this per-frame call, so a subclass that overrides it
    /// must call the base to keep it running.
    /// </summary>
    protected virtual void Update()
    {
        m_fsm.Update();
    }

    public virtual void OnBackButtonPress()
    {
        Close();
    }

    /// <summary>
    /// Each state has a single outgoing transition, so the machine cycles closed, opening, opened,
    /// closing in that order. An event that matches no transition of the current state follows none
    /// of these paths.
    /// </summary>
    private FSM.State BuildFSM()
    {
        FSM.State stateClosed =
            new FSM.State
            {
                name = m_stateClosedName,
                fsm = m_fsm,
                onEnter = OnEnterClosed,
                onExit = OnExitClosed
            };

        FSM.State stateOpening =
            new FSM.State
            {
                name = m_stateOpeningName,
                fsm = m_fsm,
                onEnter = OnEnterOpening,
                onExit = OnExitOpening
            };

        FSM.State stateOpened =
            new FSM.State
            {
                name = m_stateOpenedName,
                fsm = m_fsm,
                onEnter = OnEnterOpened,
                onExit = OnExitOpened
            };

        FSM.State stateClosing =
            new FSM.State
            {
                name = m_stateClosingName,
                fsm = m_fsm,
                onEnter = OnEnterClosing,
                onExit = OnExitClosing
            };

        stateClosed.AddTransition(new FSM.Transition
        {
            to = stateOpening,
            processEvent = (Events eventId) =>
            {
                return eventId == Events.OpenPopup;
            }
        });

        stateOpening.AddTransition(new FSM.Transition
        {
            to = stateOpened,
            processEvent = (Events eventId) =>
            {
                return eventId == Events.AnimationComplete;
            }
        });

        stateOpened.AddTransition(new FSM.Transition
        {
            to = stateClosing,
            processEvent = (Events eventId) =>
            {
                return eventId == Events.ClosePopup;
            }
        });

        stateClosing.AddTransition(new FSM.Transition
        {
            to = stateClosed,
            processEvent = (Events eventId) =>
            {
                return eventId == Events.AnimationComplete;
            }
        });

        return stateClosed;
    }

    #region Overrides
    protected virtual void OnExitOpening(FSM.State state)
    {
    }

    protected virtual void OnEnterOpened(FSM.State state)
    {
    }

    protected virtual void OnExitOpened(FSM.State state)
    {
    }

    protected virtual void OnEnterClosed(FSM.State state)
    {
    }

    protected virtual void OnExitClosed(FSM.State state)
    {
    }

    /// <summary>
    /// The view is filled before the manager shows the popup. A localisation listener is connected
    /// so texts are rebuilt if the language reloads while the popup is up; OnExitClosing
    /// disconnects it.
    /// </summary>
    protected virtual void OnEnterOpening(FSM.State state)
    {
        Fabric.EventManager.Instance.PostEvent("Play/Map/Popup/Show", Fabric.EventAction.PlaySound);
        UpdateView();

        SingletonMonoBehaviour<PopupManager>.Instance.OpenPopup(this);

        EventManager.Connect<LocalizationReloaded>(OnLocalizationReloaded);
    }

    protected virtual void OnEnterClosing(FSM.State state)
    {
        Fabric.EventManager.Instance.PostEvent("Play/Map/Popup/Hide", Fabric.EventAction.PlaySound);
        // The flag is reset right after use, so a later plain Close hides the overlay again.
        SingletonMonoBehaviour<PopupManager>.Instance.ClosePopup(this, m_hideOverlay);
		m_hideOverlay = true;
    }

    protected virtual void OnExitClosing(FSM.State state)
    {
        EventManager.Disconnect<LocalizationReloaded>(OnLocalizationReloaded);

        // The callback is cleared after running, so it fires once per close.
        if (m_onExitClosing != null)
        {
            m_onExitClosing();
            m_onExitClosing = null;
        }
    }
    #endregion

    private void OnLocalizationReloaded(LocalizationReloaded e)
    {
        UpdateView();
    }

    /// <summary>
    /// Cancelling first stops the looping wobble from ShowButton along with hiding the button.
    /// </summary>
    protected static void HideButtonImmediate(Button button)
    {
        LeanTween.cancel(button.gameObject);
        button.gameObject.SetActive(false);
    }

    /// <summary>
    /// The button pops in from zero scale with an elastic ease and then starts wobbling.
    /// </summary>
    protected void ShowButton(Button button)
    {
        button.gameObject.SetActive(true);
        button.gameObject.transform.localScale = Vector2.zero;
        LeanTween.scale(button.gameObject, Vector3.one, SingletonMonoBehaviour<PopupManager>.Instance.ButtonShowDuration).setEase(LeanTweenType.easeOutElastic).setOnComplete(() =>
        {
            WobbleButton(button);
        });
    }

    /// <summary>
    /// Both axes ping-pong between their current scale and the maximum. The vertical loop starts
    /// half a show-duration later, so the two axes move out of step.
    /// </summary>
    private void WobbleButton(Button button)
    {
        LeanTween.scaleX(button.gameObject, SingletonMonoBehaviour<PopupManager>.Instance.ButtonMaxScale, SingletonMonoBehaviour<PopupManager>.Instance.ButtonWobbleTime).setLoopPingPong().setEase(LeanTweenType.easeInSine);
        LeanTween.delayedCall(SingletonMonoBehaviour<PopupManager>.Instance.ButtonShowDuration / 2f, () =>
        {
            LeanTween.scaleY(button.gameObject, SingletonMonoBehaviour<PopupManager>.Instance.ButtonMaxScale, SingletonMonoBehaviour<PopupManager>.Instance.ButtonWobbleTime).setLoopPingPong().setEase(LeanTweenType.easeInSine);
        });
    }

    public void ButtonClickSound()
    {
        Fabric.EventManager.Instance.PostEvent("Play/UI/Button/Click", Fabric.EventAction.PlaySound);
    }
}
