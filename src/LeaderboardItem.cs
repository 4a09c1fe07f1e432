/*
 * Fills one leaderboard row from a friend and a score, and decides which social action buttons the
 * row shows. SetData stores the friend and score, writes the name and score texts, and hands the
 * friend to the avatar. It then calls RefreshView, which reads sent mailbox messages and the
 * current level state to show or hide the send-life and brag buttons. Each action hides its button
 * at once and posts a message through the game client. On success it follows up with a platform
 * request and an achievement report; on failure the button is shown again.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

// Displays the loaded friend's name and score in a row.
// It also lets you send lives and messages on the native social platform.
public class LeaderboardItem : BaseLeaderboardItem
{
    [SerializeField] private AvatarSprite   m_avatarSprite;
    [SerializeField] private Text           m_name;
    [SerializeField] private Text           m_scoresText;

    [SerializeField] private Button         m_buttonSendLife;
    [SerializeField] private Button         m_buttonBrag;
    private SocialFriend m_socialFriend;
    private int m_scores;


    // Sets the friend info the the row will display.
    public override void SetData(SocialFriend socialFriend, int scores)
    {
        // A null friend leaves the previously stored friend and score untouched, and the row is
        // still refreshed from them.
        if (socialFriend != null)
        {
            m_socialFriend = socialFriend;
            m_scores = scores;

            // Only the text before the first space is shown, so "Ann Lee" becomes "Ann"; a name
            // with no space is shown whole.
            m_name.text = m_socialFriend.Name.Split(' ')[0];
            m_scoresText.text = m_scores.ToString();

            m_avatarSprite.SetSocialFriend(socialFriend);
        }

        RefreshView();
    }

    // Posts a Brag to the mailbox.
    public void Brag()
    {
        // Hiding the button before the request blocks repeat taps while the server call is
        // pending; the failure branch below shows it again.
        m_buttonBrag.gameObject.SetActive(false);
        // The brag carries the data name of the current level, which RefreshView later compares
        // against to decide whether this level was already bragged about.
        GameClient.Instance.MessageFriend(
            socialId:           m_socialFriend.SocialId,
            messageType:        "LEVEL_BRAGGING",
            amount:             1,
            levelDataName:      SingletonMonoBehaviour<GameManager>.Instance.GetLevelDataNameByLevelIndex(SingletonMonoBehaviour<GameManager>.Instance.CurrentLevelIndex),
            handler:            (GameRequestError err, srv.Messages data) =>
            {
                if (err == GameRequestError.NoError)
                {
                    PopupMessages.SendFacebookRequest(new string[] { m_socialFriend.SocialId }, PopupMessages.FacebookRequestType.Brag);
                    AchievementManager.Instance.ReportUnlocked("sendbrag");
                }
                else
                {
                    m_buttonBrag.gameObject.SetActive(true);
                }
            }
        );
    }

    // Posts a SendHeart to the mailbox.
    public void SendLife()
    {
        m_buttonSendLife.gameObject.SetActive(false);
        GameClient.Instance.MessageFriend(
            socialId:           m_socialFriend.SocialId,
            messageType:        "SEND_HEART",
            amount:             1,
            levelDataName:      String.Empty,
            handler:            (GameRequestError err, srv.Messages data) =>
            {
                if (err == GameRequestError.NoError)
                {
                    PopupMessages.SendFacebookRequest(new string[] { m_socialFriend.SocialId }, PopupMessages.FacebookRequestType.SendHearts);
                    GameAnalytics.SocialNetworkRequestSent(new[] { m_socialFriend.SocialId }, "send_heart", false, "leaderboard");
                    AchievementManager.Instance.ReportUnlocked("sendlife");
                }
                else
                {
                    m_buttonSendLife.gameObject.SetActive(true);
                }
            }
        );
    }

    // Makes the leaderboard item display based on its current model.
    public override void RefreshView()
    {
		// The send-life button appears for anyone but the player, unless a SEND_HEART message to
		// this friend is already recorded as sent.
		bool showSendLifeButton =
				!m_socialFriend.IsPlayer
			&&	SingletonMonoBehaviour<MailboxManager, SingletonPolicyDontDestroy>.Instance.GetSentMessageByReceiverIdAndType(m_socialFriend.SocialId, "SEND_HEART") == null;
        m_buttonSendLife.gameObject.SetActive(showSendLifeButton);

        MailboxManager.MailboxMessage bragMessage = SingletonMonoBehaviour<MailboxManager, SingletonPolicyDontDestroy>.Instance.GetSentMessageByReceiverIdAndType(m_socialFriend.SocialId, "LEVEL_BRAGGING");
        // A brag counts as already sent only when the recorded brag is for the level currently
        // loaded; a brag for another level does not hide the button.
        bool bragSendTodayLevel = (bragMessage != null && bragMessage.level == SingletonMonoBehaviour<GameManager>.Instance.CurrentLevelDataName);

        // All five conditions must hold, and the score test is strict: a level score of 1200
        // against a friend's 1000 shows the button, while 1000 against 1000 hides it.
        bool showSendBragButton =
            !m_socialFriend.IsPlayer
            && SingletonMonoBehaviour<GameManager>.Instance.IsNewHighscore
            && LevelManager.Instance != null
			&& LevelManager.Instance.Score > m_scores
            && !bragSendTodayLevel;

        m_buttonBrag.gameObject.SetActive(showSendBragButton);
    }
}
