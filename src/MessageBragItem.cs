/*
 * Inbox row for a single mailbox message from a friend, offering accept and decline buttons for
 * level brag challenges. SetData stores the message and builds the view, and the FSM start state
 * chosen from the message type decides whether the buttons appear. Accepting checks lives,
 * optionally confirms with the server, then closes the messages popup and opens the level brief
 * before the brag is accepted. Declining deletes the message on the server and restores the
 * buttons if the request fails.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class MessageBragItem : MonoBehaviour
{
	private MailboxManager.MailboxMessage m_message;
	[SerializeField] private AvatarSprite m_avatarSprite;
	[SerializeField] private Text m_name;
	[SerializeField] private Text m_text;
	[SerializeField] private Button m_buttonAcceptBrag;
	[SerializeField] private Button m_buttonDeclineBrag;
	[SerializeField] private GameObject m_waiting;
	[SerializeField] private FSM m_fsm = new FSM();

	public void SetData(MailboxManager.MailboxMessage message)
	{
		m_message = message;

		UpdateView();
	}

	/// <summary>
	/// Both buttons are hidden first so they cannot be pressed again while this runs. On the Dummy
	/// network no server call is made; otherwise the server must accept the message first. Both
	/// paths close the messages popup, record the brag, open the level brief for its level and call
	/// GameManager.AcceptBrag half a second later.
	/// </summary>
	private void StartBragChallenge()
	{
		m_buttonAcceptBrag.gameObject.SetActive(false);
		m_buttonDeclineBrag.gameObject.SetActive(false);
		
		if(SingletonMonoBehaviour<SocialFriends, SingletonPolicyDontDestroy>.Instance.CurrentSocialNetwork == SocialEnums.Network.Dummy)
		{
			PopupManager.Instance.ShowOverlayCurtain(false);
			
			PopupManager.Instance.GetPopup<PopupMessages>().Close(()=>
			                                                      {
				GameManager.Instance.SetCurrentBrag(m_message);
				PopupManager.Instance.GetPopup<PopupLevelBrief>().UpdateModel(GameManager.Instance.GetLevelIndexByLevelDataName(m_message.level));
				PopupManager.Instance.GetPopup<PopupLevelBrief>().Open(null);
				
				LeanTween.delayedCall(0.5f, ()=>
				                      {
					GameManager.Instance.AcceptBrag(m_message);
				});
			});
		}
		else
		{
			PopupManager.Instance.ShowPleaseWaitOverlay();
			
			// The callback hides the please-wait overlay on success and failure alike.
			GameClient.Instance.AcceptMessage(""+m_message.messageId, (err, data)=>{
				if(err == GameRequestError.OK)
				{
					PopupManager.Instance.ShowOverlayCurtain(false);
					
					PopupManager.Instance.GetPopup<PopupMessages>().Close(()=>
					                                                      {
						GameManager.Instance.SetCurrentBrag(m_message);
						PopupManager.Instance.GetPopup<PopupLevelBrief>().UpdateModel(GameManager.Instance.GetLevelIndexByLevelDataName(m_message.level));
						PopupManager.Instance.GetPopup<PopupLevelBrief>().Open(null);
						
						GameAnalytics.SocialNetworkRequestAccepted(m_message.senderId, "brag");
						
						LeanTween.delayedCall(0.5f, ()=>
						                      {
							GameManager.Instance.AcceptBrag(m_message);
						});
					});
				}
				// show the buttons again, so the user can retry
				else if( (m_buttonAcceptBrag != null) && (m_buttonDeclineBrag != null) )
				{
					m_buttonAcceptBrag.gameObject.SetActive(true);
					m_buttonDeclineBrag.gameObject.SetActive(true);
				}
				
				PopupManager.Instance.HidePleaseWaitOverlay();
			});
		}	
	}

	public void AcceptBrag()
	{
		// With no lives the out-of-hearts popup opens instead; the first callback given to
		// UpdateModel runs StartBragChallenge, the second shows popup notifications.
		if(Inventory.Instance.LivesCount > 0)
		{
			StartBragChallenge();
		}
		else
		{
			PopupManager.Instance.GetPopup<PopupOutOfHearts>().UpdateMode(PopupOutOfHearts.Mode.OutOfHearts);
			PopupManager.Instance.GetPopup<PopupOutOfHearts>().UpdateModel(()=>{
				StartBragChallenge();
			}, ()=>{
				PopupManager.ShowPopupNotifications(null);
			});
			PopupManager.Instance.GetPopup<PopupOutOfHearts>().Open(null);
		}
	}

	public void DeclineBrag()
	{
		m_waiting.SetActive(true);
		
		m_buttonAcceptBrag.gameObject.SetActive(false);
		m_buttonDeclineBrag.gameObject.SetActive(false);
		
		// Success needs no work here; on failure the buttons come back for a retry, and the
		// waiting indicator is hidden in both cases.
		GameClient.Instance.DeleteMessage(""+m_message.messageId, (err, data)=>{
			if(err == GameRequestError.OK)
			{
			}
			// show the buttons again, so the user can retry
			else if( (m_buttonAcceptBrag != null) && (m_buttonDeclineBrag != null) )
			{
				m_buttonAcceptBrag.gameObject.SetActive(true);
				m_buttonDeclineBrag.gameObject.SetActive(true);
			}
			
			if(m_waiting != null)
			{
				m_waiting.SetActive(false);
			}		
		});
	}

	private void UpdateView()
	{
		// Nothing is shown when the message, the friends list or the sender among friends is
		// missing; the FSM only starts once the sender is found.
		if(m_message == null)
		{
			return;
		}
		
		if(SingletonMonoBehaviour<SocialFriends, SingletonPolicyDontDestroy>.Instance.AllFriends == null)
		{
			return;
		}
		
		SocialFriend sender = SingletonMonoBehaviour<SocialFriends, SingletonPolicyDontDestroy>.Instance.AllFriends.Find(f => f.SocialId.Equals(m_message.senderId));
		if(sender == null)
		{
			return;
		}

		m_fsm.Start(BuildFSM(), this.gameObject);

		// Only the first space-separated word of the sender's name is shown.
		m_name.text = sender.Name.Split(' ')[0];
				
		// The level index is zero-based, so adding 1 gives the shown number: index 4 appears as
		// level 5.
		m_text.text = string.Format(Localizer.Instance.Resolve("TID_INBOX_DESCR_BRAG", null).translation, (GameManager.Instance.GetLevelIndexByLevelDataName(m_message.level) + 1).ToString());
		
		m_avatarSprite.SetSocialFriend(sender);
	}

	private FSM.State BuildFSM()
	{
		FSM.State stateAcceptBrag = new FSM.State {fsm = m_fsm, name = "stateAcceptBrag", onEnter = OnEnterAcceptBrag};
		FSM.State stateUnknown = new FSM.State {fsm = m_fsm, name = "stateUnknown", onEnter = OnEnterUnknown};		
		
		// Only LEVEL_BRAGGING messages get the state that shows accept and decline; every other
		// type enters a state with all buttons hidden.
		switch (m_message.messageType)
		{
			case "LEVEL_BRAGGING": 
				return stateAcceptBrag;
			default:
				return stateUnknown;
		}
	}

	private void OnEnterAcceptBrag(FSM.State state)
	{
		HideAllButtons();

		if(m_buttonAcceptBrag != null && m_buttonDeclineBrag != null)
		{
			m_buttonAcceptBrag.gameObject.SetActive(true);
			m_buttonDeclineBrag.gameObject.SetActive(true);
		}
	}

	private void OnEnterUnknown(FSM.State state)
	{
		HideAllButtons();
	}

	private void HideAllButtons()
	{
		// Nothing is hidden unless all three references are set.
		if(m_buttonAcceptBrag != null && m_buttonDeclineBrag != null && m_waiting != null)
		{
			m_buttonAcceptBrag.gameObject.SetActive(false);
			m_buttonDeclineBrag.gameObject.SetActive(false);
			m_waiting.SetActive(false);
		}
	}
}
