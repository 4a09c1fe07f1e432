using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Inbox row for a heart message: accepting a sent heart adds a life; accepting a request sends a
/// heart back to the friend who asked.
/// </summary>
public class MessageItem : MonoBehaviour
{
	private const string m_typeRequestHeart = "REQUEST_HEART";

	private MailboxManager.MailboxMessage m_message;
	[SerializeField] private AvatarSprite m_avatarSprite;
	[SerializeField] private Text m_name;
	[SerializeField] private Text m_text;
	[SerializeField] private Button m_buttonAccept;

	public void SetData(MailboxManager.MailboxMessage message)
	{
		m_message = message;

		UpdateView();
	}

	private bool IsRequest
	{
		get { return m_message.messageType == m_typeRequestHeart; }
	}

	/// <summary>
	/// The button is hidden while the request runs and comes back only on error, so the message
	/// can't be taken twice. The callback may arrive after this row is destroyed.
	/// </summary>
	public void Accept()
	{
		m_buttonAccept.gameObject.SetActive(false);
		PopupManager.Instance.ShowPleaseWaitOverlay();

		GameClient.Instance.AcceptMessage(""+m_message.messageId, (err, data)=>{
			if(err == GameRequestError.OK)
			{
				GameAnalytics.SocialNetworkRequestAccepted(m_message.senderId, IsRequest ? "ask_heart" : "send_heart");
				if(IsRequest)
				{
					// The wait overlay stays up until the heart has been sent.
					SendHeartBack();
					return;
				}
				Inventory.Instance.AddLives(1);
				GameAnalytics.InventoryGain(GameConfig.ItemTypes.Hearts.ToString(), string.Empty, 0, 1, 0, "inbox");
			}
			else if(m_buttonAccept != null)
			{
				m_buttonAccept.gameObject.SetActive(true);
			}

			PopupManager.Instance.HidePleaseWaitOverlay();
		});
	}

	private void SendHeartBack()
	{
		string[] receiver = new string[] { m_message.senderId };

		GameClient.Instance.MessageFriend(receiver, "SEND_HEART", 1, string.Empty, (err, data)=>{
			// The request has been taken from the inbox already, so a failed send is not retried here.
			if(err == GameRequestError.OK)
			{
				PopupMessages.SendFacebookRequest(receiver, PopupMessages.FacebookRequestType.SendHearts);
				GameAnalytics.SocialNetworkRequestSent(receiver, "send_heart", true, "inbox");
			}

			PopupManager.Instance.HidePleaseWaitOverlay();
		});
	}

	/// <summary>
	/// The sender's name and picture are shown only once the friends are loaded and the sender is
	/// among them.
	/// </summary>
	private void UpdateView()
	{
		m_buttonAccept.gameObject.SetActive(true);
		m_text.text = Localizer.Instance.Resolve(IsRequest ? "TID_INBOX_DESCR_REQUEST_HEART" : "TID_INBOX_DESCR_SEND_HEART").translation;

		if(SingletonMonoBehaviour<SocialFriends, SingletonPolicyDontDestroy>.Instance.AllFriends == null)
		{
			return;
		}

		SocialFriend sender = SingletonMonoBehaviour<SocialFriends, SingletonPolicyDontDestroy>.Instance.AllFriends.Find(f => f.SocialId.Equals(m_message.senderId));
		if(sender == null)
		{
			return;
		}

		// Shows only the text before the first space of the sender's name.
		m_name.text = sender.Name.Split(' ')[0];
		m_avatarSprite.SetSocialFriend(sender);
	}
}
