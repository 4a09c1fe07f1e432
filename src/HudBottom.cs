/*
 * Drives the bottom bar of the heads-up display. It shows or hides the social-network connect and
 * invite buttons, the mailbox counter and the gamer-services button, and passes button presses on
 * to shared singleton managers and popups. Event subscriptions are made in Awake and removed in
 * OnDestroy, so the network, mailbox and authentication handlers run only while this component
 * exists. Start launches a polling coroutine for the daily reward image and sets the social
 * buttons from the current network status. Some actions pass through an age gate that may first
 * ask for a date of birth.
 */
using UnityEngine;
using UnityEngine.UI;

public class HudBottom : MonoBehaviour
{
    [SerializeField]
    private Button m_connectToFacebookButton;
    [SerializeField]
    private Button m_inviteFriendsButton;
    [SerializeField]
    private Image m_dailyRewardImage;
    [SerializeField]
    private Text m_mailboxCounter;
    [SerializeField]
    private GameObject m_mailboxCounterContainer;
    [SerializeField]
    private Button m_gamerServiceButton;
    [SerializeField]
    private Sprite m_gameCenterIcon;
    [SerializeField]
    private Image m_gamerServiceIcon;

    /// <summary>
    /// Set when gamer services were asked for before the user was authenticated;
    /// AchievementServiceConnected reads it to open the popup once authentication arrives.
    /// </summary>
    private bool m_openGamerServicePopupRequested;
    private Ralriro.AgeGenderQuery m_query;

    private void Awake()
    {    
        // The counter stays hidden until a MailboxRefreshed event reports a non-empty inbox.
        m_mailboxCounterContainer.SetActive(false);
        Subscribe();

        // Both social buttons start hidden, and Start or a network event then decides which one to
        // show.
        HideFacebookButtons();
    }

    private void Start()
    {           
        StartCoroutine(UpdateDailyRewardButton());

        // Reads the network status once at startup; later changes arrive through the subscribed
        // social network events.
        bool isFacebookConnected = SingletonMonoBehaviour<SocialFriends, SingletonPolicyDontDestroy>.Instance.CurrentSocialNetworkStatus.Equals(SocialEnums.NetworkStatus.Connected);
        UpdateFacebookButtons(isFacebookConnected);
    }

    private void OnDestroy()
    {
        // Ends the endless daily reward polling loop, which would otherwise keep running against a
        // destroyed image.
        StopAllCoroutines();
        Unsubscribe();
    }

    #region Public Methods

    public void OpenSettings()
    {
        PlayButtonClick();
        
        // The news display is shown while settings are open, and the callback given to UpdateModel
        // hides it again. UpdateModel is called before Open so the popup already holds that
        // callback when it appears.
        SingletonMonoBehaviour<AdsManager, SingletonPolicyDontDestroy>.Instance.ShowNews();

        SingletonMonoBehaviour<PopupManager>.Instance.GetPopup<PopupSettings>().UpdateModel(() =>
        {
            SingletonMonoBehaviour<AdsManager, SingletonPolicyDontDestroy>.Instance.HideNews();
        });
        SingletonMonoBehaviour<PopupManager>.Instance.GetPopup<PopupSettings>().Open(null);
    }

    public void OpenDailyReward()
    {
        PlayButtonClick();
        SingletonMonoBehaviour<PopupManager>.Instance.GetPopup<PopupDailyReward>().Open(null);
    }

    public void OpenInbox()
    {
        PlayButtonClick();

        SingletonMonoBehaviour<PopupManager>.Instance.GetPopup<PopupMessages>().UpdateModel(PopupMessages.MessagesMode.Inbox, "inbox");
        SingletonMonoBehaviour<PopupManager>.Instance.GetPopup<PopupMessages>().Open(null);
    }

    public void ConnectToFacebook()
    {
        PlayButtonClick();
        SingletonMonoBehaviour<SocialFriends, SingletonPolicyDontDestroy>.Instance.Connect();
    }

