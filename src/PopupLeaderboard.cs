/*
 * Shows a per-level leaderboard popup whose content is chosen by a small state machine: generic
 * error, no internet, no social connection, invite friends, the scores list, or a waiting state.
 * UpdateModel must set the level before the popup opens. OnEnterOpened builds the machine, and
 * BuildFSM reads m_levelIndex to pick the start state from the current connection, friends and
 * LeaderboardManager data. Entering the waiting state starts WaitUntilLeaderboardIsReady, which
 * polls those singletons and sends the event that moves on to a display state. Each display
 * state's enter callback is UpdatePanels, which turns on the matching panel and, for the scores
 * state, fills m_content with one item per entry plus the m_shakira item.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

public class PopupLeaderboard : PopupBase
{
    #region Fields and properties

    /// <summary>
    /// State names double as keys: UpdatePanels compares the entered state's name with these to
    /// choose which panel to show, so each must stay unique.
    /// </summary>
    const string m_stateNameGenericError = "stateGenericError";
    const string m_stateNameNoInternet = "stateNoInternet";

    const string m_stateNameNoFacebookConnection = "stateNoFacebookConnection";
    const string m_stateNameInviteFriends = "stateInviteFriends";

    const string m_stateNameShowLeaderboard = "stateShowLeaderboard";
    const string m_stateNameWaiting = "stateWaiting";

    /// <summary>
    /// Set by UpdateModel and read when building the machine, in the wait routine and when filling
    /// the list, so it has to be set before the popup opens.
    /// </summary>
    int m_levelIndex;

    /// <summary>
    /// Inner state machine for the popup content, started in OnEnterOpened and ticked from Update.
    /// </summary>
    [SerializeField]
    FSM m_leaderboardFSM = new FSM();

    [SerializeField]
    GameObject m_panelGenericError;
    [SerializeField]
    GameObject m_panelNoInternet;
    [SerializeField]
    GameObject m_panelNoFacebook;
    [SerializeField]
    GameObject m_panelInviteFriends;
    [SerializeField]
    GameObject m_panelLeaderboard;
    [SerializeField]
    GameObject m_panelLoading;

    [SerializeField]
    ShakiraItem m_shakira;

    /// <summary>
    /// Hidden in Awake.
    /// </summary>
    [SerializeField]
    Text m_currentStateName;

    /// <summary>
    /// Items currently under m_content; their count drives RecalculateContentWidth, so every add or
    /// removal goes through this list.
    /// </summary>
    List<BaseLeaderboardItem> m_items = new List<BaseLeaderboardItem>();

    [SerializeField]
    GameObject m_leaderboardItemPrefab;
    [SerializeField]
    GameObject m_leaderboardShakiraPrefab;
    [SerializeField]
    RectTransform m_content;

    /// <summary>
    /// Running WaitUntilLeaderboardIsReady instance, kept so OnEnterClosed can stop it.
    /// </summary>
    IEnumerator m_waitRoutine;

    #endregion

    #region Methods

    /// <summary>
    /// Also gives m_shakira its score, the level's m_starLimitGold, with no social friend.
    /// </summary>
    public void UpdateModel(int levelIndex)
    {
        m_levelIndex = levelIndex;
        m_shakira.SetData(null, SingletonMonoBehaviour<GameManager>.Instance.GetLevelParams(m_levelIndex).m_starLimitGold);
    }

    /// <summary>
    /// Asks each listed item to redraw itself; no items are created or removed.
    /// </summary>
    public void Refresh()
    {
        foreach (var item in m_items)
        {
            item.RefreshView();
        }
    }

    /// <summary>
    /// Appends an item for the current user with a fixed score of 100 and widens the content to
    /// fit.
    /// </summary>
    public void AddFriend()
    {
        InstantiateLeaderboardItem(m_leaderboardItemPrefab, SingletonMonoBehaviour<SocialFriends, SingletonPolicyDontDestroy>.Instance.CurrentUser(), 100);
        RecalculateContentWidth();
    }

    /// <summary>
    /// Starts the social connect and asks to wait; only the no-connection state has a transition
    /// for LeaderboardWait.
    /// </summary>
    public void ConnectToFacebook()
    {
        SingletonMonoBehaviour<SocialFriends, SingletonPolicyDontDestroy>.Instance.Connect();
        m_leaderboardFSM.ProcessEvent(Events.LeaderboardWait);
    }

    public void InviteFriends()
    {
        // The callback reports the sent invite, tagged "invite" and "leaderboard".
        SingletonMonoBehaviour<SocialFriends, SingletonPolicyDontDestroy>.Instance.InviteFriends(() =>
        {
            GameAnalytics.SocialNetworkRequestSent(null, "invite", false, "leaderboard");
        });
    }

    /// <summary>
    /// Build state machine for leaderboard popup
    /// </summary>
    FSM.State BuildFSM()
    {
        // Five display states share UpdatePanels as their enter callback; only the waiting state
        // also starts the wait routine.
        FSM.State stateGenericError = new FSM.State()
        {
            name = m_stateNameGenericError,
            fsm = m_leaderboardFSM,
            onEnter = UpdatePanels
        };

        FSM.State stateNoInternet = new FSM.State()
        {
            name = m_stateNameNoInternet,
            fsm = m_leaderboardFSM,
            onEnter = UpdatePanels
        };

        FSM.State stateNoFacebookConnection = new FSM.State()
        {
            name = m_stateNameNoFacebookConnection,
            fsm = m_leaderboardFSM,
            onEnter = UpdatePanels
        };

        FSM.State stateInviteFriends = new FSM.State()
        {
            name = m_stateNameInviteFriends,
            fsm = m_leaderboardFSM,
            onEnter = UpdatePanels
        };

        FSM.State stateShowLeaderborad = new FSM.State()
        {
            name = m_stateNameShowLeaderboard,
            fsm = m_leaderboardFSM,
            onEnter = UpdatePanels
        };

        FSM.State stateWaiting = new FSM.State
        {
            name = m_stateNameWaiting,
            fsm = m_leaderboardFSM,
            onEnter = OnEnterWaiting
        };

        //initial state
        stateNoFacebookConnection.AddTransition(new FSM.Transition
        {
            to = stateWaiting,
            processEvent = (Events eventId) => { return (eventId == Events.LeaderboardWait); }
        });
        //waiting input
        stateWaiting.AddTransition(new FSM.Transition
        {
            to = stateNoFacebookConnection,
            processEvent = (Events eventId) => { return (eventId == Events.LeaderboardNoFacebook); }
        });
        // Waiting resolves to one of three states, chosen by the event WaitUntilLeaderboardIsReady
        // sends.
        stateWaiting.AddTransition(new FSM.Transition
        {
            to = stateInviteFriends,
            processEvent = (Events eventId) => { return (eventId == Events.LeaderboardInviteFriends); }
        });
        // No transitions are added to the invite, list, no-internet or error states, so apart from
        // the AnyState error transition below they stay put until OnEnterOpened starts the machine
        // again.
        stateWaiting.AddTransition(new FSM.Transition
        {
            to = stateShowLeaderborad,
            processEvent = (Events eventId) => { return (eventId == Events.LeaderboardShowLeaderboard); }
        });
        //any state
        m_leaderboardFSM.AnyState.AddTransition(new FSM.Transition
        {
            to = stateGenericError,
            processEvent = (Events eventId) => { return (eventId == Events.LeaderboardGenericError); }
        });

        // Picks the start state. Without internet it is the no-internet state. When connected, an
        // empty friend list on the level equal to LastLevelIndex goes straight to invite.
        // Otherwise, if scores for the level are already loaded, an empty board goes to invite and
        // a non-empty one to the list. Anything not yet loaded, or a pending connection, starts in
        // waiting so the routine can finish the work.
        if (SingletonMonoBehaviour<SocialFriends, SingletonPolicyDontDestroy>.Instance.IsInternetConnection == true)
        {
            switch (SingletonMonoBehaviour<SocialFriends, SingletonPolicyDontDestroy>.Instance.CurrentSocialNetworkStatus)
            {
                case SocialEnums.NetworkStatus.Disconnected:
                    return stateNoFacebookConnection;
                case SocialEnums.NetworkStatus.Connected:
                    if (SingletonMonoBehaviour<SocialFriends, SingletonPolicyDontDestroy>.Instance.AllFriends.Count == 0 &&
                        m_levelIndex == SingletonMonoBehaviour<GameProgress, SingletonPolicyDontDestroy>.Instance.LastLevelIndex)
                        return stateInviteFriends;

                    var levelName = SingletonMonoBehaviour<GameManager>.Instance.GetLevelDataNameByLevelIndex(m_levelIndex);
                    // Here, unlike in the wait routine, an empty board leads to invite whatever
                    // the level.
                    if (SingletonMonoBehaviour<LeaderboardManager, SingletonPolicyDontDestroy>.Instance.IsLeaderboardReadyToShow(levelName)) {
                        if (SingletonMonoBehaviour<LeaderboardManager, SingletonPolicyDontDestroy>.Instance.IsLeaderboardEmpty(levelName))
                        {
                            return stateInviteFriends;
                        } else 
                        {
                            return stateShowLeaderborad;
                        }
                    }

                    return stateWaiting;
                // Pending, or any other status, waits.
                default: //Pending:
                    return stateWaiting;
            }
        }
        return stateNoInternet;
    }

    /// <summary>
    ///  Wait for C# ASync response, handle timeout and connection errors
    /// </summary>
    IEnumerator WaitUntilLeaderboardIsReady()
    {
        // Both the friends wait and the score wait are capped at 10 seconds of Time.time; the wait
        // for the status to leave Pending has no cap.
        var timeout = 10f;
        var time = 0f;
        while (SingletonMonoBehaviour<SocialFriends, SingletonPolicyDontDestroy>.Instance.CurrentSocialNetworkStatus == SocialEnums.NetworkStatus.Pending)
        {
            yield return null;
        }

        // A connect that ends disconnected returns to the no-connection state.
        if (SingletonMonoBehaviour<SocialFriends, SingletonPolicyDontDestroy>.Instance.CurrentSocialNetworkStatus == SocialEnums.NetworkStatus.Disconnected)
        {
            m_leaderboardFSM.ProcessEvent(Events.LeaderboardNoFacebook);
            yield break;
        }
        else
        {
            // With no friends loaded yet, listen for SocialFriendsRefreshed; the handler only sets
            // a flag, and Disconnect after the loop removes it whether the event came or the wait
            // timed out.
            if (SingletonMonoBehaviour<SocialFriends, SingletonPolicyDontDestroy>.Instance.AllFriends.Count == 0)
            {
                bool isFriendsRefreshed = false;
                var onFriendsRefreshed = new System.Action<SocialFriendsRefreshed>((SocialFriendsRefreshed e) =>
                {
                    isFriendsRefreshed = true;
                });
                EventManager.Connect(onFriendsRefreshed);
                time = Time.time;
                while (isFriendsRefreshed == false && Time.time - time < timeout)
                {
                    yield return null;
                }
                EventManager.Disconnect(onFriendsRefreshed);

                // A timeout, or still no friends on the last level, ends in the invite state
                // without fetching scores.
                if (isFriendsRefreshed == false ||
                    (SingletonMonoBehaviour<SocialFriends, SingletonPolicyDontDestroy>.Instance.AllFriends.Count == 0 &&
                     m_levelIndex == SingletonMonoBehaviour<GameProgress, SingletonPolicyDontDestroy>.Instance.LastLevelIndex))
                {
                    m_leaderboardFSM.ProcessEvent(Events.LeaderboardInviteFriends);
                    yield break;
                }
            }
        }

        var levelDataName = SingletonMonoBehaviour<GameManager>.Instance.GetLevelDataNameByLevelIndex(m_levelIndex);

        // Requests this level's scores once, then polls readiness every frame.
        SingletonMonoBehaviour<LeaderboardManager, SingletonPolicyDontDestroy>.Instance.FetchScores(levelDataName, "level");
        time = Time.time;
        while (SingletonMonoBehaviour<LeaderboardManager, SingletonPolicyDontDestroy>.Instance.IsLeaderboardReadyToShow(levelDataName) == false && Time.time - time < timeout)
        {
            yield return null;
        }

        // Ready and empty on the last level leads to invite; ready otherwise, including empty on
        // an earlier level, leads to the list; not ready in time leads to invite. For example, an
        // empty board with m_levelIndex 3 and LastLevelIndex 5 still shows the list.
        if (SingletonMonoBehaviour<LeaderboardManager, SingletonPolicyDontDestroy>.Instance.IsLeaderboardReadyToShow(levelDataName))
        {
            if (SingletonMonoBehaviour<LeaderboardManager, SingletonPolicyDontDestroy>.Instance.IsLeaderboardEmpty(levelDataName) &&
                m_levelIndex == SingletonMonoBehaviour<GameProgress, SingletonPolicyDontDestroy>.Instance.LastLevelIndex)
            {
                m_leaderboardFSM.ProcessEvent(Events.LeaderboardInviteFriends);
            }
            else
            {
                m_leaderboardFSM.ProcessEvent(Events.LeaderboardShowLeaderboard);
            }
        }
        else
        {
            m_leaderboardFSM.ProcessEvent(Events.LeaderboardInviteFriends);
        }
    }

    /// <summary>
    /// Clears items from a previous opening and shows only the loading panel until the machine
    /// picks a state.
    /// </summary>
    protected override void OnEnterOpening(FSM.State state)
    {
        base.OnEnterOpening(state);
        RemoveAllFriendItems();
        HideAllPanels();
        m_panelLoading.SetActive(true);
    }

    /// <summary>
    /// The machine is built after opening finishes, so its start state reflects the data at that
    /// moment.
    /// </summary>
    protected override void OnEnterOpened(FSM.State state)
    {
        base.OnEnterOpened(state);

        //create State machine
        m_leaderboardFSM.Start(BuildFSM(), gameObject);
    }

    /// <summary>
    /// Stops the wait routine so it cannot send events after closing.
    /// </summary>
    protected override void OnEnterClosed(FSM.State state)
    {
        base.OnEnterClosed(state);

        //Stop routine if exists
        if (m_waitRoutine != null)
        {
            StopCoroutine(m_waitRoutine);
            m_waitRoutine = null;
        }
    }

    /// <summary>
    /// Walks backwards so removing from m_items does not shift the entries still to visit.
    /// </summary>
    void RemoveAllFriendItems()
    {
        //Remove all SocialFriendItem
        for (int i = m_items.Count - 1; i >= 0; i--)
        {
            var item = m_items[i];
            DestroyObject(item.gameObject);
            m_items.Remove(item);
        }
        RecalculateContentWidth();
    }

    protected override void Awake()
    {
        base.Awake();
        m_currentStateName.gameObject.SetActive(false);
    }

    /// <summary>
    /// Ticks the inner machine every frame after the base popup update.
    /// </summary>
    protected override void Update()
    {
        base.Update();
        m_leaderboardFSM.Update();
    }

    #endregion

    #region State callbacks

    /// <summary>
    /// Shows the loading panel, then starts the routine that will send the event leaving this
    /// state.
    /// </summary>
    void OnEnterWaiting(FSM.State state)
    {
        UpdatePanels(state);
        m_waitRoutine = WaitUntilLeaderboardIsReady();
        StartCoroutine(m_waitRoutine);
    }

    /// <summary>
    /// Each panel is set from its own comparison, so exactly one is active for the six known state
    /// names; m_shakira is visible only in the invite and no-connection states.
    /// </summary>
    void UpdatePanels(FSM.State state)
    {
        var stateName = state.name;
        m_panelLoading.SetActive(stateName.Equals(m_stateNameWaiting));
        m_panelGenericError.SetActive(stateName.Equals(m_stateNameGenericError));
        m_panelNoInternet.SetActive(stateName.Equals(m_stateNameNoInternet));
        m_panelNoFacebook.SetActive(stateName.Equals(m_stateNameNoFacebookConnection));
        m_panelInviteFriends.SetActive(stateName.Equals(m_stateNameInviteFriends));
        m_panelLeaderboard.SetActive(stateName.Equals(m_stateNameShowLeaderboard));
        if (stateName.Equals(m_stateNameShowLeaderboard))
        {
            // Entering the list state fills it over several frames.
            StartCoroutine(UpdateLeaderboardPanel());
        }

        m_shakira.gameObject.SetActive(stateName.Equals(m_stateNameInviteFriends) || stateName.Equals(m_stateNameNoFacebookConnection));
    }

    /// <summary>
    /// Builds items in the order of leaderboard.Scores and inserts the m_shakira item before the
    /// first entry scoring below the level's m_starLimitGold. For example, scores 500 and 300 with
    /// a limit of 400 give 500, m_shakira at 400, then 300.
    /// </summary>
    IEnumerator UpdateLeaderboardPanel()
    {
        var leaderboard = SingletonMonoBehaviour<LeaderboardManager, SingletonPolicyDontDestroy>.Instance.GetLeaderboard(SingletonMonoBehaviour<GameManager>.Instance.GetLevelDataNameByLevelIndex(m_levelIndex));

        var shakiraScore = SingletonMonoBehaviour<GameManager>.Instance.GetLevelParams(m_levelIndex).m_starLimitGold;

        var isShakiraAdded = false;
        foreach(var score in leaderboard.Scores)
        {
            if (isShakiraAdded == false && score.Score < shakiraScore)
            {
                InstantiateLeaderboardItem(m_leaderboardShakiraPrefab, null, shakiraScore);
                isShakiraAdded = true;
            }
            // The player's entry uses CurrentUser; other entries need a SocialFriend found by
            // account id and are skipped otherwise. The routine yields to end of frame only after
            // friend items.
            if (score.IsPlayer == true)
            {
                InstantiateLeaderboardItem(m_leaderboardItemPrefab, SingletonMonoBehaviour<SocialFriends, SingletonPolicyDontDestroy>.Instance.CurrentUser(), score.Score);
            }
            else
            {
                SocialFriend socialFriend = LeaderboardManager.LeaderboardScore.GetSocialFriendByAccountId(score.AccountId);
                if (socialFriend != null)
                {
                    InstantiateLeaderboardItem(m_leaderboardItemPrefab, socialFriend, score.Score);
                    yield return new WaitForEndOfFrame();
                }
            }
        }

        // If no entry scored below the limit, the m_shakira item goes last.
        if (isShakiraAdded == false)
            InstantiateLeaderboardItem(m_leaderboardShakiraPrefab, null, shakiraScore);
    }

    /// <summary>
    /// Used during opening, before any state exists to drive UpdatePanels.
    /// </summary>
    void HideAllPanels()
    {
        m_panelLoading.SetActive(false);
        m_panelGenericError.SetActive(false);
        m_panelNoInternet.SetActive(false);
        m_panelNoFacebook.SetActive(false);
        m_panelInviteFriends.SetActive(false);
        m_panelLeaderboard.SetActive(false);
    }

    /// <summary>
    /// SetParent keeps the world transform by default, so scale and local position are reset
    /// afterwards; the item is then recorded and the content resized.
    /// </summary>
    void InstantiateLeaderboardItem(GameObject prefab, SocialFriend socialFriend, int scores)
    {
        GameObject temp = Instantiate(prefab, Vector3.zero, Quaternion.identity) as GameObject;
        temp.GetComponent<RectTransform>().SetParent(m_content);
        temp.GetComponent<RectTransform>().localScale = Vector3.one;
        temp.GetComponent<RectTransform>().localPosition = new Vector3(0f, 0f, 0f);
        temp.GetComponent<BaseLeaderboardItem>().SetData(socialFriend, scores);
        m_items.Add(temp.GetComponent<BaseLeaderboardItem>());
        RecalculateContentWidth();
    }

    /// <summary>
    /// Each item is 300 wide with 10 between items, so three items give 3*300 + 2*10 = 920.
    /// </summary>
    void RecalculateContentWidth()
    {
        var width = m_items.Count * 300f;
        var spaces = 10.0f * (m_items.Count - 1);
        m_content.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width + spaces);
    }
    #endregion
}
