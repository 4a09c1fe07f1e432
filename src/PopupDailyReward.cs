/*
 * Runs a daily reward wheel through a finite state machine that UpdateView rebuilds on every
 * refresh. The machine starts at the free spin, the video spin or a come-back-later state. A spin
 * first asks the server for a result while the wheel speeds up to m_maxVelocity and then turns at
 * constant speed. Once m_lastResponse is filled, the wheel slows down so it stops on the segment
 * of the returned spinnerIndex. The rewarding state shows the win after delays and moves on to the
 * video spin or the come-back-later state. Spin freezes the coin counter, and either the reward
 * display or a failed request unfreezes it.
 */
using System;
using Fabric;
using srv;
using UnityEngine;
using UnityEngine.UI;

public class PopupDailyReward : PopupBase
{
    /// <summary>
    /// Each state's name is also the key that OnMouseDown and UpdateButtons test against
    /// CurrentStateName to decide which input and which controls are live.
    /// </summary>
    private static readonly string m_stateNameComeBackLater = "stateComeBackLater";
    private static readonly string m_stateNameReadyToSpin = "stateReadyToSpin";
    private static readonly string m_stateNameReadyToSpinVideo = "stateReadyToSpinVideo";
    private static readonly string m_stateNameAccelerateSpinning = "stateAccelerateSpinning";
    private static readonly string m_stateNameSpinning = "stateSpinning";
    private static readonly string m_stateNameDecelerateSpinning = "stateDecelerateSpinning";
    private static readonly string m_stateNameRewarding = "stateRewarding";

    [SerializeField] private Button m_buttonSpin;
    [SerializeField] private Button m_buttonSpinVideo;
    [SerializeField] private Button m_buttonClose;
    [SerializeField] private Image m_wheel;
    [SerializeField] private Text m_rewardText;
    [SerializeField] private GameObject m_containerSpinAvailable;
    [SerializeField] private GameObject m_containerSpinUnavailable;
    [SerializeField] private Image m_needle;
    [SerializeField] private Animator m_rewardTextAnimator;
    [SerializeField] private GameObject m_particles;
    [SerializeField] private FSM m_dailyRewardFSM = new FSM();

    /// <summary>
    /// Top wheel speed in degrees per second, since it is multiplied by Time.deltaTime when added
    /// to m_currentAngle.
    /// </summary>
    [SerializeField] private float m_maxVelocity = 360.0f;
    /// <summary>
    /// Added to m_velocity once per frame and not scaled by Time.deltaTime, so with the defaults 2
    /// and 360 the wheel reaches full speed after 180 frames.
    /// </summary>
    [SerializeField] private float m_acceleration = 2.0f;
    /// <summary>
    /// Whole turns added on top of the gap to the target segment when the stopping distance is
    /// computed.
    /// </summary>
    [SerializeField] private int m_fullRotationsBeforeStop = 2;

    /// <summary>
    /// Wheel angle in degrees. The transform gets its negation about z, so growing values turn the
    /// wheel clockwise on screen.
    /// </summary>
    private float m_currentAngle;
    private float m_velocity;
    private float m_degreesToRotate;
    private float m_deceleration;

    /// <summary>
    /// Server result of the current spin. It is null from the start of Spin until the request
    /// succeeds, and while it is null the wheel stays in the constant-speed state.
    /// </summary>
    private SpinDailyResponse m_lastResponse;

    /// <summary>
    /// Lets a press on this object start a spin in either ready state, routed to the free or the
    /// video path; every other state ignores it.
    /// </summary>
    public void OnMouseDown()
    {
        if (m_dailyRewardFSM.CurrentStateName.Equals(m_stateNameReadyToSpin))
        {
            OnSpin();
        }
        else if (m_dailyRewardFSM.CurrentStateName.Equals(m_stateNameReadyToSpinVideo))
        {
            OnSpinVideo();
        }
    }

    public void OnSpin()
    {
        m_dailyRewardFSM.ProcessEvent(Events.DailyStartSpinning);
        Spin(false);
    }