    /// <summary>
    /// Runs the action only when the age rules allow it. If the user is recorded as adult
    /// (IsAdultUser() == 1), it runs at once. Otherwise, if the segment check has finished and the
    /// user is in the segment, the action waits on an age prompt. If the user is outside the
    /// segment, it runs directly. If the segment check has not finished, the action is dropped
    /// silently.
    /// </summary>
    void DoIfAllowedByCOPPA(System.Action action)
    {
        if (action == null)
            return;

        if (SingletonMonoBehaviour<GameProgress, SingletonPolicyDontDestroy>.Instance.IsAdultUser() == 1)
        {
            action();
        }
        else if (SingletonMonoBehaviour<AssetDownloader, SingletonPolicyDontDestroy>.Instance.IsCOPPASegmentCheckComplete)
        {
            if (SingletonMonoBehaviour<AssetDownloader, SingletonPolicyDontDestroy>.Instance.IsCOPPASegment)
            {
                m_query = new Ralriro.AgeGenderQuery(true, "Hello! Please enter your date of birth");
                // Outside the editor, an invisible overlay blocks other input while the prompt is
                // up. Both the answer callback and the cancel callback hide the overlay again.
                if (!Application.isEditor)
                    SingletonMonoBehaviour<PopupManager>.Instance.ShowInvisibleOverlay();

                m_query.Show(
                    (int age, string dateOfBirth, string gender) =>
                    {
                        if (!Application.isEditor)
                            SingletonMonoBehaviour<PopupManager>.Instance.HideInvisibleOverlay();

                        // The answer is saved right away, so later calls take the direct path once
                        // the flag reads as adult. For example, an age of 12 stores false and the
                        // action is not run; an age of 13 stores true.
                        SingletonMonoBehaviour<GameProgress, SingletonPolicyDontDestroy>.Instance.SetIsAdultUser(age >= 13);
                        SingletonMonoBehaviour<GameProgress, SingletonPolicyDontDestroy>.Instance.Save();

                        // The stored flag is read back rather than the age being tested again, so
                        // the action runs only if the stored value reports 1.
                        if (SingletonMonoBehaviour<GameProgress, SingletonPolicyDontDestroy>.Instance.IsAdultUser() == 1)
                        {
                            action();
                        }
                    },
                    () =>
                    {
                        if (!Application.isEditor)
                            SingletonMonoBehaviour<PopupManager>.Instance.HideInvisibleOverlay();
                    }
                );
            }
            else
            {
                action();
            }
        }
    }
    public void ConnectToTwitter()
    {
        PlayButtonClick();

        DoIfAllowedByCOPPA(() =>
        {
            SingletonMonoBehaviour<TwitterManager, SingletonPolicyDontDestroy>.Instance.Login();
        });
    }

    public void OpenTwitter()
    {
        PlayButtonClick();

        DoIfAllowedByCOPPA(() =>
        {
            SingletonMonoBehaviour<TwitterManager, SingletonPolicyDontDestroy>.Instance.OpenTimeLine();
        });
    }

    public void InviteFriends()
    {
        PlayButtonClick();

        SingletonMonoBehaviour<SocialFriends, SingletonPolicyDontDestroy>.Instance.InviteFriends(() =>
        {
            // Analytics are recorded only in the callback passed to InviteFriends, not when the
            // button is pressed.
            GameAnalytics.SocialNetworkRequestSent(null, "invite", false, "map");
        });
    }

    public void OpenAchievements()
    {
        PlayButtonClick();
        SingletonMonoBehaviour<AchievementManager, SingletonPolicyDontDestroy>.Instance.ShowAchievementUI();
    }

    /// <summary>
    /// Opens the gamer services.
    /// </summary>
    public void OpenGamerServices()
    {
        PlayButtonClick();
        // When the user is not authenticated, the popup is deferred: the flag is set and
        // authentication is started. The AchievementManagerAuthenticated event then opens the
        // popup in AchievementServiceConnected.
        if (Social.localUser.authenticated)
        {
            SingletonMonoBehaviour<PopupManager>.Instance.GetPopup<PopupGamerServices>().Open(null);
        }
        else
        {
            m_openGamerServicePopupRequested = true;
            SingletonMonoBehaviour<AchievementManager, SingletonPolicyDontDestroy>.Instance.Authenticate();
        }
    }

    #endregion

    #region Private Methods

    private void PlayButtonClick()
    {
        Fabric.EventManager.Instance.PostEvent("Play/UI/Button/Click");
    }

    /// <summary>
    /// Updates the daily reward button.
    /// </summary>
    /// <returns>The daily reward button.</returns>
    private System.Collections.IEnumerator UpdateDailyRewardButton()
    {
        // Polls every three seconds for as long as the component lives. The image is white when a
        // free spin is available or a rewarded spin video is ready, and grey otherwise.
        while (true)
        {
            bool dailyRewardAvailable = SingletonMonoBehaviour<GameProgress, SingletonPolicyDontDestroy>.Instance.IsDailyRewardSpinAvailable
                                                || SingletonMonoBehaviour<AdsManager, SingletonPolicyDontDestroy>.Instance.IsVideoRewardReady(AdsManager.PlacementVideoSpin);
            m_dailyRewardImage.color = dailyRewardAvailable ? Color.white : Color.grey;
            yield return new WaitForSeconds(3f);
        }
    }

