using UnityEngine;
using UnityEngine.UI;

// The fixed rival row of a level's leaderboard: its name and picture are in the prefab, and its
// score is the level's gold-star limit. It has no social friend.
public class ShakiraItem : BaseLeaderboardItem
{
    [SerializeField] private Text m_scoresText;
    private int m_scores;

    // The friend is always null for this row and is not read.
    public override void SetData(SocialFriend socialFriend, int scores)
    {
        m_scores = scores;
        RefreshView();
    }

    public override void RefreshView()
    {
        m_scoresText.text = m_scores.ToString();
    }
}