    public void OnSpinVideo()
    {
        if (!AdsManager.Instance.IsVideoRewardReady(AdsManager.PlacementVideoSpin))
        {
            PopupManager.Instance.GetPopup<PopupGenericError>().UpdateModel(PopupGenericError.Mode.OtherError);
            PopupManager.Instance.GetPopup<PopupGenericError>().Open();
            return;
        }
        // Hiding the video button before the ad plays keeps it from being pressed again while the
        // ad is pending.
        m_buttonSpinVideo.gameObject.SetActive(false);
        PopupManager.Instance.ShowPleaseWaitOverlay();
        AdsManager.Instance.ShowVideoAd(AdsManager.PlacementVideoSpin, (result) =>
        {
            // Any result other than Success or Fail neither spins nor shows an error. Only the
            // wait overlay is hidden.
            if (result == AdsManager.Result.Success)
            {
                m_dailyRewardFSM.ProcessEvent(Events.DailyStartSpinning);
                Spin(true);
            }
            else if (result == AdsManager.Result.Fail)
            {
                PopupManager.Instance.GetPopup<PopupGenericError>().UpdateModel(PopupGenericError.Mode.OtherError);
                PopupManager.Instance.GetPopup<PopupGenericError>().Open();
            }
            PopupManager.Instance.HidePleaseWaitOverlay();
        });
    }

    protected override void UpdateView()
    {
        base.UpdateView();
        // A fresh set of states is built on every view update, so the start state reflects the
        // current spin and ad availability each time the popup refreshes.
        m_dailyRewardFSM.Start(BuildFSM(), gameObject);
    }

    FSM.State BuildFSM()
    {
        FSM.State stateComeBackLater = new FSM.State { fsm = m_dailyRewardFSM, name = m_stateNameComeBackLater, onEnter = UpdateButtons };
        FSM.State stateReadyToSpin = new FSM.State { fsm = m_dailyRewardFSM, name = m_stateNameReadyToSpin, onEnter = UpdateButtons };
        FSM.State stateReadyToSpinVideo = new FSM.State { fsm = m_dailyRewardFSM, name = m_stateNameReadyToSpinVideo, onEnter = UpdateButtons };
        FSM.State stateAccelerateSpinning = new FSM.State { fsm = m_dailyRewardFSM, name = m_stateNameAccelerateSpinning, onEnter = OnEnterAccelerateSpinning, onUpdate = UpdateAccelerateSpinning };
        FSM.State stateSpinning = new FSM.State { fsm = m_dailyRewardFSM, name = m_stateNameSpinning, onUpdate = UpdateSpinning };
        FSM.State stateDecelerateSpinning = new FSM.State { fsm = m_dailyRewardFSM, name = m_stateNameDecelerateSpinning, onEnter = OnEnterDecelerateSpinning, onUpdate = UpdateDecelerateSpinning };
        FSM.State stateRewarding = new FSM.State { fsm = m_dailyRewardFSM, name = m_stateNameRewarding, onEnter = OnEnterRewarding, onExit = UpdateButtons};

        stateReadyToSpin.AddTransition(new FSM.Transition { to = stateAccelerateSpinning, processEvent = (eventId) => { return eventId == Events.DailyStartSpinning; } });
        stateReadyToSpinVideo.AddTransition(new FSM.Transition { to = stateAccelerateSpinning, processEvent = (eventId) => { return eventId == Events.DailyStartSpinning; } });
        stateAccelerateSpinning.AddTransition(new FSM.Transition { to = stateSpinning, processEvent = (eventId) => { return eventId == Events.AnimationComplete; } });
        // This transition has no event and fires by condition once Spin's callback stores a
        // response, so the wheel keeps turning at full speed for as long as the request takes.
        stateSpinning.AddTransition(new FSM.Transition { to = stateDecelerateSpinning, condition = (f, t) =>
        {
            return m_lastResponse != null;
        } });
        // Only the spinning state has a transition on DailySpinningFailed, so the event moves
        // nothing while the wheel is still accelerating.
        stateSpinning.AddTransition(new FSM.Transition { to = stateReadyToSpinVideo, processEvent = (eventId) => { return eventId == Events.DailySpinningFailed; } });
        stateDecelerateSpinning.AddTransition(new FSM.Transition { to = stateRewarding, processEvent = (eventId) => { return eventId == Events.AnimationComplete; } });
        // No transition leads back to the free spin state; only BuildFSM can start there.
        stateRewarding.AddTransition(new FSM.Transition { to = stateReadyToSpinVideo, processEvent = (eventId) => { return eventId == Events.AnimationComplete; } });
        stateRewarding.AddTransition(new FSM.Transition { to = stateComeBackLater, processEvent = (eventId) => { return eventId == Events.DailySpinnerNoVideoAvailable; } });

        // A free spin wins over a video spin. With neither available, the popup opens in the
        // come-back-later state.
        if (GameProgress.Instance.IsDailyRewardSpinAvailable)
        {
            return stateReadyToSpin;
        }

        if (AdsManager.Instance.IsVideoRewardReady(AdsManager.PlacementVideoSpin))
        {
            return stateReadyToSpinVideo;
        }

        return stateComeBackLater;
    }