    /// <summary>
    /// Subscribe to events.
    /// </summary>
    private void Subscribe()
    {
        EventManager.Connect<SocialNetworkIsConnected>(OnSocialNetworkIsConnected);
        EventManager.Connect<SocialNetworkConnected>(OnSocialNetworkConnected);
        EventManager.Connect<SocialNetworkDisconnected>(OnSocialNetworkDisconnected);
        // Each Connect here has a matching Disconnect in Unsubscribe. Keep the two lists in sync
        // when adding events.
        EventManager.Connect(Events.MailboxRefreshed, RefreshMailboxCounter);
        EventManager.Connect(Events.AchievementManagerAuthenticated, AchievementServiceConnected);
    }

    /// <summary>
    /// Unsubscribe from events.
    /// </summary>
    private void Unsubscribe()
    {
        EventManager.Disconnect<SocialNetworkIsConnected>(OnSocialNetworkIsConnected);
        EventManager.Disconnect<SocialNetworkConnected>(OnSocialNetworkConnected);
        EventManager.Disconnect<SocialNetworkDisconnected>(OnSocialNetworkDisconnected);
        EventManager.Disconnect(Events.MailboxRefreshed, RefreshMailboxCounter);
        EventManager.Disconnect(Events.AchievementManagerAuthenticated, AchievementServiceConnected);
    }

    /// <summary>
    /// Social network is connected.
    /// </summary>
    /// <param name="e">Event.</param>
    private void OnSocialNetworkIsConnected(SocialNetworkIsConnected e)
    {
        UpdateFacebookButtons(e.IsSuccess);
    }

    /// <summary>
    /// Social network is connected.
    /// </summary>
    /// <param name="e">Event.</param>
    private void OnSocialNetworkConnected(SocialNetworkConnected e)
    {
        UpdateFacebookButtons(e.IsSuccess);
    }

    /// <summary>
    /// Social network is disconnected.
    /// </summary>
    /// <param name="e">Event.</param>
    private void OnSocialNetworkDisconnected(SocialNetworkDisconnected e)
    {
        // The flag is inverted because a successful disconnect means the network is now not
        // connected, which brings the connect button back.
        UpdateFacebookButtons(!e.IsSuccess);
    }

    /// <summary>
    /// Updates the facebook buttons.
    /// </summary>
    /// <param name="isFacebookConnected">If set to <c>true</c> is facebook connected.</param>
    private void UpdateFacebookButtons(bool isFacebookConnected)
    {
        // Each button needs an internet connection, so with no connection both are hidden. For
        // example, connected with no internet gives false for both; not connected with internet
        // shows only the connect button.
        bool connectButtonActive = !isFacebookConnected && SingletonMonoBehaviour<SocialFriends, SingletonPolicyDontDestroy>.Instance.IsInternetConnection;
        m_connectToFacebookButton.gameObject.SetActive(connectButtonActive);

        bool friendsButtonActive = isFacebookConnected && SingletonMonoBehaviour<SocialFriends, SingletonPolicyDontDestroy>.Instance.IsInternetConnection;
        m_inviteFriendsButton.gameObject.SetActive(friendsButtonActive);
    }

    /// <summary>
    /// Hides the facebook buttons.
    /// </summary>
    private void HideFacebookButtons()
    {
        m_connectToFacebookButton.gameObject.SetActive(false);
        m_inviteFriendsButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// Refreshes the mailbox counter.
    /// </summary>
    private void RefreshMailboxCounter()
    {
        // An empty inbox hides the container. The text is still set, to "0" in that case, and is
        // not seen.
        m_mailboxCounterContainer.SetActive(SingletonMonoBehaviour<MailboxManager, SingletonPolicyDontDestroy>.Instance.Inbox.Count > 0);
        m_mailboxCounter.text = SingletonMonoBehaviour<MailboxManager, SingletonPolicyDontDestroy>.Instance.Inbox.Count.ToString();
    }

    /// <summary>
    /// Show gamer services button.
    /// </summary>
    private void AchievementServiceConnected()
    {
        // The button is shown on every authentication event, whether or not a popup was requested.
        m_gamerServiceButton.gameObject.SetActive(true);
        // The deferred popup opens only when the current scene is the map. The flag is cleared
        // before opening, so a later authentication event does not open it again. If the scene is
        // not the map, the flag stays set for a later event.
        if (m_openGamerServicePopupRequested && Application.loadedLevelName.Equals(SingletonMonoBehaviour<GameManager>.Instance.MAP_SCENE_NAME))
        {
            m_openGamerServicePopupRequested = false;
            SingletonMonoBehaviour<PopupManager>.Instance.GetPopup<PopupGamerServices>().Open(null);
        }
    }
    #endregion
}
