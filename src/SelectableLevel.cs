/*
 * Drives one level node on the map through a small state machine with three states: inactive,
 * active and starting. These states decide how the node looks and whether a tap may start the
 * level. Start subscribes to config and progress updates, applies the theme base texture,
 * remembers the container's rest rotation and builds the machine; each update event stops
 * coroutines and rebuilds the machine from current progress. While inactive or active, input is
 * polled every frame, and a short tap on an active node raises the start event. That event plays a
 * hop tween, then opens the level popups or the out-of-hearts popup and returns to active.
 * Activate and LightUpStars animate unlocking and newly earned stars.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SelectableLevel : MonoBehaviour
{
	/// <summary>
	/// These names are compared with FSM.CurrentStateName in UpdateGlow, UpdateVisuals and
	/// OnUpdateInput, so they must match the names given to the states in BuildFSM.
	/// </summary>
	private const string m_stateNameLevelInactive = "LevelInactive";
	private const string m_stateNameLevelActive = "LevelActive";
	private const string m_stateNameLevelStarting = "LevelStarting";
	
	/// <summary>
	/// Indexed 0 to 2 by LightUpStars and UpdateStars, so the list needs at least three entries.
	/// </summary>
	[SerializeField] private List<MapStar> m_stars = new List<MapStar>();
	/// <summary>
	/// Hero-challenge stars: UpdateStars shows them all full or all empty together, and their
	/// container is visible only on hero-challenge levels.
	/// </summary>
	[SerializeField] private List<MapStar> m_extraStars = new List<MapStar>();
	[SerializeField] private GameObject m_mainContainer;
	[SerializeField] private SpriteFontText m_levelNumber;
	[SerializeField] private SpriteFontText m_levelNumberLocked;
	[SerializeField] private GameObject m_extraStarsContainer;
	[SerializeField] private GameObject m_buttonNormal;
	[SerializeField] private GameObject m_buttonHero;
	[SerializeField] private int m_levelIndex = 0;
	[SerializeField] private MapChallengeIcon m_challengeIcon;
	[SerializeField] private Animator m_levelClickedIndicator;
	[SerializeField] private Transform m_playerAvatarTransform;
	[SerializeField] private List<Transform> m_friendAvatarTransforms;
	[SerializeField] private MapLevelBaseElement m_mapLevelBaseElement;
	[SerializeField] private GameObject m_selectedObjectGlow;
	
	/// <summary>
	/// Start-level hop: the container drops by shift height over shift duration, rises by jump
	/// height, then falls by jump height minus shift height. With the defaults it goes y, y-0.05,
	/// y+0.2, y, so it ends where it began.
	/// </summary>
	[SerializeField] private float m_jumpDuration = 0.25f;
	[SerializeField] private float m_jumpHeight = 0.25f;
	[SerializeField] private float m_shiftDuration = 0.05f;
	[SerializeField] private float m_shiftHeight = 0.05f;

	private Camera m_camera = null;
	[SerializeField] private FSM m_fsm = new FSM();
	/// <summary>
	/// Fraction of screen height a press may move vertically and still count as a tap; on a 1000 px
	/// tall screen, 0.04 allows less than 40 px.
	/// </summary>
	[SerializeField] private float m_dragThreshold = 0.04f;
	/// <summary>
	/// Set only when a press starts on this node; a release can start the level only while this is
	/// still set.
	/// </summary>
	private bool m_isBegin = false;
	private float m_beginTime = 0.0f;
	private float m_beginY = 0.0f;
	private Quaternion m_originalRotation;
	
	public Transform PlayerAvatarTransform { get { return m_playerAvatarTransform; } }
	public List<Transform> FriendAvatarTransforms { get { return m_friendAvatarTransforms; } }
	
	/// <summary>
	/// A level is unlocked when its index is at or below the last level index in progress; e.g.
	/// with last index 4, levels 0 to 4 are active.
	/// </summary>
	private bool IsActive
	{
		get { return m_levelIndex <= SingletonMonoBehaviour<GameProgress, SingletonPolicyDontDestroy>.Instance.LastLevelIndex; }
	}

	private bool IsHeroChallenge
	{
		get { return SingletonMonoBehaviour<GameManager>.Instance.IsHeroChallengeLevel( m_levelIndex ); }
	}

	public void SetLevelIndex( int levelIndex )
	{
		m_levelIndex = levelIndex;
	}
	
	/// <summary>
	/// Waits half a second, then fills stars one to three, 0.35 s apart. A star is filled only if
	/// the previous count was below its number and the current count reaches it; e.g. previous 1,
	/// current 3 lights the second and third. After another half second, if a hero challenge was
	/// just completed, every extra star lights 0.1 s apart.
	/// </summary>
	public IEnumerator LightUpStars( MapEventLevelCompleted mapEvent )
	{
		float delay = 0.5f; 
		yield return new WaitForSeconds( delay );
		if ( mapEvent.m_previousStars < 1 && mapEvent.CurrentStars >= 1) LightUpStar( m_stars[ 0 ] );
		yield return new WaitForSeconds( 0.35f );
		if ( mapEvent.m_previousStars < 2 && mapEvent.CurrentStars >= 2) LightUpStar( m_stars[ 1 ] );
		yield return new WaitForSeconds( 0.35f );
		if ( mapEvent.m_previousStars < 3 && mapEvent.CurrentStars >= 3) LightUpStar( m_stars[ 2 ] );
		yield return new WaitForSeconds( delay );
		if ( SingletonMonoBehaviour<GameManager>.Instance.IsHeroChallengeJustCompleted )
		{
			foreach ( MapStar star in m_extraStars )
			{
				LightUpStar( star );
				yield return new WaitForSeconds( 0.1f );
			}
		}
	}
	
	/// <summary>
	/// Plays the star sound, then fills the star and fires its particle effect.
	/// </summary>
	private void LightUpStar( MapStar star )
	{
		Fabric.EventManager.Instance.PostEvent( "Play/Map/StarGiven", Fabric.EventAction.PlaySound );
		star.SetStarFull( );
		star.ShowParticleEffect( );
	}

	public void Activate( )
	{
		Flip( );
	}

	/// <summary>
	/// The glow shows only on the furthest unlocked level, and only while its machine is active or
	/// starting.
	/// </summary>
	public void UpdateGlow()
	{
		bool isSelectableLevel = ( m_fsm.CurrentStateName.Equals( m_stateNameLevelActive ) || m_fsm.CurrentStateName.Equals( m_stateNameLevelStarting ) ) 
			&& SingletonMonoBehaviour<GameProgress, SingletonPolicyDontDestroy>.Instance.LastLevelIndex == m_levelIndex;
		m_selectedObjectGlow.SetActive( isSelectableLevel );
	}
	
	/// <summary>
	/// Turns the container from the upside-down pose to its rest rotation over half a second while
	/// it rises 0.4 and bounces back down. When the turn finishes, the activate event moves the
	/// machine from inactive to active.
	/// </summary>
	private void Flip( )
	{
		// Same flipped pose UpdateVisuals sets for the inactive state, so the turn starts from
		// what is on screen.
		Quaternion fromRotation = Quaternion.Euler( m_originalRotation.eulerAngles.x + 180, m_originalRotation.eulerAngles.y, m_originalRotation.eulerAngles.z );
		Quaternion toRotation = m_originalRotation;
		
		float flipDuration = 0.5f;
		float jumpDuration = 0.5f;
		
		// The rise takes two thirds of the flip time; the fall reads the position when the rise
		// completes, so it comes back down by exactly 0.4.
		LeanTween.moveY( m_mainContainer, m_mainContainer.transform.position.y + 0.4f, flipDuration * 2.0f/3.0f ).setOnComplete( ( ) =>
		{
			LeanTween.moveY( m_mainContainer, m_mainContainer.transform.position.y - 0.4f, jumpDuration ).setEase( LeanTweenType.easeOutBounce );
		} );
		
		LeanTween.value( m_mainContainer, (value) =>
		{
			m_mainContainer.transform.localRotation = Quaternion.Lerp( fromRotation, toRotation, value );
		}, 0, 1, flipDuration ).setEase( LeanTweenType.easeInOutSine ).setOnComplete( ( ) =>
		{
			m_fsm.ProcessEvent( Events.MapLevelActivate );
		} );
	}

	/// <summary>
	/// Stops coroutines and disconnects both handlers that Start connected, so update events no
	/// longer rebuild a destroyed node.
	/// </summary>
	private void OnDestroy()
	{
		StopAllCoroutines();
		EventManager.Disconnect( Events.ServerGameConfigUpdate, OnServerMapUpdated );
		EventManager.Disconnect( Events.GameProgressUpdated, OnServerMapUpdated );
	}

	private void Start()
	{
		EventManager.Connect( Events.ServerGameConfigUpdate, OnServerMapUpdated );
		EventManager.Connect( Events.GameProgressUpdated, OnServerMapUpdated );
		
		// If both theme sources are set, the map texture applied second is the one that stays.
		if (SingletonMonoBehaviour< MapManager, SingletonPolicyBase >.Instance.VisualThemes != null)
			m_mapLevelBaseElement.SetBaseTexture (SingletonMonoBehaviour<MapManager, SingletonPolicyBase>.Instance.VisualThemes.GetLevelBaseElementTexture (m_levelIndex));
		
		if ( SingletonMonoBehaviour< MapManager, SingletonPolicyBase >.Instance.VisualThemesMap != null )
			m_mapLevelBaseElement.SetBaseTexture( SingletonMonoBehaviour<MapManager, SingletonPolicyBase>.Instance.VisualThemesMap.GetLevelBaseElementTexture( m_levelIndex ) );

		// Captured before the machine starts; UpdateVisuals and Flip both derive rotations from
		// this value.
		m_originalRotation = m_mainContainer.transform.localRotation;
		m_camera = SingletonMonoBehaviour< MapScroller, SingletonPolicyBase >.Instance.MapCamera;
		
		m_fsm.Start(BuildFSM(), this.gameObject);
	}
	
	private void Update()
	{
		m_fsm.Update();
	}
	
	/// <summary>
	/// Progress or config changed: stopping coroutines cancels any star animation, and restarting
	/// the machine re-picks the initial state from current progress.
	/// </summary>
	private void OnServerMapUpdated()
	{
		StopAllCoroutines( );
		m_fsm.Start(BuildFSM(), this.gameObject);
	}
	
	/// <summary>
	/// Builds three fresh states with these transitions: inactive to active on activate, active to
	/// starting on start, and starting back to active on animation complete. It returns the state
	/// the machine should begin in.
	/// </summary>
	private FSM.State BuildFSM()
	{		
		FSM.State stateLevelInactive = new FSM.State()
		{
			name = m_stateNameLevelInactive,
			fsm = m_fsm,
			onEnter = UpdateVisuals,
			onUpdate = OnUpdateInput
		};
		FSM.State stateLevelActive = new FSM.State()
		{
			name = m_stateNameLevelActive,
			fsm = m_fsm,
			onEnter = UpdateVisuals,
			onUpdate = OnUpdateInput
		};
		FSM.State stateLevelStarting = new FSM.State()
		{
			name = m_stateNameLevelStarting,
			fsm = m_fsm,
			onEnter = OnEnterStartLevel,
		};
		stateLevelInactive.AddTransition(new FSM.Transition()
		{
			to = stateLevelActive,
			processEvent = (eventId) => eventId == Events.MapLevelActivate,
		});
		stateLevelActive.AddTransition(new FSM.Transition()
		{
			to = stateLevelStarting,
			processEvent = (eventId) => eventId == Events.MapLevelStart,
		});
		stateLevelStarting.AddTransition(new FSM.Transition()
		{
			to = stateLevelActive,
			processEvent = (eventId) => eventId == Events.AnimationComplete,
		});
		
		// A pending level-activated map event for this index means the unlock has not been shown
		// yet. The node then starts inactive and waits for Activate, even though progress already
		// unlocks it.
		bool isFirstTimeCompletingThisLevel = SingletonMonoBehaviour<GameManager>.Instance.MapEvents.FindIndex( e => (e is MapEventLevelActivated && (e as MapEventLevelActivated).m_levelIndex == m_levelIndex ) ) != -1;
		return ( IsActive && !isFirstTimeCompletingThisLevel ) ? stateLevelActive : stateLevelInactive;
	}

	/// <summary>
	/// Enter handler for inactive and active: refreshes the button, number, stars, challenge icon
	/// and glow, then sets the node flipped when inactive and upright otherwise.
	/// </summary>
	private void UpdateVisuals( FSM.State state )
	{
		UpdateButton();
		UpdateLevelNumber( );
		UpdateStars( );
		UpdateChallenge( );
		UpdateGlow();
		
		if ( m_fsm.CurrentStateName.Equals( m_stateNameLevelInactive ) )
		{
			m_mainContainer.transform.localRotation = Quaternion.Euler( m_originalRotation.eulerAngles.x + 180, m_originalRotation.eulerAngles.y, m_originalRotation.eulerAngles.z );
		}
		else
		{
			m_mainContainer.transform.localRotation = m_originalRotation;
		}
	}

	/// <summary>
	/// Per-frame input for the inactive and active states; nothing happens while the pointer is
	/// over UI or the map blocks input.
	/// </summary>
	private void OnUpdateInput( FSM.State state )
	{
		if ( PopupManager.IsPointerOverUI( ) ) return;
		if ( SingletonMonoBehaviour< MapManager, SingletonPolicyBase >.Instance.IsInputAllowed == false ) return;
		
		if ( Input.GetMouseButtonDown( 0 ) && IsHittingMe( ) )
		{
			m_isBegin = true;
			m_beginTime = Time.time;
			m_beginY = Input.mousePosition.y;
		}
		if ( Input.GetMouseButtonUp( 0 ) )
		{
			// A release on the node in the top quarter of the screen, under 0.2 s after the last
			// recorded press, scrolls the map to this level instead of starting it.
			if ( IsHittingMe( ) && Input.mousePosition.y > Screen.height * 0.75f && Time.time - m_beginTime < 0.2f ) 
			{
				SingletonMonoBehaviour<MapScroller, SingletonPolicyBase>.Instance.ScrollToLevel( m_levelIndex );
				m_isBegin = false;
				return;
			}
			// The level starts only if the press began on the node, the release is on the node,
			// the vertical move stays under the drag threshold and the machine is active. A tap on
			// an inactive node therefore does nothing; e.g. on an 800 px screen the move must stay
			// under 32 px.
			if ( IsHittingMe( ) && m_isBegin &&
			    Mathf.Abs( m_beginY - Input.mousePosition.y ) < m_dragThreshold * Screen.height &&
			    m_fsm.CurrentStateName.Equals( m_stateNameLevelActive ) )
			{
				ProcessLevelInput( );
			}
			m_isBegin = false;
		}
	}

	/// <summary>
	/// Enter handler for starting: shows the click indicator, plays the select sound and runs the
	/// hop. At the end it opens the start popups when lives remain. Otherwise it opens the
	/// out-of-hearts popup, whose first callback opens the start popups and whose second shows
	/// notifications. Either way, the animation-complete event returns the machine to active.
	/// </summary>
	private void OnEnterStartLevel( FSM.State state )
	{
		m_levelClickedIndicator.SetTrigger( "Show" );
		Fabric.EventManager.Instance.PostEvent( "Play/Map/Level/Select", Fabric.EventAction.PlaySound );
		LeanTween.moveY( m_mainContainer, m_mainContainer.transform.position.y - m_shiftHeight, m_shiftDuration ).setOnComplete( () =>
		{
			LeanTween.moveY( m_mainContainer, m_mainContainer.transform.position.y + m_jumpHeight, m_jumpDuration ).setEase( LeanTweenType.easeOutSine ).setOnComplete( () =>
			{
				LeanTween.moveY( m_mainContainer, m_mainContainer.transform.position.y - m_jumpHeight + m_shiftHeight, m_jumpDuration ).setEase( LeanTweenType.easeInSine ).setOnComplete( () =>
				{
					if ( SingletonMonoBehaviour<Inventory, SingletonPolicyDontDestroy>.Instance.LivesCount > 0 )
					{
						PopupManager.ShowPopupsForStartingLevel( m_levelIndex );
					}
					else 	
					{
						SingletonMonoBehaviour<PopupManager>.Instance.GetPopup<PopupOutOfHearts>().UpdateMode( PopupOutOfHearts.Mode.OutOfHearts );
						SingletonMonoBehaviour<PopupManager>.Instance.GetPopup<PopupOutOfHearts>().UpdateModel( 
							() =>
						    {
							    PopupManager.ShowPopupsForStartingLevel( m_levelIndex );
						    }, () => 
							{
								PopupManager.ShowPopupNotifications( null );
							});

						SingletonMonoBehaviour<PopupManager>.Instance.GetPopup<PopupOutOfHearts>().Open( null );
					}
					m_fsm.ProcessEvent( Events.AnimationComplete );
				} );
			} );
		} );
	}

	private void ProcessLevelInput( )
	{
		m_fsm.ProcessEvent( Events.MapLevelStart );
	}
	
	/// <summary>
	/// Casts a ray from the map camera through the pointer against layer 15 only, and returns true
	/// only when the nearest collider hit belongs to this object.
	/// </summary>
	private bool IsHittingMe( )
	{
        RaycastHit hit = new RaycastHit();

		if ( Physics.Raycast( m_camera.ScreenPointToRay( Input.mousePosition ), out hit, Mathf.Infinity, 1 << 15 ) )
		{
			if ( hit.collider.gameObject.Equals( this.gameObject) )
			{
				return true;
			}
		}
		return false;
	}
	
	private void UpdateButton()
	{
		m_buttonNormal.SetActive( !IsHeroChallenge );
		m_buttonHero.SetActive( IsHeroChallenge );
	}
	
	private void UpdateLevelNumber()
	{
		// Unlocked levels show their one-based number and locked ones leave it blank, while the
		// locked label always holds the number; e.g. index 0 displays 1.
		m_levelNumber.Text = IsActive ? ( m_levelIndex + 1 ).ToString() : string.Empty;
		m_levelNumberLocked.Text = ( m_levelIndex + 1 ).ToString();
		m_levelNumber.gameObject.SetActive( !IsHeroChallenge );
	}
	
	/// <summary>
	/// A pending level-completed event means stars are still to be animated, so the previous count
	/// is shown and LightUpStars fills the rest. Without one, the saved count for this level's data
	/// name is used.
	/// </summary>
	private void UpdateStars()
	{
		MapEvent mapEvent = SingletonMonoBehaviour<GameManager>.Instance.MapEvents.Find( e => e is MapEventLevelCompleted && ( e as MapEventLevelCompleted ).m_levelIndex == m_levelIndex );
		int currentAmountOfStars = mapEvent == null ? SingletonMonoBehaviour<GameProgress, SingletonPolicyDontDestroy>.Instance.GetLevelStars( SingletonMonoBehaviour<GameManager>.Instance.GetLevelDataNameByLevelIndex( m_levelIndex ) ) : ( mapEvent as MapEventLevelCompleted ).m_previousStars;

		if ( currentAmountOfStars > 0)
		{
			m_stars[ 0 ].SetStarFull();
		}
		else
		{
			m_stars[ 0 ].SetStarEmpty();
		}
		if ( currentAmountOfStars > 1)
		{
			m_stars[ 1 ].SetStarFull();
		}
		else
		{
			m_stars[ 1 ].SetStarEmpty();
		}
		if ( currentAmountOfStars > 2)
		{
			m_stars[ 2 ].SetStarFull();
		}
		else
		{
			m_stars[ 2 ].SetStarEmpty();
		}

		m_extraStarsContainer.SetActive( IsHeroChallenge );
		// Right after a hero challenge is completed the extra stars are left as they are, so
		// LightUpStars can fill them.
		if ( IsHeroChallenge && !SingletonMonoBehaviour<GameManager>.Instance.IsHeroChallengeJustCompleted )
		{
			bool completed = SingletonMonoBehaviour<GameProgress, SingletonPolicyDontDestroy>.Instance.IsHeroChallengeCompleted( m_levelIndex );
			foreach ( MapStar star in m_extraStars )
			{
				if ( completed )
				{
					star.SetStarFull( );
				}
				else
				{
					star.SetStarEmpty();
				}
			}
		}
	}

	/// <summary>
	/// Sets the icon only when level data exists at this index. A hero challenge overrides the
	/// level type, and types other than the three listed leave the icon unchanged.
	/// </summary>
	private void UpdateChallenge()
	{
		if (SingletonMonoBehaviour<GameManager>.Instance.m_levels[m_levelIndex] != null)
		{
			if ( IsHeroChallenge )
			{
				m_challengeIcon.SetHeroChallenge();
			}
			else
			{
				switch( SingletonMonoBehaviour<GameManager>.Instance.m_levels[m_levelIndex].m_type )
				{
				case LevelData.LevelType.Score:
					m_challengeIcon.SetScore();
					break;
				case LevelData.LevelType.Mirror:
					m_challengeIcon.SetMirror();
					break;
				case LevelData.LevelType.Treasurebox:
					m_challengeIcon.SetTreasurebox();
					break;
				}
			}
		}
	}
}
