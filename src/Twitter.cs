/*
 * Static wrapper around an Android Java class that handles Twitter sign-in, timeline display and
 * logout. Public methods forward to private helpers, and the helpers that reach Java open the
 * class, call one static method and dispose the handle. Login results arrive asynchronously:
 * caller handlers are added to two static events, and the Java side reports back through a proxy
 * object. Whichever outcome fires runs its own event and then clears both, so handlers from one
 * attempt never run for a later one.
 */
using UnityEngine;
using AOT;

public class Twitter
{
	public delegate void OnLoginResult();

	// ANDROID IMPL

	static string WrapperClassName = "com.cytavik.utils.TwitterKitWrapper";

	/// <summary>
	/// Implements the Java callback interface named in the base call; the Java side invokes Success
	/// or Failure by name.
	/// </summary>
	class LoginCallback : AndroidJavaProxy
	{
		public LoginCallback() : base("com.cytavik.utils.TwitterLoginCallback") {}

        void Success()
        {
            if (Twitter.OnLoggedIn != null)
            {
                Twitter.OnLoggedIn();
            }
            Twitter.OnLoggedIn = null;
            Twitter.OnLoginError = null;
        }

		void Failure()
        {
            if (Twitter.OnLoginError != null)
            {
                Twitter.OnLoginError();
            }
            Twitter.OnLoggedIn = null;
            Twitter.OnLoginError = null;
        }
	}
	// CALLBACKS
    
    private static event OnLoginResult OnLoggedIn;
    private static event OnLoginResult OnLoginError;

	// ANDROID IMPL
	private static void _twitter_initialize_default()
	{
    }

	private static void _twitter_initialize(string key, string secret)
    {
        using(AndroidJavaClass wrapperClass = new AndroidJavaClass(WrapperClassName))
        {
            wrapperClass.CallStatic("Initialize", key, secret);
        }
    }

    private static void _twitter_login(OnLoginResult onSuccess, OnLoginResult onError)
    {
        using (AndroidJavaClass wrapperClass = new AndroidJavaClass(WrapperClassName))
        {
            wrapperClass.CallStatic("Login", new LoginCallback());
        }
    }

    private static void _twitter_guest_login(OnLoginResult onSuccess, OnLoginResult onError)
    {
        using (AndroidJavaClass wrapperClass = new AndroidJavaClass(WrapperClassName))
        {
            wrapperClass.CallStatic("GuestLogin", new LoginCallback());
        }
    }

    private static void _twitter_show_timeline(string searchQuery, bool showTweetActions)
    {
        using (AndroidJavaClass wrapperClass = new AndroidJavaClass(WrapperClassName))
        {
            wrapperClass.CallStatic("ShowTimeline", searchQuery, showTweetActions);
        }
    }

    private static void _twitter_close_timeline()
    {

    }

    private static void _twitter_destroy()
    {
    }

    private static bool _twitter_is_logged_in(bool checkGuest)
    {
        using (AndroidJavaClass wrapperClass = new AndroidJavaClass(WrapperClassName))
        {
            // The flag is passed through unchanged; TwitterManager passes false to check for a
            // signed-in user and true to check for a guest session.
            return wrapperClass.CallStatic<bool>("IsLoggedIn", checkGuest);
        }
    }

    private static void _twitter_logout()
    {
        using (AndroidJavaClass wrapperClass = new AndroidJavaClass(WrapperClassName))
        {
            wrapperClass.CallStatic("Logout");
        }
    }

    // PUBLIC METHODS

    public static void Initialize()
    {
        _twitter_initialize_default();
    }

    public static void Initialize(string key, string secret)
    {
        _twitter_initialize(key, secret);
    }

    /// <summary>
    /// Same run-then-clear logic as LoginCallback, in static form marked for native callbacks;
    /// Login and LoginAsGuest hand these to the helpers.
    /// </summary>
    [MonoPInvokeCallback(typeof(OnLoginResult))]
    static void OnLoggedInCb()
    {
        if (OnLoggedIn != null)
        {
            OnLoggedIn();
        }
        OnLoggedIn = null;
        OnLoginError = null;
    }

    [MonoPInvokeCallback(typeof(OnLoginResult))]
    static void OnLoginErrorCb()
    {
        if (OnLoginError != null)
        {
            OnLoginError();
        }
        OnLoggedIn = null;
        OnLoginError = null;
    }

    public static void LoginAsGuest(OnLoginResult onSuccess, OnLoginResult onError)
    {
        // Handlers are added, not replaced: two calls made before a result both fire when it
        // arrives, and then both are removed.
        OnLoggedIn += onSuccess;
        OnLoginError += onError;

        _twitter_guest_login(OnLoggedInCb, OnLoginErrorCb);
    }

    public static void Login(OnLoginResult onSuccess, OnLoginResult onError)
    {
        OnLoggedIn += onSuccess;
        OnLoginError += onError;
        _twitter_login(OnLoggedInCb, OnLoginErrorCb);
    }

    public static void OpenTimeline(string searchQuery, bool showTweetActions)
    {
        _twitter_show_timeline(searchQuery, showTweetActions);
    }

    public static void CloseTimeline()
    {
        _twitter_close_timeline();
    }

    public static bool IsLoggedIn(bool checkGuest)
    {
        return _twitter_is_logged_in(checkGuest);
    }

    public static void Logout()
    {
        _twitter_logout();
    }
}
