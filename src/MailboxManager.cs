using System;
using System.Collections.Generic;

/// <summary>
/// The player's messages as the game server last reported them: the inbox (hearts sent, hearts
/// asked for, brags) and the messages the player sent. Refreshed from every player status and
/// every message answer; each refresh sends Events.MailboxRefreshed. For the test network, dummy
/// messages from the dummy friends are kept after the server's inbox until removed.
/// </summary>
public class MailboxManager : SingletonMonoBehaviour<MailboxManager, SingletonPolicyDontDestroy>
{
	/// <summary>A message as the server sends it; level is the level data name a brag is about.</summary>
	public class MailboxMessage : srv.Message
	{
	}

	static readonly string[] s_dummyMessageTypes = { "SEND_HEART", "REQUEST_HEART", "LEVEL_BRAGGING" };

	List<MailboxMessage> m_serverInbox = new List<MailboxMessage>();
	List<MailboxMessage> m_dummyInbox = new List<MailboxMessage>();
	List<MailboxMessage> m_inbox = new List<MailboxMessage>();
	List<MailboxMessage> m_sent = new List<MailboxMessage>();

	public List<MailboxMessage> Inbox
	{
		get { return m_inbox; }
	}

	protected override void Awake()
	{
		base.Awake();
		GameClient.OnPlayerStatusUpdate += UpdatePlayerStatus;
		GameClient.OnMessagesStatusUpdate += UpdateMessages;
	}

	protected override void OnDestroy()
	{
		GameClient.OnPlayerStatusUpdate -= UpdatePlayerStatus;
		GameClient.OnMessagesStatusUpdate -= UpdateMessages;
		base.OnDestroy();
	}

	void UpdatePlayerStatus(srv.PlayerStatusResponse status)
	{
		if (status.messages != null)
		{
			UpdateMessages(status.messages);
		}
	}

	/// <summary>A list the answer leaves out (null) stays as it was.</summary>
	void UpdateMessages(srv.Messages messages)
	{
		if (messages.inbox != null)
		{
			m_serverInbox = ToMailboxMessages(messages.inbox);
		}
		if (messages.sent != null)
		{
			m_sent = ToMailboxMessages(messages.sent);
		}
		Refresh();
	}

	/// <summary>The player's sent message of that type to that friend (by social id); null if none.</summary>
	public MailboxMessage GetSentMessageByReceiverIdAndType(string receiverSocialId, string messageType)
	{
		return m_sent.Find(m => m.receiverId == receiverSocialId && m.messageType == messageType);
	}

	/// <summary>
	/// One message from each dummy friend, the types taking turns; brags are about the player's
	/// last unlocked level with its gold score. Dummy ids are negative, so they never meet the
	/// server's. Replaces the dummy messages made before.
	/// </summary>
	public void GenerateDummyMessages()
	{
		int levelIndex = GameProgress.Instance.LastLevelIndex;
		string level = GameManager.Instance.GetLevelDataNameByLevelIndex(levelIndex);
		int score = GameManager.Instance.GetLevelParams(levelIndex).m_starLimitGold;
		m_dummyInbox.Clear();
		foreach (SocialFriend friend in new SocialFriendsProviderDummy().Friends)
		{
			string messageType = s_dummyMessageTypes[m_dummyInbox.Count % s_dummyMessageTypes.Length];
			m_dummyInbox.Add(new MailboxMessage
			{
				messageId = -(m_dummyInbox.Count + 1),
				senderId = friend.SocialId,
				idType = "FACEBOOK",
				messageType = messageType,
				amount = messageType == "LEVEL_BRAGGING" ? 0 : 1,
				level = messageType == "LEVEL_BRAGGING" ? level : string.Empty,
				score = messageType == "LEVEL_BRAGGING" ? score : 0,
				lastUpdateDate = DateTime.UtcNow,
			});
		}
		Refresh();
	}

	public void RemoveDummyMessages()
	{
		m_dummyInbox.Clear();
		Refresh();
	}

	void Refresh()
	{
		m_inbox = new List<MailboxMessage>(m_serverInbox);
		m_inbox.AddRange(m_dummyInbox);
		EventManager.SendSimpleEvent(Events.MailboxRefreshed);
	}

	static List<MailboxMessage> ToMailboxMessages(srv.Message[] messages)
	{
		List<MailboxMessage> result = new List<MailboxMessage>();
		foreach (srv.Message m in messages)
		{
			result.Add(new MailboxMessage
			{
				messageId = m.messageId,
				senderId = m.senderId,
				receiverId = m.receiverId,
				idType = m.idType,
				messageType = m.messageType,
				amount = m.amount,
				level = m.level,
				score = m.score,
				lastUpdateDate = m.lastUpdateDate,
			});
		}
		return result;
	}
}
