/*
 * Moves the player's map avatar between levels with a two-state machine, Idle and MovingToLevel.
 * MoveToLevel clamps a target index and raises an event that starts a tween to that level; when
 * the tween ends, the machine returns to Idle. On entering Idle, the avatar snaps to a level
 * chosen from game progress and starts bobbing. Server config and progress updates snap the avatar
 * and scroll the map to the last level, and social network events refresh or reset the sprite.
 */
using UnityEngine;

public class NewAvatarPlayer : MonoBehaviour
{
	#region Avatar FSM

	#region State

	private void OnMovingToLevel(FSM.State state)
	{
		SelectableLevel level = MapManager.Instance.SelectableLevels[TargetLevelIndex];
		// The completion callback raises AnimationComplete, which takes the machine back to Idle.
		LeanTween.move(gameObject, level.PlayerAvatarTransform.position, m_moveToLevelDuration).setEase( LeanTweenType.easeInOutSine).setOnComplete(delegate()
		                                                                                                               	{
		                                                                                                               		m_fsm.ProcessEvent(Events.AnimationComplete);
		                                                                                                               	});
		//play sound
		Fabric.EventManager.Instance.PostEvent("Play/Map/Avatar/Move");
		
		// Once set, later Idle entries ignore pending level-activated events and go to the last
		// level.
		m_isEventsHandled = true;
	}
	
	private void OnEnterIdle(FSM.State state)
	{
		// True if any queued map event is a MapEventLevelActivated.
		bool hasNewChestEvents = SingletonMonoBehaviour<GameManager>.Instance.MapEvents.FindIndex(ev => ev is MapEventLevelActivated) != -1;

		// After playing a gate level, the avatar always goes to the last level, and the pending
		// events count as handled.
		if (SingletonMonoBehaviour<GameManager>.Instance.m_levels[SingletonMonoBehaviour<GameManager>.Instance.LastPlayedLevelIndex].IsGate)
		{
			ForceMoveToLevel(SingletonMonoBehaviour<GameProgress, SingletonPolicyDontDestroy>.Instance.LastLevelIndex);
			m_isEventsHandled = true;
		}
		else
		{
			// Pending activation events that are not yet handled keep the avatar on the level just
			// played; otherwise it goes to the last level.
			ForceMoveToLevel(hasNewChestEvents && !m_isEventsHandled ? SingletonMonoBehaviour<GameManager>.Instance.LastPlayedLevelIndex :
		                 SingletonMonoBehaviour<GameProgress, SingletonPolicyDontDestroy>.Instance.LastLevelIndex);
		}
	}
	
	private void OnExitIdle(FSM.State state)
	{
		// Stops the bobbing loop that UpdateAvatarTransform started.
		LeanTween.cancel(gameObject);
	}

	#endregion

	[SerializeField] private FSM m_fsm = new FSM();

	private FSM.State BuildFSM()
	{
		FSM.State Idle = new FSM.State();	
		FSM.State MovingToLevel = new FSM.State();
		
		Idle.name = "stateIdle";
		Idle.fsm = m_fsm;
		Idle.onEnter = OnEnterIdle;
		Idle.onExit = OnExitIdle;
		
		MovingToLevel.name = "stateMovingToLevel";
		MovingToLevel.fsm = m_fsm;
		MovingToLevel.onEnter = OnMovingToLevel;
		
		// Idle defines the only transition for MapAvatarMoveToLevel; MovingToLevel returns only on
		// AnimationComplete.
		Idle.AddTransition(new FSM.Transition(){
			to = MovingToLevel,	
			processEvent = delegate(Events eventId)	{ return eventId == Events.MapAvatarMoveToLevel; }			
		});
		
		MovingToLevel.AddTransition(new FSM.Transition(){
			to = Idle,	
			processEvent = delegate(Events eventId)	{ return eventId == Events.AnimationComplete; }			
		});
		
		// Idle is returned as the state the machine starts in.
		return Idle;
	}

	#endregion
	

	[SerializeField]
	private float m_moveToLevelDuration = 0.75f;
	[SerializeField]
	private AvatarSprite m_avatarSprite = null;

	private bool m_isEventsHandled;
		
