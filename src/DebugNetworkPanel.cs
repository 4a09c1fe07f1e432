/*
 * Debug panel that calls the SocialFriends and LeaderboardManager singletons through public
 * methods and prints what comes back. Start subscribes four handlers on EventManager, and
 * OnDestroy removes the same four, so the two lists must change together. Results arrive only as
 * events. Each event handler rewrites one of the two Text fields, and leaderboard results reuse
 * the friends list field.
 */
using UnityEngine;
using UnityEngine.UI;

public class DebugNetworkPanel : MonoBehaviour
{

    [SerializeField]
    private Text m_connectionStatus;
    [SerializeField]
    private Text m_friendsList;

    [SerializeField]
    private InputField m_scoreToSubmit;
    [SerializeField]
    private InputField m_leaderboardToSubmit;
    [SerializeField]
    private InputField m_levelToSubmit;


    // Use this for initialization
    void Start()
    {
        EventManager.Connect<SocialNetworkConnected>(OnSocialNetworkConnected);
        EventManager.Connect<SocialFriendsRefreshed>(OnSocialFriendsRefreshed);
        EventManager.Connect<LeaderboardFetched>(OnLeaderboardFetched);

        EventManager.Connect<SocialNetworkDisconnected>(OnSocialNetworkDisconnected);
    }

    void OnDestroy()
    {
        EventManager.Disconnect<SocialNetworkConnected>(OnSocialNetworkConnected);
        EventManager.Disconnect<SocialFriendsRefreshed>(OnSocialFriendsRefreshed);
        EventManager.Disconnect<LeaderboardFetched>(OnLeaderboardFetched);

        EventManager.Disconnect<SocialNetworkDisconnected>(OnSocialNetworkDisconnected);
    }

    public void ConnectToNetwork()
    {
        SingletonMonoBehaviour<SocialFriends, SingletonPolicyDontDestroy>.Instance.Connect();
    }

    public void Disconnect()
    {
        SingletonMonoBehaviour<SocialFriends, SingletonPolicyDontDestroy>.Instance.Disconnect();
    }

    private void OnSocialNetworkConnected(SocialNetworkConnected e)
    {
        string msg = "DebugPanel :: OnSocialNetworkConnected :: ";
        if (e.IsSuccess)
        {
            msg += "Success ";
        }
        else
        {
            msg += " Error " + e.Error;
        }
        m_connectionStatus.text = msg;
    }

    private void OnSocialFriendsRefreshed(SocialFriendsRefreshed e)
    {
        var msg = "DebugPanel :: OnSocialFriendsRefreshed";
        // Lists every friend the SocialFriends singleton holds at that moment, one per line,
        // rather than data carried by the event.
        foreach (var friend in SingletonMonoBehaviour<SocialFriends, SingletonPolicyDontDestroy>.Instance.AllFriends)
        {
            msg += "\n " + friend.Name;
        }
        m_friendsList.text = msg;
    }

    public void SubmitScore()
    {
        int score = 0;
        // TryParse yields 0 for empty or non-numeric text, so a bad entry submits a score of zero.
        int.TryParse(m_scoreToSubmit.text, out score);

        // The level field names the target for both submit and fetch; the leaderboard field is
        // read only by FetchScores.
        SingletonMonoBehaviour<LeaderboardManager, SingletonPolicyDontDestroy>.Instance.SubmitScore(m_levelToSubmit.text, score);
    }

    public void FetchScores()
    {
        SingletonMonoBehaviour<LeaderboardManager, SingletonPolicyDontDestroy>.Instance.FetchScores(m_levelToSubmit.text, m_leaderboardToSubmit.text);
    }

    private void OnLeaderboardFetched(LeaderboardFetched e)
    {
        var msg = string.Empty;
        // A success that has no leaderboard also takes the error branch. Either result overwrites
        // the friends list text.
        if (e.IsSuccess && e.Leaderboard != null)
        {
            foreach (var score in e.Leaderboard.Scores)
            {
                msg += "\n" + score.Name + " " + score.Score;
            }
        }
        else
        {
            msg = "error : " + e.Error;
        }
        m_friendsList.text = msg;
    }

    private void OnSocialNetworkDisconnected(SocialNetworkDisconnected e)
    {

    }
}
