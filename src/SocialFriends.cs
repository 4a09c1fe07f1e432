/*
 * Keeps the game's social connection state in a singleton MonoBehaviour and exposes the friend
 * list through whichever provider is active. The selected network, either Milenor (through Hatch)
 * or a local Dummy setup, decides how each operation branches: IsConnected checks an existing
 * session, Connect logs in, and Disconnect tears down. Each path ends in a handler that sets the
 * status, creates or drops the provider and current user, and posts a SocialNetwork event through
 * EventManager. The status also works as a gate, because IsConnected only acts while it is
 * Unknown. The chosen network and the dummy flag are saved to PlayerPrefs on pause and quit, and
 * restored in Awake.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SocialFriends : SingletonMonoBehaviour<SocialFriends, SingletonPolicyDontDestroy>
{
    /// <summary>
    /// Selected backend; Load overwrites this default from PlayerPrefs in Awake, and Connect,
    /// Disconnect and IsConnected all branch on it.
    /// </summary>
    private SocialEnums.Network m_currentSocialNetwork = SocialEnums.Network.Milenor;
    /// <summary>
    /// Starts at the enum's default value and is moved by the handlers below; IsConnected proceeds
    /// only while it is Unknown.
    /// </summary>
    private SocialEnums.NetworkStatus m_currentSocialNetworkStatus;

    /// <summary>
    /// Consulted only for the Dummy network: when false, AllFriends returns the empty list even
    /// while a dummy provider exists.
    /// </summary>
    private bool m_hasDummyFriends = true;
    /// <summary>
    /// Persisted dummy login flag; assign it through IsDummyConnected so that the setter can
    /// connect or disconnect.
    /// </summary>
    private bool m_isDummyConnected;

    /// <summary>
    /// Returned by AllFriends whenever there is no provider, so its callers never get null; the
    /// same instance is handed out each time.
    /// </summary>
    private List<SocialFriend> m_emptyList = new List<SocialFriend>();

    private SocialFriend m_currentUser;
    /// <summary>
    /// Non-null only between a successful connect or is-connected result and the next disconnect,
    /// which is exactly what IsAvailable reports.
    /// </summary>
    private SocialFriendsProviderBase m_provider;

    /// <summary>
    /// Stops Connect from starting a second login coroutine while one is still waiting;
    /// ConnectAsync clears it once the login settles.
    /// </summary>
    private bool m_isConnecting;

    public SocialEnums.Network CurrentSocialNetwork
    {
        get { return m_currentSocialNetwork; }
    }

    public SocialEnums.NetworkStatus CurrentSocialNetworkStatus
    {
        get { return m_currentSocialNetworkStatus; }
    }

    public bool IsInternetConnection
    {
        get { return Application.internetReachability != NetworkReachability.NotReachable; }
    }

    public bool IsAvailable
    {
        get { return (m_provider != null); }
    }

    public List<SocialFriend> AllFriends
    {
        get
        {
            // For Dummy, the list also depends on HasDummyFriends; for other networks only the
            // presence of a provider matters.
            if (m_currentSocialNetwork == SocialEnums.Network.Dummy)
            {
                return IsAvailable && HasDummyFriends ? m_provider.Friends : m_emptyList;
            }

            return IsAvailable ? m_provider.Friends : m_emptyList;
        }
    }

    public List<SocialFriend> PlayingFriends
    {
        // FindAll builds a new list on each read, filtered on AlreadyPlaying; NotPlayingFriends is
        // its complement.
        get { return AllFriends.FindAll(o => o.AlreadyPlaying); }
    }

    public List<SocialFriend> NotPlayingFriends
    {
        get { return AllFriends.FindAll(o => !o.AlreadyPlaying); }
    }

    public bool IsDummyConnected
    {
        get { return m_isDummyConnected; }
        set
        {
            // Stored first because the Dummy branch of Connect reads it; for any network other
            // than Dummy the value is only remembered.
            m_isDummyConnected = value;
            if (m_currentSocialNetwork == SocialEnums.Network.Dummy)
            {
                if (m_isDummyConnected)
                {
                    Connect();
                }
                else
                {
                    Disconnect();
                }
            }
        }
    }

    public bool HasDummyFriends
    {
        get { return m_hasDummyFriends; }
        set { m_hasDummyFriends = value; }
    }

    public SocialFriend CurrentUser()
    {
        return m_currentUser;
    }

    public string CurrentUserId()
    {
        // Returns an empty string, not null, when no user is set, as after a disconnect.
        return (m_currentUser != null) ? m_currentUser.Id : string.Empty;
    }

    protected override void Awake()
    {
        base.Awake();

        // Load runs before the LoggedIn subscription; when the saved network is Dummy, the
        // IsDummyConnected setter inside Load already calls Connect or Disconnect.
        Load();

        // Each Hatch login re-runs the connection check; OnDestroy removes this subscription so
        // the event stops calling into a destroyed object.
        Hatch.LoggedIn += IsConnected;

        if (m_currentSocialNetwork == SocialEnums.Network.Dummy)
        {
            IsConnected();
        }
    }

    protected override void OnDestroy()
    {
        Hatch.LoggedIn -= IsConnected;

        base.OnDestroy();
    }

    private void OnApplicationQuit()
    {
        Save();
    }

    /// <summary>
    /// Saves only when the app goes into pause, not when it resumes.
    /// </summary>
    private void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus)
        {
            Save();
        }
    }

    public void NextNetwork()
    {
        // Steps by integer value and leaves status, provider and user unchanged, so a new check or
        // connect is needed afterwards.
        m_currentSocialNetwork = (SocialEnums.Network) ((int) m_currentSocialNetwork + 1);

        // For an enum with four members numbered 0 to 3, stepping from 3 gives 4, which is not
        // below the count of 4, so the network becomes Unsupported instead of wrapping to the
        // first.
        if ((int) m_currentSocialNetwork >= System.Enum.GetValues(typeof (SocialEnums.Network)).Length)
        {
            m_currentSocialNetwork = SocialEnums.Network.Unsupported;
        }
    }

    public void IsConnected()
    {
        // Moves to Pending at once, so repeated calls while a check is in flight, or after one has
        // settled, do nothing.
        if (m_currentSocialNetworkStatus == SocialEnums.NetworkStatus.Unknown)
        {
            m_currentSocialNetworkStatus = SocialEnums.NetworkStatus.Pending;

            switch (m_currentSocialNetwork)
            {
            case SocialEnums.Network.Milenor:
                // The backend is queried only for a registered identity; otherwise the
                // not-logged-in failure sets Disconnected and posts its event synchronously.
                if (Hatch.ServiceIdentity.GetStatus() == Ralriro.Identity.StatusCode.UserRegistered)
                {
                    StartCoroutine(IsConnectedAsync());
                }
                else
                {
                    MilenorIsConnectedFailureHandler(
                        null, 
                        null,
                        Hatch.ConfiguredSocialNetwork,
                        Ralriro.Friends.IsConnectedError.IsConnectedErrorNotLoggedIn);
                }
                break;
            
            case SocialEnums.Network.Dummy:
                if (IsDummyConnected)
                {
                    DummyIsConnectedSuccessHandler();
                }
                else
                {
                    DummyIsConnectedFailureHandler();
                }
                break;

            // Other networks leave the status at Pending and post no event.
            default:
                break;
            }
        }
    }

    /// <summary>
    /// Turns the callback-based IsConnected request into a coroutine by polling flags that the
    /// callbacks set, one check per frame. On success the handler runs inside the callback; on
    /// error it falls back to a full Connect request, and the status stays Pending until the
    /// connect handlers run.
    /// </summary>
    private IEnumerator IsConnectedAsync()
    {
        var isComplete = false;
        var isErr = false;
        var succHandler = new Ralriro.ServiceFriends.IsConnectedSuccessCallback(
            (network, profileInIdentity, profileInDevice) =>
            {
                isComplete = true;
                MilenorIsConnectedSuccessHandler(profileInIdentity, profileInDevice, network);
            });
        var errHandler = new Ralriro.ServiceFriends.IsConnectedErrorCallback(
            (network, profileInIdentity, profileInDevice, err) =>
            {
                isComplete = true;
                isErr = true;
            });
        yield return null;
        Hatch.ServiceFriends.IsConnected(Hatch.ConfiguredSocialNetwork, succHandler, errHandler);
        while (!isComplete)
        {
            yield return null;
        }
        if (isErr)
        {
            Hatch.ServiceFriends.Connect(
                Hatch.ConfiguredSocialNetwork,
                MilenorConnectSuccessHandler,
                MilenorConnectFailureHandler);
        }
    }

    public void Connect()
    {
        switch (m_currentSocialNetwork)
        {
        case SocialEnums.Network.Milenor:
            if ( ! m_isConnecting )
            {
                m_isConnecting = true;
                m_currentSocialNetworkStatus = SocialEnums.NetworkStatus.Pending;
                StartCoroutine(ConnectAsync());
            }
            break;

        case SocialEnums.Network.Dummy:
            // With the dummy flag unset this does nothing and the status is left unchanged.
            if (IsDummyConnected)
            {
                DummyConnectSuccessHandler();
            }
            break;

        default:
            break;
        }
    }

    /// <summary>
    /// Subscribes temporary handlers to Hatch's login events, starts a Facebook login, then waits
    /// frame by frame until one of them fires. Both handlers are removed before the result is used,
    /// so later logins do not touch these locals.
    /// </summary>
    private IEnumerator ConnectAsync()
    {
        var isMilenorLoggedIn = false;
        var isLoginStepFailed = false;

        Hatch.SuccessHandler onMilenorLoggedIn = () => { isMilenorLoggedIn = true; };
        Hatch.ErrorHandler onMilenorLoginFailed =
            (err, msg) => { isLoginStepFailed = true; };

        Hatch.LoggedIn += onMilenorLoggedIn;
        Hatch.LoginError += onMilenorLoginFailed;

        Hatch.ServiceIdentity.Login(
            Ralriro.Identity.LoginMethod.LoginFacebook,
            Hatch.onLoginSuccess,
            Hatch.onLoginError);

        while (!isMilenorLoggedIn && !isLoginStepFailed)
        {
            yield return null;
        }

        m_isConnecting = false;
        Hatch.LoggedIn -= onMilenorLoggedIn;
        Hatch.LoginError -= onMilenorLoginFailed;

        if (isLoginStepFailed)
        {
            // Reports ConnectErrorFailed whatever error the login step produced.
            MilenorConnectFailureHandler(
                Hatch.ConfiguredSocialNetwork,
                Ralriro.Friends.ConnectError.ConnectErrorFailed);
        }
        else
        {
            Ralriro.User.SocialNetworkProfile socialNetwork = Hatch.ServiceIdentity.GetUserProfile().GetLoggedInSocialNetwork();
            GameAnalytics.SocialNetworkConnected(socialNetwork.SocialNetwork.ToString(), socialNetwork.Uid);
            SingletonMonoBehaviour<AchievementManager, SingletonPolicyDontDestroy>.Instance.ReportUnlocked("connectfacebook");
            m_isConnecting = false;
            // Connect left the status at Pending, so the IsConnected subscribed in Awake did
            // nothing when LoggedIn fired; resetting to Unknown lets this call run the check that
            // sets the provider and current user.
            m_currentSocialNetworkStatus = SocialEnums.NetworkStatus.Unknown;
            IsConnected();
        }
    }

    /// <summary>
    /// Only Milenor sends invites. The gray overlay shown first is hidden on both success and
    /// failure, and onSuccess, which may be null, runs only on success.
    /// </summary>
    public void InviteFriends(System.Action onSuccess)
    {
        switch (m_currentSocialNetwork)
        {
        case SocialEnums.Network.Milenor:
            SingletonMonoBehaviour<PopupManager>.Instance.ShowOverlay(
                SingletonMonoBehaviour<PopupManager>.Instance.GrayOverlay, false);

            Ralriro.Social s = Hatch.Social;
            var appRequest = new Ralriro.Social.AppRequest();
            appRequest.Title = SingletonMonoBehaviour<Localizer>.Instance.Resolve("TID_INVITE_FRIENDS", null).translation;
            appRequest.Message = SingletonMonoBehaviour<Localizer>.Instance.Resolve("TID_INVITE_FRIENDS_MESSAGE", null).translation;
            appRequest.InteractionMode = Ralriro.Social.AppRequest.UserInteractionMode.PromptConfirmationSuggested;
            s.SendAppRequest(
                    appRequest,
                    Hatch.ConfiguredSocialService,
                    response => {
                        if (response.Result == Ralriro.Social.Response.ResultType.Success)
                        {
                            SingletonMonoBehaviour<PopupManager>.Instance.HideOverlay(
                                SingletonMonoBehaviour<PopupManager>.Instance.GrayOverlay, false);

                            if (onSuccess != null)
                            {
                                onSuccess();
                            }
                        }
                        else 
                        {
                            SingletonMonoBehaviour<PopupManager>.Instance.HideOverlay(
                           SingletonMonoBehaviour<PopupManager>.Instance.GrayOverlay, false);
                        }
                    });
            break;

        default:
            break;
        }
    }

    /// <summary>
    /// Milenor goes straight to its success handler, which performs the identity logout itself.
    /// </summary>
    public void Disconnect()
    {
        m_currentSocialNetworkStatus = SocialEnums.NetworkStatus.Pending;

        switch (m_currentSocialNetwork)
        {
        case SocialEnums.Network.Milenor:
            MilenorDisconnectSuccessHandler(Hatch.ConfiguredSocialNetwork);
            break;

        case SocialEnums.Network.Dummy:
            DummyDisconnectSuccessHandler();
            break;

        default:
            break;
        }
    }

    /// <summary>
    /// Id and SocialId both take the profile's Uid, and the name is the localized TID_ME text
    /// rather than the profile's own name.
    /// </summary>
    private void InitCurrentUser(Ralriro.User.SocialNetworkProfile profile)
    {
        m_currentUser = new SocialFriend
                        {
                            Provider = SocialEnums.Network.Milenor,
                            Id = profile.Uid,
                            SocialId = profile.Uid,
                            IsPlayer = true,
                            Name = SingletonMonoBehaviour<Localizer>.Instance.Resolve("TID_ME", null).translation,
                            AvatarUrl = profile.AvatarUrl
                        };
    }

    /// <summary>
    /// Keeps an existing provider rather than replacing it. Only a successful friend fetch posts
    /// SocialFriendsRefreshed, and a failed fetch is ignored. Leaderboards are marked not fresh
    /// before SocialNetworkConnected is posted.
    /// </summary>
    private void MilenorConnectSuccessHandler(
        Ralriro.User.SocialNetwork network,
        Ralriro.User.SocialNetworkProfile profile)
    {
        m_currentSocialNetworkStatus = SocialEnums.NetworkStatus.Connected;
        if (m_provider == null)
        {
            m_provider = new SocialFriendsProviderMilenor();
        }
        InitCurrentUser(profile);
        Hatch.ServiceFriends.GetFriends(
            (users) =>
            {
                EventManager.SendEvent(new SocialFriendsRefreshed
                {
                    IsSuccess = true
                });
            },
            (error) =>
            {
            });
        SingletonMonoBehaviour<LeaderboardManager, SingletonPolicyDontDestroy>.Instance.MarkAllLeaderboardsAsNotFresh();
        EventManager.SendEvent(new SocialNetworkConnected
        {
            IsSuccess = true
        });
    }

    private void MilenorConnectFailureHandler(
        Ralriro.User.SocialNetwork network,
        Ralriro.Friends.ConnectError e)
    {
        // The event carries the error name as text and leaves IsSuccess false.
        m_currentSocialNetworkStatus = SocialEnums.NetworkStatus.Disconnected;
        EventManager.SendEvent(new SocialNetworkConnected
        {
            Error = e.ToString()
        });
    }

    private void MilenorDisconnectSuccessHandler(Ralriro.User.SocialNetwork s)
    {
        m_currentSocialNetworkStatus = SocialEnums.NetworkStatus.Disconnected;
        // Must run before m_currentUser is cleared below, because it reads the current user's Id.
        GameAnalytics.SocialNetworkDisconnected(s.ToString(), m_currentUser.Id);
        m_provider = null;
        m_currentUser = null;
        SingletonMonoBehaviour<LeaderboardManager, SingletonPolicyDontDestroy>.Instance.ClearAllLeaderboards();
        SingletonMonoBehaviour<ImageCache>.Instance.ClearCache();
        Hatch.ServiceIdentity.Logout();
        EventManager.SendEvent(new SocialNetworkDisconnected
        {
            IsSuccess = true
        });
    }

    private void MilenorDisconnectFailureHandler(Ralriro.User.SocialNetwork s)
    {
        m_currentSocialNetworkStatus = SocialEnums.NetworkStatus.Connected;
        EventManager.SendEvent(new SocialNetworkDisconnected
        {
            Error = "Disconnect Failure"
        });
    }

    /// <summary>
    /// Uses the device-side profile for the current user, not the identity one, and keeps any
    /// provider that already exists.
    /// </summary>
    private void MilenorIsConnectedSuccessHandler(
        Ralriro.User.SocialNetworkProfile profileInIdentity,
        Ralriro.User.SocialNetworkProfile profileInDevice,
        Ralriro.User.SocialNetwork network)
    {
        m_currentSocialNetworkStatus = SocialEnums.NetworkStatus.Connected;
        if (m_provider == null)
        {
            m_provider = new SocialFriendsProviderMilenor();
        }
        InitCurrentUser(profileInDevice);
        EventManager.SendEvent(new SocialNetworkIsConnected
        {
            IsSuccess = true
        });
    }

    /// <summary>
    /// Only the error is used, posted as its name in the event.
    /// </summary>
    private void MilenorIsConnectedFailureHandler(
        Ralriro.User.SocialNetworkProfile profileInIdentity, 
        Ralriro.User.SocialNetworkProfile profileInDevice, 
        Ralriro.User.SocialNetwork network,
        Ralriro.Friends.IsConnectedError e)
    {
        m_currentSocialNetworkStatus = SocialEnums.NetworkStatus.Disconnected;
        EventManager.SendEvent(new SocialNetworkIsConnected
        {
            Error = e.ToString()
        });
    }

    /// <summary>
    /// Status stays Pending for 1 second, after which the provider, user and Connected event
    /// appear; SocialFriendsRefreshed follows at 2 seconds. setUseEstimatedTime makes both delays
    /// ignore Time.timeScale.
    /// </summary>
    private void DummyConnectSuccessHandler()
    {
        m_currentSocialNetworkStatus = SocialEnums.NetworkStatus.Pending;
        LeanTween.delayedCall(1f, () =>
        {
            m_currentSocialNetworkStatus = SocialEnums.NetworkStatus.Connected;
            m_provider = new SocialFriendsProviderDummy();
            CreateDummyCurrentUser();

            SingletonMonoBehaviour<LeaderboardManager, SingletonPolicyDontDestroy>.Instance.MarkAllLeaderboardsAsNotFresh();

            EventManager.SendEvent(new SocialNetworkConnected
            {
                IsSuccess = true
            });
        }).setUseEstimatedTime(true);

        LeanTween.delayedCall(2f, () =>
        {
            EventManager.SendEvent(new SocialFriendsRefreshed
            {
                IsSuccess = true
            });
        }).setUseEstimatedTime(true);
    }

    private void DummyDisconnectSuccessHandler()
    {
        m_currentSocialNetworkStatus = SocialEnums.NetworkStatus.Disconnected;
        m_provider = null;
        m_currentUser = null;
        // Can run from Awake through Load, so the LeaderboardManager instance is checked for null
        // here, unlike in the Milenor handler.
        if (SingletonMonoBehaviour<LeaderboardManager, SingletonPolicyDontDestroy>.Instance != null)
        {
            SingletonMonoBehaviour<LeaderboardManager, SingletonPolicyDontDestroy>.Instance.ClearAllLeaderboards();
        }

        EventManager.SendEvent(new SocialNetworkDisconnected
        {
            IsSuccess = true
        });
    }

    private void DummyIsConnectedSuccessHandler()
    {
        m_currentSocialNetworkStatus = SocialEnums.NetworkStatus.Connected;
        // Each successful dummy check builds a new provider, whereas Milenor keeps the existing
        // one.
        m_provider = new SocialFriendsProviderDummy();
        CreateDummyCurrentUser();

        EventManager.SendEvent(new SocialNetworkIsConnected
        {
            IsSuccess = true
        });
    }

    private void DummyIsConnectedFailureHandler()
    {
        m_currentSocialNetworkStatus = SocialEnums.NetworkStatus.Disconnected;
        // Sent with IsSuccess false and no Error text.
        EventManager.SendEvent(new SocialNetworkIsConnected());
    }

    private void CreateDummyCurrentUser()
    {
        // Fixed dummy player tagged Facebook, with Id 100 and AlreadyPlaying set; its avatar is a
        // file URL one level above Application.dataPath.
        m_currentUser = new SocialFriend
                        {
                            Provider = SocialEnums.Network.Facebook,
                            IsPlayer = true,
                            Id = "100",
                            Name = "Test Player",
                            AvatarUrl = "file://" + Application.dataPath + "/../Art/Avatars/testplayer.jpg",
                            AlreadyPlaying = true
                        };
    }

    private void Load()
    {
        // A missing key defaults to Milenor; the stored integer is cast straight back to the enum.
        m_currentSocialNetwork = (SocialEnums.Network) PlayerPrefs.GetInt("currentNetwork", (int) SocialEnums.Network.Milenor);
        // Assigns through the property, so for the Dummy network this connects or disconnects
        // immediately; only a stored 1 means connected.
        IsDummyConnected = PlayerPrefs.GetInt("isDummyConnected",0) == 1;
    }

    private void Save()
    {
        // Uses the same keys as Load, and the network is stored as its integer value.
        PlayerPrefs.SetInt("currentNetwork", (int) m_currentSocialNetwork);
        PlayerPrefs.SetInt("isDummyConnected", IsDummyConnected ? 1 : 0);
    }
}
