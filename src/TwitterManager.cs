/*
 * Persistent singleton that keeps the game signed in to Twitter. It prefers a full user login when
 * the player was signed in last session or asks for one, and otherwise falls back to a guest
 * session. Whether the last session had a user login is stored in PlayerPrefs and reloaded at
 * startup. Login attempts run as coroutines at startup, on resume and on request, and a flag keeps
 * them from overlapping. Each public action is skipped when the game config disables Twitter.
 */
using System.Collections;
using UnityEngine;
using Server;

public class TwitterManager : SingletonMonoBehaviour<TwitterManager,SingletonPolicyDontDestroy>
{
    // State variables
    // was registered with twitter at previous session
    private bool        m_wasLastRegisterUser;
    /// <summary>
    /// Set for the whole of one DoLogin run, until its user or guest attempt reports back.
    /// </summary>
    private bool        m_isLoginInProgress;

    public static readonly string ConsumerKey = "YOUR_TWITTER_CONSUMER_KEY";
    public static readonly string Secret = "YOUR_TWITTER_CONSUMER_SECRET";

    /// <summary>
    /// PlayerPrefs key storing 1 or 0 for m_wasLastRegisterUser.
    /// </summary>
    static string KeyWasLastRegisteredUser = "twtr.was_last_registered_user";

    // Use this for initialization
    void Start () 
	{
        if (SingletonMonoBehaviour<GameConfig, SingletonPolicyDontDestroy>.Instance.IsTwitterEnabled)
        {
            Twitter.Initialize(ConsumerKey, Secret);

            m_wasLastRegisterUser = PlayerPrefs.GetInt(KeyWasLastRegisteredUser, 0) != 0;

            StartCoroutine( DoLogin() );
        }
    }

    // PUBLIC INTERFACE
    public bool IsUserLoggedIn
    {
        get
        {
            return Twitter.IsLoggedIn( false );
        }
    }

    public bool IsGuestLoggedIn
    {
        get
        {
            return Twitter.IsLoggedIn( true );
        }
    }

    public void Login()
    {
        if (SingletonMonoBehaviour<GameConfig, SingletonPolicyDontDestroy>.Instance.IsTwitterEnabled)
        {
            // Forcing makes DoLogin try a user login even if none was remembered.
            StartCoroutine( DoLogin( true ) );
        }
    }

    public void Logout()
    {
        if (SingletonMonoBehaviour<GameConfig, SingletonPolicyDontDestroy>.Instance.IsTwitterEnabled)
        {
            // Captured before Twitter.Logout, so the check below sees the state from before the
            // logout.
            bool wasUserLoggedIn = IsUserLoggedIn;
            Twitter.Logout();
            m_wasLastRegisterUser = false;
            PlayerPrefs.SetInt( KeyWasLastRegisteredUser, 0 );

            // After a user logout, a guest session is started if none exists; its outcome is
            // ignored.
            if ( wasUserLoggedIn && !IsGuestLoggedIn )
            {
                Twitter.LoginAsGuest(() =>
                {
                    // game logged as guest next time, if needed
                },
                () => 
                {
                    // not application error
                } );
            }
        }
    }

    public void OpenTimeLine()
    {
        if (SingletonMonoBehaviour<GameConfig, SingletonPolicyDontDestroy>.Instance.IsTwitterEnabled)
        {
            Twitter.OpenTimeline( SingletonMonoBehaviour<GameConfig, SingletonPolicyDontDestroy>.Instance.TwitterSearchQuery, false );
        }
    }

    // INTERNAL METHODS

    IEnumerator DoLogin( bool forceUserLogin = false )
    {
        // Does nothing when a login is already running, the device is offline or a user is already
        // signed in.
        if ( !m_isLoginInProgress &&
            Application.internetReachability != NetworkReachability.NotReachable && 
            !IsUserLoggedIn )
        {
            m_isLoginInProgress = true;

            if ( m_wasLastRegisterUser || forceUserLogin )
            {
                bool isDone = false;

                Twitter.Login(
                () =>
                {
                    isDone = true;
                }, 
                () =>
                {
                    isDone = true;
                } );

                // Polls each frame until either callback runs; success and failure both end the
                // wait, and the outcome is then read from IsUserLoggedIn.
                while ( !isDone )
                {
                    yield return null;
                }

                // Stores the result, so a failed login clears the flag and later automatic
                // attempts go straight to a guest login.
                m_wasLastRegisterUser = IsUserLoggedIn;

                PlayerPrefs.SetInt( KeyWasLastRegisteredUser, ( m_wasLastRegisterUser ) ? ( 1 ) : ( 0 ) );

                if ( IsUserLoggedIn )
                {
                    // User signed in, no need to sign as guest
                    SingletonMonoBehaviour<AchievementManager, SingletonPolicyDontDestroy>.Instance.ReportUnlocked( "connecttwitter" );
                    m_isLoginInProgress = false;
                    yield break;
                }
            }

            // Reached when no user login was tried or the attempt failed.
            if ( !IsUserLoggedIn )
            {
                bool isDone = false;

                Twitter.LoginAsGuest(
                () =>
                {
                    isDone = true;
                }, 
                ( ) =>
                {
                    isDone = true;
                } );

                while ( !isDone )
                {
                    yield return null;
                }
            }

            m_isLoginInProgress = false;
        }
    }

    void OnApplicationPause( bool pause )
    {
        // Retries on resume only, without forcing a user login.
        if ( !pause &&
            SingletonMonoBehaviour<GameConfig, SingletonPolicyDontDestroy>.Instance.IsTwitterEnabled )
        {
            StartCoroutine( DoLogin() );
        }
    }
}
