using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Star track manager.
/// Manages animations and displaying/hiding the star track,
/// based on the available leaderboard data
/// 
/// </summary>
public class StarTrackManager : SingletonMonoBehaviour<StarTrackManager, SingletonPolicyBase>
{
	/// <summary>
	/// Current star track element type
	/// </summary>
	public enum StarTrackElementType
	{
		COMING_SOON 	= 0,
		PLAYER 			= 1,
		FRIEND 			= 2,
		RANK 			= 3,
	}
	
	/// <summary>
	/// Star track element class.
	/// Holds data about the star amount, element type and which UIItem is linked to
	/// </summary>
	public class StarTrackElement : IComparable<StarTrackElement>
	{
		/// <summary>
		/// Start sorting star track elements
		/// </summary>
		/// <param name="other">Other.</param>
		public int CompareTo(StarTrackElement other)
		{
			// Order is by stars first; on a tie the player sorts above everything, then a friend
			// above a rank, so a player who equals a rank's stars counts as having reached it.
			if (m_stars != other.Stars)
			{
				return m_stars.CompareTo(other.Stars);
			}
			else
			{
				// Only the player case returns 1 without looking at other's type; two PLAYER
				// elements with equal stars would each compare greater.
				if (m_type == StarTrackElementType.PLAYER)
				{
					return 1;
				}
				else
				{
					if (m_type == other.Type)
					{
						return 0;
					}
					else
					{
						// Remaining ties: FRIEND over RANK is 1, and every other mixed pair,
						// including RANK or COMING_SOON against anything, is -1.
						if (m_type == StarTrackElementType.FRIEND && other.Type == StarTrackElementType.RANK)
						{
							return 1;
						}
						else
						{
							return -1;
						}	
					}
				}
			}
		}
		
		/// <summary>
		/// Initializes a new instance of <see cref="StarTrackManager+StarTrackElement"/> class.
		/// </summary>
		/// <param name="type">Type.</param>
		/// <param name="stars">Stars amount.</param>
		/// <param name="accountId">Account I.d.</param>
		public StarTrackElement (StarTrackElementType type, int stars, string accountId = "")
		{
			m_type = type;
			m_stars = stars;
			m_accountID = accountId;
		}
		
		/// <summary>
		/// Gets or sets the UI item.
		/// </summary>
		/// <value>The UI item.</value>
		public StarTrackItem UIItem
		{
			get
			{
				return m_uiItem;
			}
			set
			{
				m_uiItem = value;
			}
		}
		
		/// <summary>
		/// Gets or sets the UI number of stars.
		/// </summary>
		/// <value>Thenumber of stars.</value>
		public int Stars
		{
			get
			{
				return m_stars;
			}
			set
			{
				m_stars = value;
			}
		}
		
		/// <summary>
		/// Gets the type.
		/// </summary>
		/// <value>The type.</value>
		public StarTrackElementType Type
		{
			get
			{
				return m_type;
			}
		}
		
		/// <summary>
		/// Gets the account I.d.
		/// </summary>
		/// <value>The account I.d.</value>
		public string AccountID
		{
			get
			{
				return m_accountID;
			}
		}
		
		private StarTrackElementType m_type = StarTrackElementType.PLAYER;
		private int m_stars = 0;
		private string m_accountID = string.Empty;
		private StarTrackItem m_uiItem = null;
	}
	
	/// <summary>
	/// Height of the star track item prefab
	/// </summary>
	const int m_UIItemHeight = 246;
	
	/// <summary>
	/// The gap between star track elements
	/// </summary>
	const int m_UIItemGap = 20;
	
	/// <summary>
	/// List of all star track elements
	/// </summary>
	private List<StarTrackElement> m_allStarTrackElements = new List<StarTrackElement>();
	
	/// <summary>
	/// List of the currently displayed element
	/// </summary>
	private List<StarTrackElement> m_starTrackElementsSelection = new List<StarTrackElement>();
	
	/// <summary>
	/// Star track item prefab
	/// </summary>
	[SerializeField] private GameObject m_starTrackItemPrefab;
	
	/// <summary>
	/// UI star track item container
	/// </summary>
	[SerializeField] private GameObject m_itemContainer;
	
	/// <summary>
	/// The open close button.
	/// </summary>
	[SerializeField] private Button m_openCloseButton;
	
	/// <summary>
	/// The star track mask.
	/// </summary>
	[SerializeField] private RectTransform m_starTrackMask;
	
	/// <summary>
	/// Star track masked height when closed.
	/// </summary>
	private float m_starTrackMaskClosedHeight;
	
	/// <summary>
	/// Star track masked height when opened.
	/// </summary>
	private float m_starTrackMaskOpenedHeight = 1050f;
	
	/// <summary>
	/// The star track current finite state machine.
	/// </summary>
	[SerializeField] private FSM m_fsm = new FSM();
	
	/// <summary>
	/// The element move duration.
	/// </summary>
	[SerializeField] private float m_elementMoveDuration = 0.8f;
	
	/// <summary>
	/// The open close duration.
	/// </summary>
	[SerializeField] private float m_openCloseDuration = 0.5f;
	
	/// <summary>
	/// The star tack closed state.
	/// </summary>
	FSM.State m_stateClosed;

	/// <summary>
	/// The star tack opening state.
	/// </summary>
	FSM.State m_stateOpening;

	/// <summary>
	/// The star tack opened state.
	/// </summary>
	FSM.State m_stateOpened;

	/// <summary>
	/// The star tack closing state.
	/// </summary>
	FSM.State m_stateClosing;

	/// <summary>
	/// The m state closed name.
	/// </summary>
	readonly string m_stateClosedName = "stateClosed";
	
	/// <summary>
	/// The m state opening name.
	/// </summary>
	readonly string m_stateOpeningName = "stateOpening";
	
	/// <summary>
	/// The m state opened name.
	/// </summary>
	readonly string m_stateOpenedName = "stateOpened";
	
	/// <summary>
	/// The m state closing name.
	/// </summary>
	readonly string m_stateClosingName = "stateClosing";
	
	/// <summary>
	/// The ranks.
	/// </summary>
	private GameConfig.Rank[] m_ranks = null;
	
	/// <summary>
	/// The colors the ranks have.
	/// </summary>
	private Color[] m_rankColors = null;
	
