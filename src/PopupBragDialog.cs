/*
 * Drives the popup shown after a brag challenge, failed or won. UpdateModel caches the mode,
 * contract and friend. UpdateView then builds and starts a small state machine, entering either
 * the failure or the claim-rewards state. Each state's entry handler sets the text, buttons and
 * loading indicator by comparing the current state name. Claiming goes straight to the brag-back
 * state when a reward is already in the inventory. Otherwise it enters a waiting state whose
 * coroutine polls for the reward, and closing stops that coroutine. Bragging back messages the
 * friend and closes the popup whether or not the request succeeded.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using Fabric;

public class PopupBragDialog : PopupBase
{
    public enum BragMode
    {
        BragFailure,
        BragSuccess,
    }

    /// <summary>
    /// These strings both name the FSM states and are what the view methods compare
    /// CurrentStateName against to choose text, buttons and the loading indicator.
    /// </summary>
    static readonly string m_stateFailureName = "stateFailure";
    static readonly string m_stateClaimRewardsName = "stateClaimRewards";
    static readonly string m_stateBragBackName = "stateBragBack";
    static readonly string m_stateWaitForRewards = "stateWaitForRewards";

    [SerializeField]
    private FSM m_bragFSM = new FSM();

    private BragMode m_mode;

    private SocialFriend m_socialFriend;
    private GameManager.BragContract m_bragContract;

    [SerializeField]
    private AvatarSprite m_avatarSprite;
    [SerializeField]
    private Text m_text;
    [SerializeField]
    private Button m_buttonOk;
    [SerializeField]
    private Button m_buttonClaim;
    [SerializeField]
    private Button m_buttonBrag;
    [SerializeField]
    private Button m_buttonClose;

    [SerializeField]
    private GameObject m_loading;

    /// <summary>
    /// Stays null until the waiting state has been entered, so OnEnterClosing only stops a
    /// coroutine that was actually started.
    /// </summary>
    private Coroutine m_waitForRewardsCoroutine;

    /// <summary>
    /// Must run before UpdateView, because BuildFSM reads m_mode and the avatar and brag message
    /// read m_socialFriend.
    /// </summary>
    public void UpdateModel(BragMode mode, GameManager.BragContract bragContract)
    {
        m_mode = mode;
        m_socialFriend = bragContract.GetSocialFriend();
        m_bragContract = bragContract;
    }

    protected override void UpdateView()
    {
        base.UpdateView();

        // A fresh state graph is built on every view update, so the start state always reflects
        // the current m_mode.
        m_bragFSM.Start(BuildFSM(), gameObject);

        m_avatarSprite.SetSocialFriend(m_socialFriend);
    }

    protected override void OnEnterClosing(FSM.State state)
    {
        base.OnEnterClosing(state);
        if (m_waitForRewardsCoroutine != null)
        {
            StopCoroutine(m_waitForRewardsCoroutine);
        }
    }

    /// <summary>
    /// Failure has no transitions. Claim-rewards goes to waiting on BragWaitForReward, or to
    /// brag-back on BragRewardClaimed. Waiting goes to brag-back on BragRewardClaimed, and
    /// brag-back has no exits.
    /// </summary>
    private FSM.State BuildFSM()
    {
        FSM.State stateFailure = new FSM.State
        {
            fsm = m_bragFSM,
            name = m_stateFailureName,
            onEnter = UpdateVisuals
        };

        FSM.State stateClaimRewards = new FSM.State
        {
            fsm = m_bragFSM,
            name = m_stateClaimRewardsName,
            onEnter = UpdateVisuals
        };

        FSM.State stateBragBack = new FSM.State
        {
            fsm = m_bragFSM,
            name = m_stateBragBackName,
            onEnter = UpdateVisuals
        };

        FSM.State stateWaitForRewards = new FSM.State
        {
            fsm = m_bragFSM,
            name = m_stateWaitForRewards,
            onEnter = OnEnterWaitForRewards

        };

        stateClaimRewards.AddTransition(new FSM.Transition
        {
            to = stateWaitForRewards,
            processEvent = (eventId) =>
            {
                return eventId == Events.BragWaitForReward;
            }
        });

        stateClaimRewards.AddTransition(new FSM.Transition
        {
            to = stateBragBack,
            processEvent = (eventId) =>
            {
                return eventId == Events.BragRewardClaimed;
            }
        });

        stateWaitForRewards.AddTransition(new FSM.Transition
        {
            to = stateBragBack,
            processEvent = (eventId) =>
            {
                return eventId == Events.BragRewardClaimed;
            }
        });

        // BragSuccess starts in claim-rewards; BragFailure starts in failure.
        return (m_mode == BragMode.BragSuccess) ? stateClaimRewards : stateFailure;
    }


    private void OnEnterWaitForRewards(FSM.State state)
    {
        UpdateVisuals(state);
        // The handle is stored so that closing the popup can stop the polling loop.
        m_waitForRewardsCoroutine = StartCoroutine(WaitForReward());
    }

    private void UpdateVisuals(FSM.State state)
    {
        // The loading indicator is visible only while the state is waiting for rewards.
        m_loading.SetActive(m_bragFSM.CurrentStateName.Equals(m_stateWaitForRewards));

        UpdateDescription();
        UpdateButtons();
    }

    private void UpdateDescription()
    {
        if (m_bragFSM.CurrentStateName.Equals(m_stateFailureName))
        {
            m_text.text = Localizer.Instance.Resolve("TID_BRAG_FAILURE").translation;
        }
        else if (m_bragFSM.CurrentStateName.Equals(m_stateClaimRewardsName))
        {
            m_text.text = Localizer.Instance.Resolve("TID_BRAG_SUCCEEDED").translation;
        }
        else if (m_bragFSM.CurrentStateName.Equals(m_stateWaitForRewards))
        {
            m_text.text = string.Empty;
        }
        else if (m_bragFSM.CurrentStateName.Equals(m_stateBragBackName))
        {
            string text = Localizer.Instance.Resolve("TID_BRAG_BACK").translation;
            // The reward's coin count fills the {0} slot of the localized text, so with coins = 3
            // the string gets 3.
            m_text.text = string.Format(text, Inventory.Instance.LastReward.coins);
        }
    }

    private void UpdateButtons()
    {
        // Ok shows only in failure and Claim only in claim-rewards; Brag and Close both show in
        // brag-back, and waiting shows none.
        m_buttonOk.gameObject.SetActive(m_bragFSM.CurrentStateName.Equals(m_stateFailureName));
        m_buttonClaim.gameObject.SetActive(m_bragFSM.CurrentStateName.Equals(m_stateClaimRewardsName));
        m_buttonBrag.gameObject.SetActive(m_bragFSM.CurrentStateName.Equals(m_stateBragBackName));
        m_buttonClose.gameObject.SetActive(m_bragFSM.CurrentStateName.Equals(m_stateBragBackName));
    }

    public void OnButtonOk()
    {
        Close();
    }

    public void OnButtonBrag()
    {
        // Hidden while the message request is outstanding; it is re-shown only if the request
        // returns an error.
        m_buttonBrag.gameObject.SetActive(false);
        PopupManager.Instance.ShowPleaseWaitOverlay();

        // Sends the friend a LEVEL_BRAGGING message with the count 1 and the data name of the
        // current level.
        GameClient.Instance.MessageFriend(m_socialFriend.SocialId, "LEVEL_BRAGGING",
            1, GameManager.Instance.GetLevelDataNameByLevelIndex(GameManager.Instance.CurrentLevelIndex),
            delegate(GameRequestError err, srv.Messages data)
        {
            if (err == GameRequestError.None)
            {
                AchievementManager.Instance.ReportUnlocked("sendbrag");

                PopupMessages.SendFacebookRequest(new string[] { m_socialFriend.SocialId }, PopupMessages.FacebookRequestType.Brag);

                PopupManager.Instance.GetPopup<PopupLeaderboard>().Refresh();

                GameAnalytics.SocialNetworkRequestSent(
                    new string[] { m_socialFriend.SocialId },
                    "brag", false, "bragPopup");
            }
            else
            {
                m_buttonBrag.gameObject.SetActive(true);
            }

            PopupManager.Instance.HidePleaseWaitOverlay();

            // Runs on both success and error, so the popup closes once the request returns either
            // way.
            Close();
        }
        );
    }

    public void OnButtonClaim()
    {
        // With no reward yet, the popup switches to the waiting state, whose entry starts polling.
        // With a reward present, it logs the analytics and moves straight to brag-back.
        if (Inventory.Instance.LastReward == null)
        {
            m_bragFSM.ProcessEvent(Events.BragWaitForReward);
        }
        else
        {
            GameAnalytics.BragChallengeCompleted(m_bragContract, Inventory.Instance.LastReward);

            if (Inventory.Instance.LastReward != null)
            {
                GameAnalytics.InventoryGain(GameConfig.ItemTypes.Hearts.ToString(),
                    string.Empty, 0, 1, 0, "brag");
            }

            m_bragFSM.ProcessEvent(Events.BragRewardClaimed);
        }

    }

    IEnumerator WaitForReward()
    {
        // Counts the one-second waits made while LastReward stays null.
        int secondsWaiting = 0;

        while (Inventory.Instance.LastReward == null)
        {
            yield return new WaitForSeconds(1.0f);
            ++secondsWaiting;

            // Five seconds of waiting triggers this branch. On the Dummy network it fakes a 3-coin
            // reward, clears the current brag and moves to brag-back. On any other network it
            // shows a generic error and ends, leaving the popup in the waiting state.
            if (secondsWaiting >= 5)
            {
                if (SocialFriends.Instance.CurrentSocialNetwork == SocialEnums.Network.Dummy)
                {
                    Inventory.Instance.LastReward = new Inventory.Rewards { coins = 3 };
                    GameManager.Instance.CurrentBrag = null;
                    m_bragFSM.ProcessEvent(Events.BragRewardClaimed);
                }
                else
                {
                    HandleGenericError(string.Empty);
                    yield break;
                }
            }
        }

        // Reached once the loop sees a non-null reward, including the one faked above.
        m_bragFSM.ProcessEvent(Events.BragRewardClaimed);
    }
}
