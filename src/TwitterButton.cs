/*
 * Shows or hides a button and its child images based on network, configuration, age-check and
 * sign-in conditions, rechecked once a second by a coroutine. Two inspector flags add sign-in
 * requirements on top of the shared conditions. Only one checking coroutine runs at a time,
 * because each start stops the previous one.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class TwitterButton : MonoBehaviour {

    [SerializeField]
    [Header("Enabled condition")]
    private bool  m_isNotLoggedIn;

    [SerializeField]
    private bool  m_isGuestOrUserLoggedIn;

    private bool                m_lastEnabled = false;
    private IEnumerator         m_coro = null;
    
    void Start()
    {
        StartCheckingCondition();
    }

    void OnEnable()
    {
        StartCheckingCondition();
    }

    void StartCheckingCondition()
    {
        if( m_coro != null )
        {
            StopCoroutine( m_coro );
            m_coro = null;
        }

        m_coro = CheckEnabledCondition();
        StartCoroutine( m_coro );
    }

    IEnumerator CheckEnabledCondition()
    {
        // A single WaitForSeconds is reused across iterations instead of allocating a new one each
        // second.
        var waitTime = new WaitForSeconds( 1f );

        SetEnabled( false, true );  // We start with disabled state, until adult condition get confirmed

        while( true )
        {
            int isAdultUser = SingletonMonoBehaviour<GameProgress, SingletonPolicyDontDestroy>.Instance.IsAdultUser();
            // Requires a connection and the feature enabled in config, plus either a finished
            // segment check or IsAdultUser equal to 1.
            bool isEnabled = ( Application.internetReachability != NetworkReachability.NotReachable ) &&
                SingletonMonoBehaviour<GameConfig, SingletonPolicyDontDestroy>.Instance.IsTwitterEnabled &&
                (SingletonMonoBehaviour<AssetDownloader, SingletonPolicyDontDestroy>.Instance.IsCOPPASegmentCheckComplete || isAdultUser == 1);

            // With both flags set, the button shows only when no user is signed in but a guest
            // session is.
            if( m_isNotLoggedIn )
            {
                isEnabled &= !SingletonMonoBehaviour<TwitterManager, SingletonPolicyDontDestroy>.Instance.IsUserLoggedIn;
            }

            if( m_isGuestOrUserLoggedIn )
            {
                isEnabled &= SingletonMonoBehaviour<TwitterManager, SingletonPolicyDontDestroy>.Instance.IsGuestLoggedIn   ||
                          SingletonMonoBehaviour<TwitterManager, SingletonPolicyDontDestroy>.Instance.IsUserLoggedIn;
            }

            SetEnabled( isEnabled, false );

            yield return waitTime;
        }
    }

    void SetEnabled( bool isEnabled, bool force = false )
    {
        // Components change only when the state flips, unless forced; the coroutine forces once at
        // start to hide the button whatever m_lastEnabled holds.
        if( m_lastEnabled != isEnabled || force )
        {
            m_lastEnabled = isEnabled;
            
            GetComponent<Image>().enabled = isEnabled;
            GetComponent<Image>().color = ( isEnabled ) ? (Color.white) : (Color.clear);

            var childImages = GetComponentsInChildren<Image>();
            foreach( var im in childImages )
            {
                im.enabled = isEnabled;
                im.color = ( isEnabled ) ? ( Color.white ) : ( Color.clear );
            }

            GetComponent<Button>().interactable = isEnabled;
        }
    }
}