    protected override void Update()
    {
        base.Update();
        m_dailyRewardFSM.Update();
    }

    void OnEnterAccelerateSpinning(FSM.State state)
    {
        Fabric.EventManager.Instance.PostEvent("Play/UI/DailyReward/StartSpin", EventAction.PlaySound);
        UpdateButtons(state);
        // Starting from the wheel's present rotation avoids a snap. eulerAngles.z lies in [0,
        // 360), so the angle starts in (-360, 0].
        m_currentAngle = -m_wheel.gameObject.transform.localRotation.eulerAngles.z;
        m_velocity = 0.0f;
    }

    void UpdateAccelerateSpinning(FSM.State state)
    {
        m_wheel.gameObject.transform.localRotation = Quaternion.Euler(0, 0, -m_currentAngle);
        m_currentAngle += m_velocity * Time.deltaTime;
        m_velocity += m_acceleration;
        // Reaching the cap clamps the velocity and fires AnimationComplete, which hands over to
        // the constant-speed state.
        if ( m_velocity >= m_maxVelocity)
        {
            m_velocity = m_maxVelocity;
            m_dailyRewardFSM.ProcessEvent(Events.AnimationComplete);
        }
    }

    void UpdateSpinning(FSM.State state)
    {
        m_currentAngle += m_velocity * Time.deltaTime;
        m_wheel.gameObject.transform.localRotation = Quaternion.Euler(0, 0, -m_currentAngle); 
    }

    void OnEnterDecelerateSpinning(FSM.State state)
    {
        Fabric.EventManager.Instance.PostEvent("Stop/UI/DailyReward/StopSpin", EventAction.StopSound);
        // Wrapping to one turn keeps the stopping distance small. C# % keeps the sign of the
        // dividend, so a negative angle stays negative.
        m_currentAngle = m_currentAngle % 360.0f;
        // Example with the defaults: index 0 gives a target of 180, and a wrapped angle of 100
        // gives 2 * 360 + 80 = 800 degrees to go.
        m_degreesToRotate =     m_fullRotationsBeforeStop * 360.0f + 
                                (AngleBySpinnerIndex(m_lastResponse.spinnerIndex) - m_currentAngle);

        // From v² = 2ad: with v = 360 and d = 800 the deceleration is 129600 / 1600 = 81 degrees
        // per second squared, so the wheel stops after about 4.44 seconds.
        m_deceleration = m_velocity * m_velocity / (2.0f * m_degreesToRotate);
    }

    void UpdateDecelerateSpinning(FSM.State state)
    {
        float oldVelocity = m_velocity;
        m_velocity = m_velocity - m_deceleration * Time.deltaTime;
        // Advancing by the mean of the old and new velocity integrates constant deceleration
        // exactly for each step, so the distance travelled follows m_degreesToRotate whatever the
        // frame time.
        m_currentAngle += (oldVelocity + m_velocity) * 0.5f * Time.deltaTime;
        m_wheel.gameObject.transform.localRotation = Quaternion.Euler(0, 0, -m_currentAngle);

        // The stop is detected after the step in which velocity reaches or passes zero, and that
        // step still moves the wheel.
        if (m_velocity <= 0)
        {
            m_dailyRewardFSM.ProcessEvent(Events.AnimationComplete);
        }
    }

