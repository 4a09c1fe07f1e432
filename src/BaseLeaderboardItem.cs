using UnityEngine;

// Base class for a leaderboard row that shows a friend and their score.
public class BaseLeaderboardItem : MonoBehaviour
{
    /// <summary>
    /// Called with the friend and the score to show; the base version does nothing, so a row type
    /// without an override shows no data.
    /// </summary>
    public virtual void SetData(SocialFriend socialFriend, int scores)
    {
    }

    public virtual void RefreshView()
    {
    }
}