	/// <summary>
	/// The rank element shown as the topmost element of the star track.
	/// </summary>
	private StarTrackElement m_rankOnTop = null;
	
	/// <summary>
	/// The rank that was reached.
	/// </summary>
	private StarTrackElement m_reachedRank = null;
	
	/// <summary>
	/// The has star track rank reward popup been closed.
	/// </summary>
	private bool m_starTrackRewardPopupClosed = false;
	
	/// <summary>
	/// The has star track tutorial popup been closed.
	/// </summary>
	private bool m_starTrackFirstRankTutorialClosed = false;
	
	/// <summary>
	/// The no internet reconnection popup has closed.
	/// </summary>
	private bool m_noInternetPopupClosed = false;
	
	/// <summary>
	/// The hard coded offset we move the button up when we open the star track.
	/// </summary>
	private int m_containerButtonOffset = 140;

	/// <summary>
	/// The star track this component belongs to.
	/// </summary>
	private GameObject m_gameObject;

	/// <summary>
	/// The star track items container RectTransform.
	/// </summary>
	private RectTransform m_itemContainerRectTrans;

	/// <summary>
	/// The open close button RectTransform.
	/// </summary>
	private RectTransform m_openCloseButtonRectTrans;

	/// <summary>
	/// The hard coded offset of the star track when opened and closed.
	/// </summary>
	private int m_containerOffset = 100;

	/// <summary>
	/// The star track item selection min index.
	/// </summary>
	private int m_selectedItemsMinIndex;

	/// <summary>
	/// The star track item selection max index.
	/// </summary>
	private int m_selectedItemsMaxIndex;

	/// <summary>
	/// The player element index in all star elements collection.
	/// </summary>
	private int m_playerIndexInAllElements;

	/// <summary>
	/// The start star track elements offset.
	/// </summary>
	private int m_containerStartPosY;
	
	/// <summary>
	/// The element for the last column - it will always display coming soon
	/// </summary>
	private StarTrackElement m_elemComingSoon = new StarTrackElement(StarTrackElementType.COMING_SOON, 10000000, string.Empty);
	
	/// <summary>
	/// Awake this instance.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();

		m_starTrackMaskClosedHeight = m_starTrackMask.sizeDelta.y;
		m_itemContainerRectTrans = m_itemContainer.GetComponent<RectTransform>();
		m_openCloseButtonRectTrans = m_openCloseButton.gameObject.GetComponent<RectTransform>();
		m_gameObject = gameObject;
		m_ranks = SingletonMonoBehaviour<GameConfig, SingletonPolicyDontDestroy>.Instance.Ranks;
		m_rankColors = PuzzleData.Instance.m_rankColors;
		
		EventManager.Connect<RanksLeaderboardFetched>(OnRanksLeaderboardFetched);
		EventManager.Connect(Events.StarTrackRankRewardPopupClosed, OnRankRewardPopupClosed);
		EventManager.Connect(Events.StarTrackFirstRankTutorialClosed, OnFirstRankTutorialClosed);
		// An initial fetch is requested here; the empty track built below shows until the result
		// arrives.
		SingletonMonoBehaviour<LeaderboardManager, SingletonPolicyDontDestroy>.Instance.FetchScores(LeaderboardManager.STARS_LEADERBOARD_NAME, "level");
		EventManager.Connect<SocialNetworkDisconnected>(OnSocialNetworkDisconnected);
		EventManager.Connect(Events.StarTrackUpdateStarCounter, OnUpdateStarCounter);

		
		