	private int TargetLevelIndex          { get { return m_targetLevelIndex; } 
											// Clamps into the level list, e.g. 15 with 12 levels
											// gives 11.
											set {  m_targetLevelIndex = Mathf.Clamp(value, 0, SingletonMonoBehaviour<MapManager, SingletonPolicyBase>.Instance.SelectableLevels.Count-1);
		} }
	private int m_targetLevelIndex = 0;
		
	public void MoveToLevel(int levelIndex) 
	{	
		TargetLevelIndex = levelIndex;		
		m_fsm.ProcessEvent(Events.MapAvatarMoveToLevel);
	}
		
	private void Start() 
	{
		Subscribe();
		m_avatarSprite.SetPlayersAvatar();
		// Subscribes before the machine starts, so updates during the first Idle entry are
		// received.
		m_fsm.Start( BuildFSM(), gameObject );		
	}
	
	private void OnDestroy() 
	{
		Unsubscribe();
	}

	/// <summary>
	/// Handles both ServerGameConfigUpdate and GameProgressUpdated.
	/// </summary>
	private void OnServerMapUpdated()
	{
		ForceMoveToLevel(SingletonMonoBehaviour<GameProgress, SingletonPolicyDontDestroy>.Instance.LastLevelIndex);
		SingletonMonoBehaviour<MapScroller, SingletonPolicyBase>.Instance.ScrollToLevel(SingletonMonoBehaviour<GameProgress, SingletonPolicyDontDestroy>.Instance.LastLevelIndex);
	}
		
	private void ForceMoveToLevel(int levelIndex)
	{
		TargetLevelIndex = levelIndex;
		UpdateAvatarTransform();
	}
	
	private void UpdateAvatarTransform()
	{		
		// Cancels any running tween so a move and the bob loop do not stack.
		LeanTween.cancel(gameObject);
		
		Transform avatarTransform = MapManager.Instance.SelectableLevels[TargetLevelIndex].PlayerAvatarTransform;		
		
		gameObject.transform.position = avatarTransform.position;
		gameObject.transform.rotation = Quaternion.Euler(300,avatarTransform.rotation.eulerAngles.y + 180,0);
		
		// Bobs 0.15 units up and back over 1.5 seconds each way, starting from the snapped
		// position.
		LeanTween.moveY(gameObject, transform.position.y+0.15f,1.5f).setLoopPingPong().setEase(LeanTweenType.easeInOutSine);
		
	}
	
	private void OnSocialNetworkIsConnected(SocialNetworkIsConnected e)
	{
		if(e.IsSuccess)
		{
			m_avatarSprite.SetPlayersAvatar();
		}
	}
	
	private void OnSocialNetworkConnected(SocialNetworkConnected e)
	{
		if(e.IsSuccess)
		{
			m_avatarSprite.SetPlayersAvatar();
		}
	}
	
	/// <summary>
	/// A successful disconnect clears the player's picture from the sprite.
	/// </summary>
	private void OnSocialNetworkDisconnected(SocialNetworkDisconnected e)
	{
		if(e.IsSuccess)
		{
			m_avatarSprite.Reset();
		}
	}
	
	/// <summary>
	/// Each Connect here has a matching Disconnect in Unsubscribe, called from OnDestroy.
	/// </summary>
	private void Subscribe()
	{
		EventManager.Connect<SocialNetworkIsConnected>(OnSocialNetworkIsConnected);
		EventManager.Connect<SocialNetworkConnected>(OnSocialNetworkConnected);
		EventManager.Connect<SocialNetworkDisconnected>(OnSocialNetworkDisconnected);
		EventManager.Connect(Events.ServerGameConfigUpdate, OnServerMapUpdated);
		EventManager.Connect(Events.GameProgressUpdated, OnServerMapUpdated);

	}
	
	private void Unsubscribe()
	{
		EventManager.Disconnect<SocialNetworkIsConnected>(OnSocialNetworkIsConnected);
		EventManager.Disconnect<SocialNetworkConnected>(OnSocialNetworkConnected);
		EventManager.Disconnect<SocialNetworkDisconnected>(OnSocialNetworkDisconnected);
		EventManager.Disconnect(Events.ServerGameConfigUpdate, OnServerMapUpdated);
		EventManager.Disconnect(Events.GameProgressUpdated, OnServerMapUpdated);
	}
}
