/*
 * Shows a challenge counter and marks it complete once the score crosses a target. The target is
 * the level's StarLimitHero, or the opponent's score plus one when a brag is active, in which case
 * the opponent's avatar is shown too. OnShowChallengeIcon, subscribed in Start and unsubscribed in
 * OnDestroy, resets the state. HandleScoreUpdated has to be called after each score change.
 */
using UnityEngine;

public class HeroChallenge : MonoBehaviour
{
    [SerializeField]
    ChallengeCounter m_counter;

    SpriteRenderer m_backRenderer;
    AvatarSprite m_avatarSprite;
    int m_lastScore;

    public bool IsCompleted { get; private set; }

    public bool IsChallengeEnabled {
        get {
            return LevelManager.Instance.StarLimitHero > 0 || SingletonMonoBehaviour<GameManager>.Instance.CurrentBrag != null;
        }
    }

    void Start()
    {
        m_backRenderer = m_counter.transform.FindChildRecursively("Back").GetComponent<SpriteRenderer>();
        m_avatarSprite = m_backRenderer.GetComponent<AvatarSprite>();

        EventManager.Connect(Events.ShowChallengeIcon, OnShowChallengeIcon);
    }

    void OnDestroy()
    {
        EventManager.Disconnect(Events.ShowChallengeIcon, OnShowChallengeIcon);
    }

    void OnShowChallengeIcon()
    {
        // Stops any tween running on this object before the counter is shown again.
        LeanTween.cancel(gameObject);

        // When the challenge is disabled it stays marked completed, so HandleScoreUpdated never
        // calls SetComplete.
        IsCompleted = true;
        // Sets the baseline for the crossing test in HandleScoreUpdated.
        m_lastScore = LevelManager.Instance.Score;

        if (IsChallengeEnabled) {
            IsCompleted = false;
            string counterString = string.Empty;
            if (SingletonMonoBehaviour<GameManager>.Instance.CurrentBrag == null) {
                counterString = LevelManager.Instance.StarLimitHero.ToString();
            }
            else {
                counterString = SingletonMonoBehaviour<GameManager>.Instance.CurrentBrag.opponentScore.ToString();

                // Sets the avatar from the friend whose SocialId matches the brag's opponentId.
                // Find yields null when no friend matches.
                m_avatarSprite.SetSocialFriend(SingletonMonoBehaviour<SocialFriends, SingletonPolicyDontDestroy>.Instance.AllFriends.Find(x => x.SocialId == SingletonMonoBehaviour<GameManager>.Instance.CurrentBrag.opponentId));
            }
            m_counter.SetText(counterString);
            m_counter.Show();
        }
    }

    public void HandleScoreUpdated()
    {
        int score = LevelManager.Instance.Score;
        var brag = SingletonMonoBehaviour<GameManager>.Instance.CurrentBrag;
        // For example, with an opponent score of 500 the target is 501. A previous score of 480
        // rising to 520 completes the challenge, and a later rise to 600 does not, because the
        // last score is already 520.
        var target = brag == null ? LevelManager.Instance.StarLimitHero : brag.opponentScore + 1;
        // A brag is won only by beating the friend's score. Completion fires only on the update
        // that crosses the target, comparing against the previous score.
        bool isCompleted = score >= target && m_lastScore < target;

        // The IsCompleted guard means SetComplete runs at most once per OnShowChallengeIcon.
        if (isCompleted && !IsCompleted) {
            m_counter.SetComplete();
            IsCompleted = true;
        }

        m_lastScore = score;
    }
}