		// The empty track is built before the FSM starts, while m_stateClosed is still unset, so
		// this build does not open the track.
		InitWithEmptyLeaderboard();
		m_fsm.Start(BuildFSM(), m_gameObject);
	}
	
	/// <summary>
	/// Update star counter event.
	/// Some actions might forfeit while the star track item refreshes itself using an unreliable source
	/// To make sure we are up to date, we refetch the ranks leaderboard
	/// </summary>
	private void OnUpdateStarCounter()
	{
		FetchRankLeaderboardData();
	}
	
	/// <summary>
	/// Social network disconected event.
	/// Reinitialize the star track
	/// With no friend data
	/// </summary>
	/// <param name="obj">Object.</param>
	private void OnSocialNetworkDisconnected(SocialNetworkDisconnected obj)
	{
		InitWithEmptyLeaderboard();
	}
	
	/// <summary>
	/// Raises the rank reward popup closed event.
	/// </summary>
	private void OnRankRewardPopupClosed()
	{
		m_starTrackRewardPopupClosed = true;
	}
	
	/// <summary>
	/// Raises the first rank tutorial popup closed event.
	/// </summary>
	private void OnFirstRankTutorialClosed()
	{
		m_starTrackFirstRankTutorialClosed = true;
	}
	
	
	/// <summary>
	/// Request feach rank leaderboard data.
	/// </summary>
	public void FetchRankLeaderboardData()
	{
		if (SocialFriends.Instance.IsAvailable)
		{
			SingletonMonoBehaviour<LeaderboardManager, SingletonPolicyDontDestroy>.Instance.FetchScores(
				LeaderboardManager.STARS_LEADERBOARD_NAME, "level");
		}
		else
		{
			// Without social friends the track is rebuilt with only the player, ranks and the last
			// element.
			InitWithEmptyLeaderboard();
		}
	}
	
	
	
	/// <summary>
	/// Returns if star track item is initialized - if it has element in its selection
	/// </summary>
	/// <returns><c>true</c>, if initialized was ised, <c>false</c> otherwise.</returns>
	private bool IsInitialized()
	{
		return m_starTrackElementsSelection.Count > 0;
	}
	
	/// <summary>
	/// Raises the all stars updated event
	/// Refetch the leaderboard data
	/// </summary>
	/// <param name="ev">Ev.</param>
	private void OnAllStarsUpdated(AllStarsUpdatedEvent ev)
	{
		SingletonMonoBehaviour<LeaderboardManager, SingletonPolicyDontDestroy>.Instance.FetchScores(
			LeaderboardManager.STARS_LEADERBOARD_NAME, "level");
	}
	
	/// <summary>
	/// On enable star track item
	/// </summary>
	private void OnEnable()
	{
		// Subscribed only while enabled, so star updates while inactive trigger no refetch.
		EventManager.Connect<AllStarsUpdatedEvent>(OnAllStarsUpdated);
	}
	
	/// <summary>
	/// Raises the game progress updated.
	/// </summary>
	private void OnGameProgressUpdated()
	{
		SingletonMonoBehaviour<LeaderboardManager, SingletonPolicyDontDestroy>.Instance.FetchScores(
			LeaderboardManager.STARS_LEADERBOARD_NAME, "level");
	}
	
	/// <summary>
	/// Raises the disable event.
	/// </summary>
	private void OnDisable()
	{
		EventManager.Disconnect<AllStarsUpdatedEvent>(OnAllStarsUpdated);
	}
	
	/// <summary>
	/// Raises the destroy event.
	/// </summary>
	protected override void OnDestroy()
	{
		base.OnDestroy();
		
		EventManager.Disconnect<RanksLeaderboardFetched>(OnRanksLeaderboardFetched);
		EventManager.Disconnect(Events.StarTrackRankRewardPopupClosed, OnRankRewardPopupClosed);
		EventManager.Disconnect(Events.StarTrackFirstRankTutorialClosed, OnFirstRankTutorialClosed);
		EventManager.Disconnect<SocialNetworkDisconnected>(OnSocialNetworkDisconnected);
		EventManager.Disconnect(Events.StarTrackUpdateStarCounter, OnUpdateStarCounter);
	}
	
	/// <summary>
	/// Raises the ranks leaderboard fetched event.
	/// </summary>
	/// <param name="ev">Ev.</param>
	private void OnRanksLeaderboardFetched(RanksLeaderboardFetched ev)
	{
		// A failed fetch leaves the current elements as they are.
		if (ev.IsSuccess)
		{
			CreateStarTrackElements(ev.Leaderboard);
		}
	}
	
	/// <summary>
	/// Creates the star track elements.
	/// Uses the leaderboard fetched to create a list of all the element is will display
	/// Takes only the 5 which the player can see
	/// </summary>
	/// <param name="leaderBoard">Leader board.</param>
	private void CreateStarTrackElements(LeaderboardManager.Leaderboard leaderBoard)
	{
		//Destroy all previous elements
		for (int i = 0; i < m_allStarTrackElements.Count; ++i)
		{
			// The extra rank item created for the top slot is not in this list; it is destroyed
			// after this loop.
			if (m_allStarTrackElements[i].UIItem != null)
			{
				Destroy(m_allStarTrackElements[i].UIItem.gameObject);
			}
		}
		if (m_rankOnTop != null && m_rankOnTop.UIItem != null)
		{
			Destroy(m_rankOnTop.UIItem.gameObject);
		}
		// m_elemComingSoon is reused across rebuilds; its UIItem was destroyed above and is
		// replaced when it is selected again.
		m_allStarTrackElements.Clear();
		
		//Generate all Star track elements from the leaderboard data
		m_allStarTrackElements.Add(m_elemComingSoon);
		for (int i = 0; i < m_ranks.Length; ++i)
		{
			m_allStarTrackElements.Add(new StarTrackElement(StarTrackElementType.RANK, m_ranks[i].stars));
		}
		
		// playerStars is local progress and only picks the next rank; the player's shown total may
		// come from the leaderboard score.
		int playerStars = SingletonMonoBehaviour<GameProgress, SingletonPolicyDontDestroy>.Instance.CountAllStars();
		StarTrackElement playerElement = null;
		for (int i = 0; i < leaderBoard.Scores.Count; ++i)
		{
			if (leaderBoard.Scores[i].IsPlayer)
			{
				// Only the first score marked as the player is used, so repeated player entries
				// are ignored.
				if (playerElement == null)
				{
					playerElement = new StarTrackElement(StarTrackElementType.PLAYER,
						leaderBoard.Scores[i].Score, leaderBoard.Scores[i].AccountId);
					m_allStarTrackElements.Add(playerElement);
				}
			}
			else
			{
				SocialFriend friend = 
					LeaderboardManager.LeaderboardScore.GetSocialFriendByAccountId(leaderBoard.Scores[i].AccountId);
				// Scores whose account does not match a known social friend are dropped.
				if (friend != null)
				{
					m_allStarTrackElements.Add(new StarTrackElement(StarTrackElementType.FRIEND,
										   leaderBoard.Scores[i].Score, leaderBoard.Scores[i].AccountId));
				}
			}
		}
		
		//If player is missing from the leaderboard fetched, add him with local stars data
		if (playerElement == null)
		{
			playerElement = new StarTrackElement(StarTrackElementType.PLAYER,
				SingletonMonoBehaviour<GameProgress, SingletonPolicyDontDestroy>.Instance.CountAllStars(),
				SingletonMonoBehaviour<SocialFriends, SingletonPolicyDontDestroy>.Instance.CurrentUserId());
			m_allStarTrackElements.Add(playerElement);
		}
		
		//Sort the elements by stars amount and dispaly type
		m_allStarTrackElements.Sort();
		
		//Selection idices represent which elements will be displayed
		m_playerIndexInAllElements = m_allStarTrackElements.IndexOf(playerElement);
		// Selection is five elements: one below the player and three above, or four above when the
		// player is first. Example: player at index 2 of 9 gives min 1, max 5.
		m_selectedItemsMaxIndex = Mathf.Min((m_playerIndexInAllElements == 0) ?
			 		m_playerIndexInAllElements + 4 :
			 		m_playerIndexInAllElements + 3, m_allStarTrackElements.Count - 1);
		m_selectedItemsMinIndex = Mathf.Max(m_playerIndexInAllElements - 1, 0);
		
		// Near the top of the list the max is capped, so the window is widened downward to keep
		// five elements. Example: player at index 7 of 9 gives max 8, min 6, three elements, so
		// min moves to 4.
		int numAddElems = 5 - (m_selectedItemsMaxIndex - m_selectedItemsMinIndex + 1);
		if (numAddElems > 0)
		{
			m_selectedItemsMinIndex = Mathf.Max(0, m_selectedItemsMinIndex - numAddElems);
		}
		
		//Build the actual UI columns list and populate it with the data we got
		m_starTrackElementsSelection = m_allStarTrackElements.GetRange(m_selectedItemsMinIndex,
			 	m_selectedItemsMaxIndex - m_selectedItemsMinIndex + 1);
		for (int i = 0; i < m_starTrackElementsSelection.Count; ++i)
		{
			GameObject uiItem = Instantiate(m_starTrackItemPrefab) as GameObject;
			uiItem.transform.SetParent(m_itemContainer.transform, false);
			StarTrackItem starTrackItem = uiItem.GetComponent<StarTrackItem>();
			m_starTrackElementsSelection[i].UIItem = starTrackItem;
			// Selection is stored lowest first, but UI slot 0 is the top row, so the last element
			// goes to slot 0.
			int positionIndex = m_starTrackElementsSelection.Count - 1 - i;
			starTrackItem.SetPosition(GetPositionForSelecionIndex(positionIndex));
			
			starTrackItem.SetData(m_starTrackElementsSelection[i].Type, 
				m_starTrackElementsSelection[i].AccountID,
				m_starTrackElementsSelection[i].Stars,
				GetRankColorForStars(m_starTrackElementsSelection[i].Stars));
		}
		
		//Stretch the UI container to match the number of elements
		m_itemContainerRectTrans.sizeDelta = new Vector2(m_itemContainerRectTrans.sizeDelta.x,
			m_starTrackElementsSelection.Count * m_UIItemHeight + (m_starTrackElementsSelection.Count + 1) * m_UIItemGap);
				
		//Reset the rank shown on top of the star track
		m_rankOnTop = null;
		
		//Check if we have rank above player
		if (!HasRankAbovePlayer(m_starTrackElementsSelection))
		{
			//If no rank, get next rank for player and create it
			GameConfig.Rank nextRank = GetNextRankForStars(playerStars);
			if (nextRank != null)
			{
				CreateAndSetRankAsTopMostElement(nextRank);
				// The topmost selected element sits under the extra rank item in slot 0, so it is
				// hidden rather than drawn twice.
				m_starTrackElementsSelection[m_starTrackElementsSelection.Count - 1].UIItem.SetAlpha(0.0f);
			}
		}
		
		//If star track is closed and active, animate it open
		if (m_fsm.IsCurrent(m_stateClosed) && m_gameObject.activeInHierarchy)
		{
			m_fsm.ProcessEvent(Events.StarTrackOpen);
		}
	}
	
	/// <summary>
	/// Creates the rank element and sets it as the highest element in the star track
	/// </summary>
	/// <param name="rank">Rank.</param>
	private void CreateAndSetRankAsTopMostElement(GameConfig.Rank rank)
	{
		//Instaniate rank object and put it in its place of the UI
		GameObject uiItem = Instantiate(m_starTrackItemPrefab) as GameObject;
		uiItem.transform.SetParent(m_itemContainer.transform, false);
		StarTrackItem starTrackItem = uiItem.GetComponent<StarTrackItem>();
		starTrackItem.SetPosition(GetPositionForSelecionIndex(0));
		
		//Apply rank data
		starTrackItem.SetData(StarTrackElementType.RANK, string.Empty,
							  rank.stars, GetRankColorForStars(rank.stars));
		
		//Create the actual object
		m_rankOnTop = new StarTrackElement(StarTrackElementType.RANK, rank.stars, string.Empty);
		m_rankOnTop.UIItem = starTrackItem;
	}
	
	/// <summary>
	/// Gets the position for index in the StarTrackSelection list
	/// </summary>
	/// <returns>The position for selecion index.</returns>
	/// <param name="index">Index.</param>
	private Vector3 GetPositionForSelecionIndex(int index)
	{
		// Slots run downward from the container's top edge. Example: slot 2 is at y = -20 - 2*246
		// - 2*20 = -552.
		return new Vector3(m_itemContainerRectTrans.sizeDelta.x * 0.5f,
			-m_UIItemGap - index * m_UIItemHeight - index * m_UIItemGap, 0.0f);
	}
	
	/// <summary>
	/// Highlights the player's element
	/// </summary>
	/// <returns>The player element.</returns>
	public IEnumerator HighlightPlayerElement()
	{
		yield return StartCoroutine(m_allStarTrackElements[m_playerIndexInAllElements].UIItem.HighlightElement());
	}
	
	/// <summary>
	/// Restores the player's element from highlight
	/// </summary>
	/// <returns>The player element.</returns>
	public IEnumerator UnHighlightPlayerElement()
	{
		yield return StartCoroutine(m_allStarTrackElements[m_playerIndexInAllElements].UIItem.UnhighlightElement());
	}
	
	/// <summary>
	/// Debug star add method. For testing purposes
	/// </summary>
	/// <param name="starAmount">Star amount.</param>
	public void DebugAddStars(int starAmount)
	{
		SingletonMonoBehaviour<LeaderboardManager, SingletonPolicyDontDestroy>.Instance.SubmitScore(
			LeaderboardManager.STARS_LEADERBOARD_NAME,
			SingletonMonoBehaviour<GameProgress, SingletonPolicyDontDestroy>.Instance.CountAllStars() + starAmount);
		StartCoroutine(DebugAddStarsInternal(starAmount));
	}
	
	/// <summary>
	/// Internal logic for debuging adding
	/// </summary>
	/// <returns>The add stars internal.</returns>
	/// <param name="starAmount">Star amount.</param>
	private IEnumerator DebugAddStarsInternal(int starAmount)
	{
		yield return new WaitForSeconds(0.5f);
		yield return StartCoroutine(OpenIfClosed());
		yield return StartCoroutine(HighlightPlayerElement());
		yield return StartCoroutine(AddStarsAndAnimate(starAmount));
		yield return StartCoroutine(UnHighlightPlayerElement());
		yield return StartCoroutine(ShowRankRewardPopup(true));
	}
	
	/// <summary>
	/// Adds stars to player and animates UI accordingly
	/// </summary>
	/// <param name="addedStars">Added stars amount.</param>
	public IEnumerator AddStarsAndAnimate(int addedStars)
	{
		//Exit if we are not initialized - no UI hence no reason to update it
		if (!IsInitialized())
		{
			// Without a selection there are no UI items to update, so the added stars are not
			// applied.
			yield break;
		}
		
		//Get and display the updated star amount for the player's star track element
		StarTrackElement playerElement = m_allStarTrackElements[m_playerIndexInAllElements];
		playerElement.Stars += addedStars;
		playerElement.UIItem.UpdateStarsTextUI(playerElement.Stars);
		
		//Check and save the new player position in the leaderboard in addition to his
		//position in the star track selection
		int newPlayerIndexInAllElements = m_playerIndexInAllElements;
		// The COMING_SOON element holds 10000000 stars and sorts last, so this scan stops before
		// running off the list as long as the player never reaches that total.
		while (m_allStarTrackElements[newPlayerIndexInAllElements + 1].Stars <= playerElement.Stars)
		{
			newPlayerIndexInAllElements++;
		}
		
		
		//Check if our position in the leaderboard shifts by comparing it to the new position
		int elemsToAdd = 0;
		if (newPlayerIndexInAllElements > m_playerIndexInAllElements)
		{
			//Get how many elements we will add to the selection
			elemsToAdd = newPlayerIndexInAllElements - m_playerIndexInAllElements;
			
			//Record current player's element position in the star track UI and the
			//current bounds for elemets we want to display in the star track selection list
			//Needed later on for the animation
			int playerIndexInSelection = m_playerIndexInAllElements - m_selectedItemsMinIndex;
			// Old bounds are kept so new items can be placed in the slots just above the old top.
			int m_oldSelectedItemsMaxIndex = m_selectedItemsMaxIndex;
			
			//Calculate and save the new player's leaderboard position index
			m_playerIndexInAllElements = newPlayerIndexInAllElements;
		
			//Calculate and save the new min/max index limits for star tack element lust
			//to be displayed in UI based on the new player's position in the leaderboard
			m_selectedItemsMaxIndex = Mathf.Min((m_playerIndexInAllElements == 0) ?
				m_playerIndexInAllElements + 4 : m_playerIndexInAllElements + 3, m_allStarTrackElements.Count - 1);
			m_selectedItemsMinIndex = Mathf.Max(m_playerIndexInAllElements - 1, 0);
		
			//Make sure we cap our player in the middle. Only when at start or end we move him
			//top/down in the UI selection
			int numAddElems = 5 - (m_selectedItemsMaxIndex - m_selectedItemsMinIndex + 1);
			if (numAddElems > 0)
			{
				m_selectedItemsMinIndex = Mathf.Max(0, m_selectedItemsMinIndex - numAddElems);
			}
		
			//We have the new player position in the leaderboard, now get his new
			//position in the UI selection
			int newPlayerIndexInSelection = m_playerIndexInAllElements - m_selectedItemsMinIndex;
			
			//Get how many times we should move elements top. Because the new player's element
			//might not be in the center of the new selection we have to move the rest of the
			//elements some more to make sure the player is centered
			int numPlacesToMove = elemsToAdd - (newPlayerIndexInSelection - playerIndexInSelection);
			
			//Add new items to the UI, if any. Do that before moving the other elements
			int numVisibleElements = m_selectedItemsMaxIndex - m_selectedItemsMinIndex;
			if (numPlacesToMove > 0)
			{
				//Determine the new bounds of the element star track list we will add items from
				int newElemsMin = Mathf.Min(m_oldSelectedItemsMaxIndex + 1, m_allStarTrackElements.Count - 1);
				int newElemsMax = Mathf.Min(m_oldSelectedItemsMaxIndex + numPlacesToMove, m_allStarTrackElements.Count - 1);
				
				//Go trough the new collupms and add them to the UI selection
				for (int i = newElemsMin; i <= newElemsMax; ++i)
				{
					//Instantiate the item
					GameObject uiItem = Instantiate(m_starTrackItemPrefab) as GameObject;
					uiItem.transform.SetParent(m_itemContainer.transform, false);
					StarTrackItem starTrackItem = uiItem.GetComponent<StarTrackItem>();
					
					//Added it to the UI selection list
					m_starTrackElementsSelection.Add(m_allStarTrackElements[i]);
					
					//Link the UI element to the StarTrackElement
					m_allStarTrackElements[i].UIItem = starTrackItem;
					
					//Calculate the UI placement for the element
					int index = m_oldSelectedItemsMaxIndex - i;
					
					//Place and populate the star track UI element
					starTrackItem.SetPosition(GetPositionForSelecionIndex(index));
					starTrackItem.SetData(m_allStarTrackElements[i].Type, 
										  m_allStarTrackElements[i].AccountID,
										  m_allStarTrackElements[i].Stars,
										  GetRankColorForStars(m_allStarTrackElements[i].Stars));	
				}
			}
			
			//List of elements to be removed after animations
			List<StarTrackElement> elemsToRemove = new List<StarTrackElement>();
			
			//Counter when element stops moving
			int animCounter = 0;
			
			//Make sure rank is on top and player way owerlapped
			if (m_rankOnTop != null)
			{
				m_rankOnTop.UIItem.transform.SetAsLastSibling();
			}
			playerElement.UIItem.transform.SetAsLastSibling();
			m_openCloseButton.transform.SetAsLastSibling();
			
			//If we will have a rank visible after move, start deactivating previous rank, if
			//we had one, and move up any rank element we need to
			bool willHaveRank = HasRankAbovePlayer(m_starTrackElementsSelection);
			if (willHaveRank)
			{
				//Do effect and remove previous rank from UI, if we had any
				if (m_rankOnTop != null)
				{
					StarTrackElement rank = GetRankWithStarAmount(m_rankOnTop.Stars, m_starTrackElementsSelection);
					if (rank != null)
					{
						// The passed rank takes over the extra top rank item and clears
						// m_rankOnTop when done.
						rank.UIItem.DeactivatePassedRank(m_rankOnTop, () => { m_rankOnTop = null; });
					}
				}
			}
			else
			{
				//We don't have rank, check if we have one saved. If not, create it
				if (m_rankOnTop == null)
				{
					GameConfig.Rank nextRank = GetNextRankForStars(playerElement.Stars);
					if (nextRank != null)
					{
						CreateAndSetRankAsTopMostElement(nextRank);
						// The top selected element is visually replaced by the new rank item and
						// then hidden.
						m_starTrackElementsSelection[m_starTrackElementsSelection.Count - 1].UIItem.ReplaceWith(m_rankOnTop);
						m_starTrackElementsSelection[m_starTrackElementsSelection.Count - 1].UIItem.SetAlpha(0.0f);
					}
				}
			}
			
			//Move all other elements including player
			m_reachedRank = null;
			for (int i = 0; i < m_starTrackElementsSelection.Count; ++i)
			{
				if (m_starTrackElementsSelection[i].Type == StarTrackElementType.PLAYER)
				{
					m_starTrackElementsSelection[i].UIItem.MoveTo(
						GetPositionForSelecionIndex(numVisibleElements - newPlayerIndexInSelection),
						m_elementMoveDuration,
						() => { animCounter++; });
				}
				else
				{
					int newIndex = i - numPlacesToMove;
					// Elements the player overtakes move one slot further down, under the player's
					// new slot.
					if (newIndex <= newPlayerIndexInSelection && i > playerIndexInSelection)
					{
						newIndex--;
						
						//Save the reached rank for event checking
						if (m_starTrackElementsSelection[i].Type == StarTrackElementType.RANK)
						{
							// Only a rank the player passed this time is saved, for
							// ShowRankRewardPopup.
							m_reachedRank = m_starTrackElementsSelection[i];
						}
					}
					// Elements pushed below the bottom fade out and are removed once every move
					// has finished.
					if (newIndex < 0)
					{
						elemsToRemove.Add(m_starTrackElementsSelection[i]);
						m_starTrackElementsSelection[i].UIItem.Fade(1.0f, 0.0f,
							GetPositionForSelecionIndex(numVisibleElements).y,
							GetPositionForSelecionIndex(numVisibleElements + 1).y);
					}
					if (newIndex < newPlayerIndexInSelection)
					{
						m_starTrackElementsSelection[i].UIItem.MovingPastPlayer();
					}
					m_starTrackElementsSelection[i].UIItem.MoveTo(GetPositionForSelecionIndex(numVisibleElements - newIndex),
						m_elementMoveDuration, () => { animCounter++; });
				}
			}
			
			//Play move/bounce sfx
			Fabric.EventManager.Instance.PostEvent("Play/UI/Rank/Move");
			
			//Wait for all elements to stop moving
			while (animCounter < m_starTrackElementsSelection.Count)
			{
				yield return null;
			}
			
			//Remove the last elements we pushed out of view
			for (int i = 0; i < elemsToRemove.Count; ++i)
			{
				Destroy(elemsToRemove[i].UIItem.gameObject);
				m_starTrackElementsSelection.Remove(elemsToRemove[i]);
			}
			
			//Update the UI selection list with the new player's position
			m_allStarTrackElements.Remove(playerElement);
			// Both lists are reordered only after the animation, matching the new sort order and
			// slots.
			m_allStarTrackElements.Insert(m_playerIndexInAllElements, playerElement);
			m_starTrackElementsSelection.Remove(playerElement);
			m_starTrackElementsSelection.Insert(newPlayerIndexInSelection, playerElement);
		}
		
		//Update the player's element color if needed
		playerElement.UIItem.SetColor(GetRankColorForStars(playerElement.Stars));
	}
	
	/// <summary>
	/// Gets the rank with star amount from elements list
	/// Return null if we have none
	/// </summary>
	/// <returns>The rank with star amount.</returns>
	/// <param name="stars">Stars.</param>
	/// <param name="elems">Elems.</param>
	private StarTrackElement GetRankWithStarAmount(int stars, List<StarTrackElement> elems)
	{
		for (int i = 0; i < elems.Count; ++i)
		{
			if (elems[i].Type == StarTrackElementType.RANK && elems[i].Stars == stars)
			{
				return elems[i];
			}
		}
		return null;
	}
	
	/// <summary>
	/// Gets the next rank from star count
	/// Return null if none
	/// </summary>
	/// <returns>The next rank for stars.</returns>
	/// <param name="starAmount">Star amount.</param>
	private GameConfig.Rank GetNextRankForStars(int starAmount)
	{
		for (int i = 0; i < m_ranks.Length; ++i)
		{
			if (m_ranks[i].stars > starAmount)
			{
				return m_ranks[i];
			}
		}
		return null;
	}
	
	/// <summary>
	/// Gets the typical rank color for stars
	/// </summary>
	/// <returns>The rank color for stars.</returns>
	/// <param name="stars">Stars.</param>
	private Color GetRankColorForStars(int stars)
	{
		for (int i = m_ranks.Length - 1; i >= 0; --i)
		{
			if (stars >= m_ranks[i].stars)
			{
				// A rank that has no colour of its own falls back to white, as does the last
				// colour entry. Stars below every rank are also white.
				return (i >= 0 && i < m_rankColors.Length - 1) ? m_rankColors[i] : Color.white;
			}
		}
		return Color.white;
	}
	
	/// <summary>
	/// Determines if star track elements collection has rank above player
	/// </summary>
	/// <returns><c>true</c> if this instance has rank above player the specified elems; otherwise, <c>false</c>.</returns>
	/// <param name="elems">Elems.</param>
	private bool HasRankAbovePlayer(List<StarTrackElement> elems)
	{
		int playerIndex = 0;
		for (int i = 0; i < elems.Count; ++i)
		{
			if (elems[i].Type == StarTrackElementType.PLAYER)
			{
				playerIndex = i;
			}
		}
		// Only ranks after the player with more stars count; a rank tied with the player sorts
		// below the player.
		for (int i = Mathf.Min(playerIndex + 1, elems.Count - 1); i < elems.Count; ++i)
		{
			if ((elems[i].Type == StarTrackElementType.RANK) && (elems[i].Stars > elems[playerIndex].Stars))
			{
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Update this instance.
	/// </summary>
	private void Update()
	{
		m_fsm.Update();
	}
	
	/// <summary>
	/// Initializes the elements to display empty leader board
	/// Used when we don't have friends to display. Only put the player with the local stars
	/// </summary>
	private void InitWithEmptyLeaderboard()
	{
		LeaderboardManager.Leaderboard lb = new LeaderboardManager.Leaderboard();
		lb.Scores = new List<LeaderboardManager.LeaderboardScore>();
		lb.Scores.Add(new LeaderboardManager.LeaderboardScore(
			SingletonMonoBehaviour<GameProgress, SingletonPolicyDontDestroy>.Instance.CountAllStars(),
			SingletonMonoBehaviour<SocialFriends, SingletonPolicyDontDestroy>.Instance.CurrentUserId()
		));
		lb.IsFresh = true;
		lb.LevelDataName = "emptyLeaderboard";
		CreateStarTrackElements(lb);
	}

	/// <summary>
	/// Toggles star track open/close based on current state
	/// </summary>
	public void ToggleOpenClose()
	{
		if (!IsInitialized())
		{
			// Ensures there are elements before opening, so the animation has a container height.
			InitWithEmptyLeaderboard();
		}

		if (m_fsm.IsCurrent(m_stateClosed))
		{
			m_fsm.ProcessEvent(Events.StarTrackOpen);
		}
		else if (m_fsm.IsCurrent(m_stateOpened))
		{
			m_fsm.ProcessEvent(Events.StarTrackClose);
		}
	}
	
	/// <summary>
	/// Open this star track.Not coroutine starting version
	/// </summary>
	private void Open()
	{
		StartCoroutine(OpenInternal());
	}

	/// <summary>
	/// Open this star track.
	/// For opeing from other scripts, to wait till we are open
	/// </summary>
	public IEnumerator OpenIfClosed()
	{
		if (!IsInitialized())
		{
			InitWithEmptyLeaderboard();
		}

		if (m_fsm.IsCurrent(m_stateClosed))
		{
			m_fsm.ProcessEvent(Events.StarTrackOpen);
			// Waits until the open tween completes and the FSM moves to opened.
			while (!m_fsm.IsCurrent(m_stateOpened))
			{
				yield return null;
			}
		}
	}

	/// <summary>
	/// Open this star track.Coroutine version
	/// </summary>
	private IEnumerator OpenInternal()
	{
		float from = m_itemContainerRectTrans.anchoredPosition.y;
		// Opening moves the container down by its scaled height plus m_containerOffset; Close
		// moves it by the same amount the other way.
		float to = m_itemContainerRectTrans.anchoredPosition.y - 
			m_itemContainerRectTrans.sizeDelta.y * m_itemContainerRectTrans.localScale.y - m_containerOffset;

		// Start person list move.
		bool tweenFinished = false;
		LeanTween.value(m_itemContainerRectTrans.gameObject, v =>
			{
				m_itemContainerRectTrans.anchoredPosition =
					new Vector2(m_itemContainerRectTrans.anchoredPosition.x, v);
			}, from, to, m_openCloseDuration)
				.setEase(LeanTweenType.easeOutSine)
				.setOnComplete(() =>
					{
						m_fsm.ProcessEvent(Events.AnimationComplete);
						tweenFinished = true;
					});

		//Do same tween for star track masked window - tween value is in Y scale
		float m_resizeFrom = m_starTrackMaskClosedHeight;
		float m_resizeTo = m_starTrackMaskOpenedHeight;
		LeanTween.value(m_starTrackMask.gameObject, v => 
			{
				m_starTrackMask.sizeDelta = new Vector2(m_starTrackMask.sizeDelta.x, v);
			}, m_resizeFrom, m_resizeTo, m_openCloseDuration)
				.setEase(LeanTweenType.easeOutSine);

		// Start arrow rotation.
		float rotateFrom = 0.0f;
		float rotateTo = 180.0f;
		LeanTween.value(m_openCloseButton.gameObject, v =>
			{
				m_openCloseButton.gameObject.transform.eulerAngles = new Vector3(0.0f, 0.0f, v);
			}, rotateFrom, rotateTo, m_openCloseDuration)
				.setEase(LeanTweenType.easeOutSine);
		
		//Do the same tween for the button so it moves up by container offset px
		float fromButton = m_openCloseButtonRectTrans.anchoredPosition.y;
		float toButton = m_openCloseButtonRectTrans.anchoredPosition.y + m_containerButtonOffset;
		LeanTween.value(m_openCloseButtonRectTrans.gameObject, v =>
			{
				m_openCloseButtonRectTrans.anchoredPosition =
					new Vector2(m_openCloseButtonRectTrans.anchoredPosition.x, v);
			}, fromButton, toButton, m_openCloseDuration)
				.setEase(LeanTweenType.easeOutSine);

		// Only the container tween signals completion; the other tweens use the same duration.
		while (!tweenFinished)
		{
			yield return null;
		}
	}

	/// <summary>
	/// Close this star track.
	/// </summary>
	private void Close()
	{
		float from = m_itemContainerRectTrans.anchoredPosition.y;
		float to = m_itemContainerRectTrans.anchoredPosition.y + 
			m_itemContainerRectTrans.sizeDelta.y * m_itemContainerRectTrans.localScale.y + m_containerOffset;	
		LeanTween.value(m_itemContainerRectTrans.gameObject, v =>
			{
				m_itemContainerRectTrans.anchoredPosition =
					new Vector2(m_itemContainerRectTrans.anchoredPosition.x, v);
			}, from, to, m_openCloseDuration)
				.setEase(LeanTweenType.easeInSine)
				.setOnComplete(() =>
					{
						m_fsm.ProcessEvent(Events.AnimationComplete);
					});

		//Do same tween for star track masked window - tween value is in Y scale
		float resizeFrom = m_starTrackMaskOpenedHeight;
		float resizeTo = m_starTrackMaskClosedHeight;
		LeanTween.value(m_starTrackMask.gameObject, v => 
			{
				m_starTrackMask.sizeDelta = new Vector2(m_starTrackMask.sizeDelta.x, v);
			}, resizeFrom, resizeTo, m_openCloseDuration)
				.setEase(LeanTweenType.easeInSine);

		// Start arrow rotation.
		float rotateFrom = 180.0f;
		float rotateTo = 0f;

		LeanTween.value(m_openCloseButton.gameObject, v =>
			{
				m_openCloseButton.gameObject.transform.eulerAngles = new Vector3(0.0f, 0.0f, v);
			}, rotateFrom, rotateTo, m_openCloseDuration)
				.setEase(LeanTweenType.easeInSine);
		
		//Move the button back with container offset
		float fromButton = m_openCloseButtonRectTrans.anchoredPosition.y;
		float toButton = m_openCloseButtonRectTrans.anchoredPosition.y - m_containerButtonOffset;
		LeanTween.value(m_openCloseButtonRectTrans.gameObject, v =>
			{
				m_openCloseButtonRectTrans.anchoredPosition =
					new Vector2(m_openCloseButtonRectTrans.anchoredPosition.x, v);
			}, fromButton, toButton, m_openCloseDuration)
				.setEase(LeanTweenType.easeInSine);
	}

	/// <summary>
	/// Builds the FSM
	/// </summary>
	/// <returns>The F.</returns>
	private FSM.State BuildFSM()
	{
		m_stateClosed = new FSM.State()
		{
			name = m_stateClosedName,
			fsm = m_fsm,
			onEnter = OnEnterClosed,
			onExit = OnExitClosed
		};
		m_stateOpening = new FSM.State()
		{
			name = m_stateOpeningName,
			fsm = m_fsm,
			onEnter = OnEnterOpening,
			onExit = OnExitOpening
		};
		m_stateOpened = new FSM.State()
		{
			name = m_stateOpenedName,
			fsm = m_fsm,
			onEnter = OnEnterOpened,
			onExit = OnExitOpened
		};
		m_stateClosing = new FSM.State()
		{
			name = m_stateClosingName,
			fsm = m_fsm,
			onEnter = OnEnterClosing,
			onExit = OnExitClosing
		};

		// Only four transitions exist, so open and close requests during the opening or closing
		// animation are ignored.
		m_stateOpening.AddTransition(new FSM.Transition()
		{
			to = m_stateOpened,
			processEvent = (Events eventId) => eventId == Events.AnimationComplete
		});

		m_stateOpened.AddTransition(new FSM.Transition()
		{
			to = m_stateClosing,
			processEvent = (Events eventId) => eventId == Events.StarTrackClose
		});

		m_stateClosing.AddTransition(new FSM.Transition()
		{
			to = m_stateClosed,
			processEvent = (Events eventId) => eventId == Events.AnimationComplete
		});

		m_stateClosed.AddTransition(new FSM.Transition()
		{
			to = m_stateOpening,
			processEvent = (Events eventId) => eventId == Events.StarTrackOpen
		});

		return m_stateClosed;
	}

	/// <summary>
	/// Raises the open event.
	/// </summary>
	/// <param name="state">State.</param>
	private void OnEnterOpened(FSM.State state)
	{
		// Nothing to do.
	}

	/// <summary>
	/// Raises the exit open event.
	/// </summary>
	/// <param name="state">State.</param>
	private void OnExitOpened(FSM.State state)
	{
		// Nothing to do.
	}

	/// <summary>
	/// Raises the close event.
	/// </summary>
	/// <param name="state">State.</param>
	private void OnEnterClosed(FSM.State state)
	{
		// Nothing to do.
	}

	/// <summary>
	/// Raises the exit close event.
	/// </summary>
	/// <param name="state">State.</param>
	private void OnExitClosed(FSM.State state)
	{
		// Nothing to do.
	}

	/// <summary>
	/// Raises the opening event.
	/// </summary>
	/// <param name="state">State.</param>
	protected virtual void OnEnterOpening(FSM.State state)
	{
		Fabric.EventManager.Instance.PostEvent("Play/UI/DropdownList/Show");
		// The button stays disabled for the whole animation and is enabled again when the state
		// exits.
		m_openCloseButton.interactable = false;
		Open();
	}

	/// <summary>
	/// Raises the exit opening event.
	/// </summary>
	/// <param name="state">State.</param>
	private void OnExitOpening(FSM.State state)
	{
		m_openCloseButton.interactable = true;
	}

	/// <summary>
	/// Raises the closing event.
	/// </summary>
	/// <param name="state">State.</param>
	protected virtual void OnEnterClosing(FSM.State state)
	{
		Fabric.EventManager.Instance.PostEvent("Play/UI/DropdownList/Hide");
		m_openCloseButton.interactable = false;
		Close();
	}

	/// <summary>
	/// Raises the exit closing event.
	/// </summary>
	/// <param name="state">State.</param>
	protected virtual void OnExitClosing(FSM.State state)
	{
		m_openCloseButton.interactable = true;
	}
	
	/// <summary>
	/// Gets the rank index in m_ranks.
	/// </summary>
	/// <returns>The rank index.</returns>
	/// <param name="stars">Stars.</param>
	private int GetRankIndex(int stars)
	{
		for (int i = 0; i < m_ranks.Length; ++i)
		{
			if (m_ranks[i].stars == stars)
			{
				return i;
			}
		}
		return -1;
	}
	
	/// <summary>
	/// Shows the rank reward popup if required
	/// </summary>
	/// <param name="hasInternetConnection">If set to <c>true</c> has internet connection.</param>
	public IEnumerator ShowRankRewardPopup(bool hasInternetConnection)
	{
		if (m_reachedRank != null)
		{
			int rankIndex = GetRankIndex(m_reachedRank.Stars);
			// The first rank shows a tutorial before the reward popup, and this waits for it to
			// close.
			if (rankIndex == 0)
			{
				m_starTrackFirstRankTutorialClosed = false;
				SingletonMonoBehaviour<PopupManager>.Instance.GetPopup<PopupFirstRankTutorial>().Open();
				while (!m_starTrackFirstRankTutorialClosed)
				{
					yield return null;
				}
			}
			
			// m_reachedRank holds a rank's star count, so GetRankIndex finds a matching entry.
			GameConfig.Rank rank = m_ranks[rankIndex];
			m_starTrackRewardPopupClosed = false;
			PopupRankReward popup = SingletonMonoBehaviour<PopupManager>.Instance.GetPopup<PopupRankReward>();
			popup.UpdateModel(rank, rankIndex, hasInternetConnection);
			popup.Open();
			while (!m_starTrackRewardPopupClosed)
			{
				yield return null;
			}
			
			// Without a connection, a notice is shown only when the rank gives an extra life or
			// coins.
			if (!hasInternetConnection)
			{
				bool extraLife = false;
				for (int j = 0; j < rank.rewards.Count; j++)
				{
					if (rank.rewards[j].itemType == GameConfig.ItemTypes.ExtraLife)
					{
						extraLife = true;
					}
				}
				
				if (extraLife || rank.coins > 0)
				{
					m_noInternetPopupClosed = false;
					PopupGenericError noInternetPopup = SingletonMonoBehaviour<PopupManager>.Instance.GetPopup<PopupGenericError>();
					noInternetPopup.UpdateModel(PopupGenericError.Mode.OtherError, "TID_DESCR_RANK_REWARD_NO_INTERNET",
						() =>
						{
							m_noInternetPopupClosed = true;
						});
					noInternetPopup.Open();
					while (!m_noInternetPopupClosed)
					{
						yield return null;
					}
				}
			}
			
			// A short pause follows before m_reachedRank is cleared, so the same rank popup is not
			// shown twice.
			yield return new WaitForSeconds(0.5f);
			m_reachedRank = null;
		}
	}
}