    void OnEnterRewarding(FSM.State state)
    {
        // At 1 second the win is shown and the coin counter is unfrozen. At 3 seconds the
        // particles stop and the state machine moves on.
        float delay = 1.0f;
        LeanTween.delayedCall(delay, () =>
        {
            Fabric.EventManager.Instance.PostEvent("Play/UI/DailyReward/Received", EventAction.PlaySound);
            m_rewardText.text = m_lastResponse.winAmount.ToString();
            m_rewardTextAnimator.SetTrigger("FlyOff");
            EventManager.SendSimpleEvent(Events.CoinsCounterUnfreeze);
            m_particles.SetActive(true);
        });

        LeanTween.delayedCall(delay * 3.0f, () =>
        {
            m_particles.SetActive(false);
            UpdateButtons(state);
            // With a video ad ready, the next spin is offered as a video spin; otherwise the popup
            // switches to come-back-later.
            if (AdsManager.Instance.IsVideoRewardReady(AdsManager.PlacementVideoSpin))
            {
                m_dailyRewardFSM.ProcessEvent(Events.AnimationComplete);
            }
            else
            {
                m_dailyRewardFSM.ProcessEvent(Events.DailySpinnerNoVideoAvailable);
            }
        });
    }

    void UpdateButtons(FSM.State state)
    {
        // Come-back-later shows only the unavailable container and the close button. Each ready
        // state shows its own spin button plus close. The spinning and rewarding states hide all
        // three buttons.
        m_containerSpinUnavailable.SetActive(m_dailyRewardFSM.CurrentStateName.Equals(m_stateNameComeBackLater));
        m_containerSpinAvailable.SetActive(!m_dailyRewardFSM.CurrentStateName.Equals(m_stateNameComeBackLater));

        m_buttonSpin.gameObject.SetActive(m_dailyRewardFSM.CurrentStateName.Equals(m_stateNameReadyToSpin));
        m_buttonSpinVideo.gameObject.SetActive(m_dailyRewardFSM.CurrentStateName.Equals(m_stateNameReadyToSpinVideo));

        bool closeButtonActive = m_dailyRewardFSM.CurrentStateName.Equals(m_stateNameReadyToSpin) || m_dailyRewardFSM.CurrentStateName.Equals(m_stateNameReadyToSpinVideo) || m_dailyRewardFSM.CurrentStateName.Equals(m_stateNameComeBackLater);
        m_buttonClose.gameObject.SetActive(closeButtonActive);
    }

    private float AngleBySpinnerIndex(int spinnerIndex)
    {
        // Five equal segments of 72 degrees. 180 is 2 * 72 + 36, so index 0 gives 180, index 1
        // gives 252 and index 4 gives 468.
        float anglePerRect = 360.0f / 5.0f;
        float startAngle = 2 * anglePerRect + (anglePerRect / 2.0f);
        return startAngle + anglePerRect * spinnerIndex;
    }

    private void Spin(bool isVideo)
    {
        // Clearing the previous result first keeps the spinning state from decelerating toward an
        // old spinnerIndex.
        m_lastResponse = null;
        EventManager.SendSimpleEvent(Events.CoinsCounterFreeze);
        GameClient.Instance.SpinDailyReward(isVideo, (err, data) =>
        {
            if(err.Equals(GameRequestError.NoError))
            {
                GameAnalytics.DailyRewardClaimed( isVideo ? "ads" : "daily" , data.winAmount);
                m_lastResponse = data;
            }
            else
            {
                // On failure the coin counter is unfrozen, and the error popup is opened only from
                // the Close callback.
                m_dailyRewardFSM.ProcessEvent(Events.DailySpinningFailed);
                EventManager.SendSimpleEvent(Events.CoinsCounterUnfreeze);
                Close(() =>
                {
                    PopupManager.Instance.GetPopup<PopupGenericError>().UpdateModel(PopupGenericError.Mode.OtherError, err.ToString());
                    PopupManager.Instance.GetPopup<PopupGenericError>().Open();
                });
            }
            GameClient.Instance.PlayerStatus();
        });
    }
}
