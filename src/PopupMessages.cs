/*
 * Drives the social messages popup, which shows either the player's inbox or a friend list for
 * asking for or sending hearts. On each view update, BuildFSM assembles a fresh panel state graph
 * and picks the start state from the social network status, the mode and the inbox size. Each
 * state's enter handler hides every panel and shows its own. The loading state runs
 * WaitUntilMailboxIsReady, which fires the event that leaves loading. Rows live in m_items, which
 * is shared by the fill, height, select-all and send logic, so the mode should be set through
 * UpdateModel before the view updates.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PopupMessages : PopupBase
{
	public enum MessagesMode
	{
		Inbox,
		RequestHearts,
		SendHearts
	}

	public enum FacebookRequestType
	{
		AskForHearts,
		SendHearts,
		Brag
	}

	const string m_stateNameNoFacebook = "stateNoFacebook";
	const string m_stateNameEmpty = "stateEmpty";
	const string m_stateNameInbox = "stateInbox";
	const string m_stateNameLoading = "stateLoading";
	const string m_stateAskForHearts = "stateAskForHearts";

	/// <summary>
	/// Chooses the title, the start state, the request type sent to the server and Facebook, and
	/// the analytics label; set only through UpdateModel.
	/// </summary>
	PopupMessages.MessagesMode m_mode;
	string m_analyticsContext;

	// outlets
	[SerializeField] GameObject m_messageItemPrefab;
	[SerializeField] GameObject m_messageBragItemPrefab;
	[SerializeField] HeartRequestItem m_heartRequestItemPrefab;
	[SerializeField] Text m_titleMessages;
	[SerializeField] Text m_titleAskForHearts;
	[SerializeField] Text m_titleSendHearts;
	[SerializeField] GameObject m_containerNoFacebook;
	[SerializeField] GameObject m_containerEmpty;
	[SerializeField] GameObject m_containerInbox;
	[SerializeField] GameObject m_containerLoading;
	[SerializeField] GameObject m_containerAskForHearts;
	[SerializeField] RectTransform m_contentInbox;
	[SerializeField] RectTransform m_contentAskForHearts;
	[SerializeField] ScrollRect m_contentInboxScrollRect;
	[SerializeField] ScrollRect m_contentAskForHeartsScrollRect;
	[SerializeField] Toggle m_toggleSelectAll;
	[SerializeField] Button m_buttonSend;

	/// <summary>
	/// Panel state machine, restarted with a freshly built graph on every UpdateView.
	/// </summary>
	[SerializeField]
	FSM m_messagesFSM = new FSM();

	/// <summary>
	/// Rows currently instantiated in whichever list is shown. Inbox rows carry no
	/// HeartRequestItem, which is why the select and send loops skip null components. Its count
	/// also decides the spacing in RecalculateContentHeight.
	/// </summary>
	List<GameObject> m_items = new List<GameObject>();

	/// <summary>
	/// Kept so OnEnterClosing can stop them: the inbox fill runs on GameManager, while the mailbox
	/// wait runs on this component.
	/// </summary>
	IEnumerator m_updateInboxCoroutine;
	IEnumerator m_waitUntilMailboxIsReadyCoroutine;

	public void UpdateModel(MessagesMode mode, string analyticsContext)
	{
		m_mode = mode;
		m_analyticsContext = analyticsContext;
	}

	/// <summary>
	/// Closes this popup and, 0.1 s after the close callback runs, reopens the same popup instance
	/// in SendHearts mode with the "empty_inbox" context, so the title and panel machine are
	/// rebuilt for the new mode.
	/// </summary>
	public void GoToSendLives()
	{
		Close( delegate {

			SingletonMonoBehaviour<GameManager>.Instance.DelayedCall( 0.1f, delegate {

				SingletonMonoBehaviour<PopupManager>.Instance.GetPopup<PopupMessages>().UpdateModel( PopupMessages.MessagesMode.SendHearts, "empty_inbox" );
				SingletonMonoBehaviour<PopupManager>.Instance.GetPopup<PopupMessages>().Open();

			});

		});
	}

	/// <summary>
	/// Starts a social connection and asks the panels to go to loading; only the no-Facebook state
	/// registers a transition on this event.
	/// </summary>
	public void Connect()
	{
		SingletonMonoBehaviour<SocialFriends, SingletonPolicyDontDestroy>.Instance.Connect();
		m_messagesFSM.ProcessEvent( Events.MessagesSwitchToLoading );
	}

	/// <summary>
	/// Sends a Facebook app request with a localized title and message picked by type, and with no
	/// confirmation step. A gray overlay covers the screen until the response arrives and is hidden
	/// on either outcome. onSuccess runs only on a Success result, and before the overlay is
	/// hidden.
	/// </summary>
	public static void SendFacebookRequest( string[] listOfUsers, FacebookRequestType type, Action onSuccess = null )
	{
		SingletonMonoBehaviour<PopupManager>.Instance.ShowOverlay( SingletonMonoBehaviour<PopupManager>.Instance.GrayOverlay, false );

		string titleId = string.Empty, messageId = string.Empty;

		switch ( type )
		{
			case FacebookRequestType.AskForHearts:
				titleId = "TID_FB_TITLE_ASK_FOR_HEARTS";
				messageId = "TID_FB_DESCR_ASK_FOR_HEARTS";
				break;
			case FacebookRequestType.SendHearts:
				titleId = "TID_FB_TITLE_SEND_FREE_HEARTS";
				messageId = "TID_FB_DESCR_SEND_FREE_HEARTS";
				break;
			case FacebookRequestType.Brag:
				titleId = "TID_FB_TITLE_BRAG";
				messageId = "TID_FB_DESCR_BRAG";
				break;
		}

		// Copies the ids into the SDK's own list type, keeping their order.
		Ralriro.StringList suids = new Ralriro.StringList();
		for ( int i = 0; i < listOfUsers.Length; ++i )
		{
			suids.Add( listOfUsers[ i ] );
		}

		Ralriro.Social.AppRequest request = new Ralriro.Social.AppRequest
		{
			Title = SingletonMonoBehaviour<Localizer>.Instance.Resolve( titleId ).translation,
			Message = SingletonMonoBehaviour<Localizer>.Instance.Resolve( messageId ).translation,
			UserIds = suids,
			InteractionMode = Ralriro.Social.AppRequest.UserInteractionMode.NoConfirmation
		};

		Hatch.Social.SendAppRequest( request, Ralriro.Social.Service.ServiceFacebook, new Ralriro.Social.AppRequestCallback( ( Ralriro.Social.Response response ) =>
		{
			if ( response.Result == Ralriro.Social.Response.ResultType.Success )
			{
				if ( onSuccess != null )
				{
					onSuccess();
				}

				SingletonMonoBehaviour<PopupManager>.Instance.HideOverlay( SingletonMonoBehaviour<PopupManager>.Instance.GrayOverlay, false );
			}
			else
			{
				SingletonMonoBehaviour<PopupManager>.Instance.HideOverlay( SingletonMonoBehaviour<PopupManager>.Instance.GrayOverlay, false );
			}
		} ) );
	}

	/// <summary>
	/// Sends a heart, or a request for one, to every friend whose row is selected. It goes first
	/// through the game server; only if the server answers OK is a Facebook request sent, and that
	/// request closes the popup on success. The please-wait overlay is hidden after any server
	/// response, while the Facebook call shows its own gray overlay.
	/// </summary>
	public void SendRequests()
	{
		SingletonMonoBehaviour<PopupManager>.Instance.ShowPleaseWaitOverlay();

		var users = new List<string>();
		foreach ( GameObject item in m_items )
		{
			HeartRequestItem requestItem = item.GetComponent<HeartRequestItem>();
			if ( requestItem != null && requestItem.IsSelected() )
			{
				users.Add( requestItem.GetSocialId() );
			}
		}

		var arrayOfUsers = users.ToArray();

		// The message type follows the mode: RequestHearts sends "REQUEST_HEART", and both other
		// modes send "SEND_HEART".
		GameClient.Instance.MessageFriend( arrayOfUsers,
		                                   ( m_mode == MessagesMode.RequestHearts ) ? "REQUEST_HEART" : "SEND_HEART",
		                                   1,
		                                   string.Empty,
		                                   delegate( GameRequestError err, srv.Messages data ) {
			if ( err == GameRequestError.OK )
			{
				SendFacebookRequest( arrayOfUsers, ( m_mode == MessagesMode.RequestHearts ) ? FacebookRequestType.AskForHearts : FacebookRequestType.SendHearts, delegate {
					Close();
				} );

				// Logged as soon as the server accepts, without waiting for the Facebook result.
				GameAnalytics.SocialNetworkRequestSent( arrayOfUsers, ( m_mode == MessagesMode.RequestHearts ) ? "ask_heart" : "send_heart", false, m_analyticsContext );
			}

			SingletonMonoBehaviour<PopupManager>.Instance.HidePleaseWaitOverlay();
		});
	}

	/// <summary>
	/// Copies the select-all toggle's current value to every heart row; inbox rows are skipped.
	/// </summary>
	public void OnSelectAll()
	{
		foreach ( GameObject item in m_items )
		{
			HeartRequestItem requestItem = item.GetComponent<HeartRequestItem>();
			if ( requestItem != null )
			{
				if ( m_toggleSelectAll.isOn )
				{
					requestItem.Select();
				}
				else
				{
					requestItem.Unselect();
				}
			}
		}
	}

	/// <summary>
	/// Shows the title for the mode, then restarts the panel machine from the state BuildFSM picks.
	/// </summary>
	protected override void UpdateView()
	{
		base.UpdateView();

		UpdateTitle();

		m_messagesFSM.Start( BuildFSM(), gameObject );
	}

	/// <summary>
	/// Builds the five panel states with their transitions and returns the start state. Only
	/// loading has transitions to the content panels, and only no-Facebook leads back to loading.
	/// Inbox, empty and ask-for-hearts are therefore left only by the next BuildFSM. Start choice:
	/// connected in Inbox mode gives inbox if the mailbox holds at least one message, else empty.
	/// Connected in either heart mode gives ask-for-hearts. Pending gives loading, and any other
	/// status gives no-Facebook.
	/// </summary>
	FSM.State BuildFSM()
	{
		var stateNoFacebook = new FSM.State { fsm = m_messagesFSM, name = m_stateNameNoFacebook, onEnter = OnEnterNoFacebook };
		var stateEmpty = new FSM.State { fsm = m_messagesFSM, name = m_stateNameEmpty, onEnter = OnEnterEmpty };
		var stateInbox = new FSM.State { fsm = m_messagesFSM, name = m_stateNameInbox, onEnter = OnEnterInbox };
		var stateLoading = new FSM.State { fsm = m_messagesFSM, name = m_stateNameLoading, onEnter = OnEnterLoading };
		var stateAskForHearts = new FSM.State { fsm = m_messagesFSM, name = m_stateAskForHearts, onEnter = OnEnterSendRequests };

		stateNoFacebook.AddTransition( new FSM.Transition { to = stateLoading, processEvent = ( eventId ) => { return eventId == Events.MessagesSwitchToLoading; } } );

		stateLoading.AddTransition( new FSM.Transition { to = stateNoFacebook, processEvent = ( eventId ) => { return eventId == Events.MessagesSwitchToNoFacebook; } } );
		stateLoading.AddTransition( new FSM.Transition { to = stateEmpty, processEvent = ( eventId ) => { return eventId == Events.MessagesSwitchToEmpty; } } );
		stateLoading.AddTransition( new FSM.Transition { to = stateInbox, processEvent = ( eventId ) => { return eventId == Events.MessagesSwitchToInbox; } } );
		stateLoading.AddTransition( new FSM.Transition { to = stateAskForHearts, processEvent = ( eventId ) => { return eventId == Events.MessagesSwitchToAskForHearts; } } );

		if ( SingletonMonoBehaviour<SocialFriends, SingletonPolicyDontDestroy>.Instance.CurrentSocialNetworkStatus == SocialEnums.NetworkStatus.Connected )
		{
			if ( m_mode == MessagesMode.Inbox )
			{
				return ( SingletonMonoBehaviour<MailboxManager, SingletonPolicyDontDestroy>.Instance.Inbox.Count > 0 ) ? stateInbox : stateEmpty;
			}
			else
			{
				return stateAskForHearts;
			}
		}
		else if ( SingletonMonoBehaviour<SocialFriends, SingletonPolicyDontDestroy>.Instance.CurrentSocialNetworkStatus == SocialEnums.NetworkStatus.Pending )
		{
			return stateLoading;
		}

		return stateNoFacebook;
	}

	void OnEnterNoFacebook( FSM.State state )
	{
		HideAllPanels();
		m_containerNoFacebook.SetActive( true );
	}

	/// <summary>
	/// The wait runs on this component and is stored so closing can stop it.
	/// </summary>
	void OnEnterLoading( FSM.State state )
	{
		HideAllPanels();
		m_containerLoading.SetActive( true );

		// start a coroutine to wait until mailbox is ready and process further state transitions when it is
		m_waitUntilMailboxIsReadyCoroutine = WaitUntilMailboxIsReady();
		StartCoroutine( m_waitUntilMailboxIsReadyCoroutine );
	}

	void OnEnterEmpty( FSM.State state )
	{
		HideAllPanels();
		m_containerEmpty.SetActive( true );
	}

	/// <summary>
	/// Clears old rows and collapses both content heights before filling. The fill runs on
	/// GameManager, so it is not tied to this popup's GameObject being active and has to be stopped
	/// explicitly when closing.
	/// </summary>
	void OnEnterInbox( FSM.State state )
	{
		HideAllPanels();
		m_containerInbox.SetActive( true );

		RemoveAllItems();
		m_updateInboxCoroutine = UpdateInboxPanel();
		SingletonMonoBehaviour<GameManager>.Instance.StartCoroutine( m_updateInboxCoroutine );
	}

	/// <summary>
	/// Creates one row per inbox message, one every 0.05 s, and grows the content height after
	/// each. Messages of type "LEVEL_BRAGGING" use the brag prefab and MessageBragItem; all others
	/// use MessageItem. Each row's first child must carry EnableOnVisible, which receives the
	/// scroll view's rect as its viewport.
	/// </summary>
	IEnumerator UpdateInboxPanel()
	{
		ResetScrollRects();

		float itemHeight = 0;
		int index = 0;

		foreach ( MailboxManager.MailboxMessage messageData in SingletonMonoBehaviour<MailboxManager, SingletonPolicyDontDestroy>.Instance.Inbox )
		{
			bool isBragItem = messageData.messageType == "LEVEL_BRAGGING";
			GameObject prefab = isBragItem ? m_messageBragItemPrefab : m_messageItemPrefab;

			GameObject go = (GameObject)GameObject.Instantiate( prefab, Vector3.zero, Quaternion.identity );

			RectTransform rectTransform = go.GetComponent<RectTransform>();
			rectTransform.SetParent( m_contentInbox );
			rectTransform.localScale = Vector3.one;
			rectTransform.localPosition = Vector3.zero;
			// The sibling index follows the inbox order, so rows stack top to bottom as they are
			// added.
			rectTransform.SetSiblingIndex( index );

			EnableOnVisible enableOnVisible = rectTransform.GetChild( 0 ).GetComponent<EnableOnVisible>();
			enableOnVisible.m_viewRect = m_contentInboxScrollRect.GetComponent<RectTransform>();

			if ( isBragItem )
			{
				go.GetComponent<MessageBragItem>().SetData( messageData );
			}
			else
			{
				go.GetComponent<MessageItem>().SetData( messageData );
			}

			m_items.Add( go );

			// Each call adds only this row's height plus spacing to the running content height.
			itemHeight = rectTransform.sizeDelta.y;
			RecalculateContentHeight( m_contentInbox, itemHeight );

			++index;

			yield return new WaitForSeconds( 0.05f );
		}

		yield break;
	}

	/// <summary>
	/// Enables Send only when at least one row is selected; with no rows it stays disabled. It is
	/// called only from the heart-list logic, where every row is a HeartRequestItem.
	/// </summary>
	void UpdateSendButton()
	{
		bool isSelected = false;
		foreach ( GameObject item in m_items )
		{
			HeartRequestItem requestItem = item.GetComponent<HeartRequestItem>();
			if ( requestItem.IsSelected() )
			{
				isSelected = true;
				break;
			}
		}

		m_buttonSend.interactable = isSelected;
	}

	/// <summary>
	/// Fills the heart list with one row per friend, all in one frame, unlike the staggered inbox
	/// fill. Rows report selection changes through two callbacks. The first turns select-all on
	/// once no heart row is left unselected, then refreshes Send. The second clears select-all and
	/// refreshes Send.
	/// </summary>
	void OnEnterSendRequests( FSM.State state )
	{
		HideAllPanels();
		m_containerAskForHearts.SetActive( true );

		RemoveAllItems();

		Action updateSelectAll = delegate {
			foreach ( GameObject item in m_items )
			{
				HeartRequestItem requestItem = item.GetComponent<HeartRequestItem>();
				if ( requestItem != null && !requestItem.IsSelected() )
				{
					return;
				}
			}

			m_toggleSelectAll.isOn = true;
		};

		Action unselect = delegate {
			m_toggleSelectAll.isOn = false;
			UpdateSendButton();
		};

		float itemHeight = 0;

		foreach ( SocialFriend friend in SingletonMonoBehaviour<SocialFriends, SingletonPolicyDontDestroy>.Instance.AllFriends )
		{
			HeartRequestItem heartRequestItem = (HeartRequestItem)GameObject.Instantiate( m_heartRequestItemPrefab, Vector3.zero, Quaternion.identity );
			heartRequestItem.GetComponent<RectTransform>().SetParent( m_contentAskForHearts );
			heartRequestItem.GetComponent<RectTransform>().localScale = Vector3.one;
			heartRequestItem.GetComponent<RectTransform>().localPosition = Vector3.zero;

			heartRequestItem.SetData( friend, delegate {

				updateSelectAll();
				UpdateSendButton();

			}, unselect );

			m_items.Add( heartRequestItem.gameObject );

			itemHeight = heartRequestItem.GetComponent<RectTransform>().sizeDelta.y;

			RecalculateContentHeight( m_contentAskForHearts, itemHeight );
		}

		// After building, the toggle shows all rows selected and Send is recomputed from the rows'
		// own selection.
		m_toggleSelectAll.isOn = true;
		UpdateSendButton();

		// Scroll positions are reset after the content has reached its final height.
		ResetScrollRects();
	}

	/// <summary>
	/// Grows the content by one row, plus 20 units of spacing once the list holds more than one
	/// row; m_items already includes the new row. Example with rows of 100: the height is 100 after
	/// the first row, 220 after the second and 340 after the third.
	/// </summary>
	void RecalculateContentHeight( RectTransform content, float itemHeight )
	{
		float newHeight = content.sizeDelta.y + itemHeight + ( ( m_items.Count > 1 ) ? 20.0f : 0 );
		content.SetSizeWithCurrentAnchors( RectTransform.Axis.Vertical, newHeight );
	}

	void HideAllPanels()
	{
		m_containerNoFacebook.SetActive( false );
		m_containerEmpty.SetActive( false );
		m_containerInbox.SetActive( false );
		m_containerLoading.SetActive( false );
		m_containerAskForHearts.SetActive( false );
	}

	/// <summary>
	/// Walks backward so removals don't disturb indexes still to be visited. It then collapses both
	/// content heights to zero, so the next fill grows them from 0.
	/// </summary>
	void RemoveAllItems()
	{
		for ( int i = m_items.Count - 1; i >= 0; --i )
		{
			GameObject item = m_items[ i ];
			GameObject.DestroyObject( item.gameObject );
			m_items.Remove( item );
		}

		m_contentInbox.SetSizeWithCurrentAnchors( RectTransform.Axis.Vertical, 0.0f );
		m_contentAskForHearts.SetSizeWithCurrentAnchors( RectTransform.Axis.Vertical, 0.0f );
	}

	void UpdateTitle()
	{
		m_titleMessages.gameObject.SetActive( m_mode == MessagesMode.Inbox );
		m_titleAskForHearts.gameObject.SetActive( m_mode == MessagesMode.RequestHearts );
		m_titleSendHearts.gameObject.SetActive( m_mode == MessagesMode.SendHearts );
	}

	/// <summary>
	/// A normalized position of 1 is the top of a ScrollRect.
	/// </summary>
	void ResetScrollRects()
	{
		m_contentInboxScrollRect.verticalNormalizedPosition = 1.0f;
		m_contentAskForHeartsScrollRect.verticalNormalizedPosition = 1.0f;
	}

	/// <summary>
	/// Stops whichever fill or wait coroutine is still running, so no rows are added and no panel
	/// event fires once closing starts. Each field is nulled so a later close doesn't stop it
	/// again.
	/// </summary>
	protected override void OnEnterClosing( FSM.State state )
	{
		base.OnEnterClosing( state );

		if ( m_updateInboxCoroutine != null )
		{
			SingletonMonoBehaviour<GameManager>.Instance.StopCoroutine( m_updateInboxCoroutine );
			m_updateInboxCoroutine = null;
		}

		if ( m_waitUntilMailboxIsReadyCoroutine != null )
		{
			StopCoroutine( m_waitUntilMailboxIsReadyCoroutine );
			m_waitUntilMailboxIsReadyCoroutine = null;
		}
	}

	/// <summary>
	/// Decides where loading goes. It waits frame by frame while the connection is pending; a
	/// disconnected status leads to no-Facebook. Otherwise it waits up to 10 s for a player status
	/// update. With no update or an empty inbox, heart modes go to ask-for-hearts and Inbox mode
	/// goes to empty. Otherwise, if no friends are known, it waits up to another 10 s for a friend
	/// refresh. It then picks ask-for-hearts in heart modes, inbox when friends exist, or empty.
	/// </summary>
	IEnumerator WaitUntilMailboxIsReady()
	{
		float timeout = 10.0f;

		while ( SingletonMonoBehaviour<SocialFriends, SingletonPolicyDontDestroy>.Instance.CurrentSocialNetworkStatus == SocialEnums.NetworkStatus.Pending )
		{
			yield return null;
		}

		if ( SingletonMonoBehaviour<SocialFriends, SingletonPolicyDontDestroy>.Instance.CurrentSocialNetworkStatus == SocialEnums.NetworkStatus.Disconnected )
		{
			m_messagesFSM.ProcessEvent( Events.MessagesSwitchToNoFacebook );
			yield break;
		}

		// request update player status
		bool isPlayerStatusUpdated = false;
		Action<srv.PlayerStatusResponse> onPlayerStatusUpdated = delegate( srv.PlayerStatusResponse response ) {
			isPlayerStatusUpdated = true;
		};

		// Subscribed only for this wait and removed afterward, whether or not an update came.
		GameClient.OnPlayerStatusUpdate += onPlayerStatusUpdated;

		float time = Time.time;
		// Time.time is scaled game time, so the 10 s limit stretches if the time scale is lowered.
		while ( !isPlayerStatusUpdated && ( Time.time - time < timeout ) )
		{
			yield return null;
		}

		GameClient.OnPlayerStatusUpdate -= onPlayerStatusUpdated;

		yield return new WaitForSeconds( 0.1f ); // this delay is important - see mailbox procedure in UpdatePlayerStatus()

		// if server is not responding, still process given logic transitions after timeout expires

		// process request hearts logic
		if ( !isPlayerStatusUpdated || ( SingletonMonoBehaviour<MailboxManager, SingletonPolicyDontDestroy>.Instance.Inbox.Count == 0 ) )
		{
			if ( m_mode != MessagesMode.Inbox )
			{
				m_messagesFSM.ProcessEvent( Events.MessagesSwitchToAskForHearts );
			}
			else
			{
				m_messagesFSM.ProcessEvent( Events.MessagesSwitchToEmpty );
			}

			yield break;
		}

		// wait until friends are refreshed
		if ( SingletonMonoBehaviour<SocialFriends, SingletonPolicyDontDestroy>.Instance.AllFriends.Count == 0 )
		{
			bool isFriendsRefreshed = false;
			Action<SocialFriendsRefreshed> onFriendsRefreshed = delegate( SocialFriendsRefreshed e ) {
				isFriendsRefreshed = true;
			};

			// Connected only for this wait and disconnected whether or not a refresh arrived.
			EventManager.Connect<SocialFriendsRefreshed>( onFriendsRefreshed );

			time = Time.time;
			while ( !isFriendsRefreshed && ( Time.time - time < timeout ) )
			{
				yield return null;
			}

			EventManager.Disconnect<SocialFriendsRefreshed>( onFriendsRefreshed );
		}

		// process normal logic - SendHearts / Inbox
		if ( m_mode != MessagesMode.Inbox )
		{
			m_messagesFSM.ProcessEvent( Events.MessagesSwitchToAskForHearts );
		}
		else if ( SingletonMonoBehaviour<SocialFriends, SingletonPolicyDontDestroy>.Instance.AllFriends.Count > 0 )
		{
			m_messagesFSM.ProcessEvent( Events.MessagesSwitchToInbox );
		}
		else
		{
			m_messagesFSM.ProcessEvent( Events.MessagesSwitchToEmpty );
		}
	}
}
