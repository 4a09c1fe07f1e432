/*
 * Runs its own nested state machine for the end of a level. It plays the drop animation, then
 * repeatedly links items, burns the linked groups, waits, and lets items fall. When no links
 * remain it announces completion. Start builds every state and transition once, and OnEnter
 * restarts the inner machine at the drop state. OnUpdate ticks it from the outer machine. The burn
 * step is a cloned BurnItems state object whose State is moved into the inner machine, so its
 * events and transitions run here.
 */
using UnityEngine;

public class LMLevelComplete : StateBehaviour
{
	[SerializeField] private LevelCompleteAnimation m_animation;

    public FSM m_internalFSM = new FSM();

	FSM.State m_startState;
    private bool m_isDropAnimationComplete;

    # region Public Methods
    /// <summary>
    /// Must run before the first OnEnter, because it sets m_startState.
    /// </summary>
    void Start()
	{
        FSM.State animDropItem = new FSM.State()
        {
            name = "AnimDropItem",
            fsm = m_internalFSM,
            onEnter = AnimDropItemEnter
        };
        m_startState = animDropItem;

        FSM.State linkItemsSend = new FSM.State()
        {
            name = "LinkItems",
            fsm = m_internalFSM,
            onEnter = (s) =>
            {
                LevelManager.Instance.SendEventToAllItems(Events.CreateLinks);
            }
        };

        // The clone's own State object becomes a node of the inner graph, and the returned
        // GameObject also gives access to IsSimRunning.
        GameObject stateBurnItemsObject = GetBurnItemsStateObject();
        LMStateBurnItems stateBehaviourBurnItems = stateBurnItemsObject.GetComponent<LMStateBurnItems>();
        FSM.State stateBurnItems = stateBehaviourBurnItems.GetComponent<StateBehaviour>().State;

        FSM.State fallItems = new FSM.State()
        {
            name = "FallItems",
            fsm = m_internalFSM,
            onEnter = LevelManager.Instance.FallItemsEnter
        };
            
        FSM.State waitAfterBurnItems = new FSM.State()
        {
            name = "WaitAfterBurnItems",
            fsm = m_internalFSM,
            onEnter = (s) => { EventManager.SendSimpleEvent(Events.LevelAfterBurnItems); } 
        };

		FSM.State animComplete = new FSM.State()
        {
            name = "AnimComplete",
            fsm = m_internalFSM,
            onEnter = (s) => { EventManager.SendSimpleEvent(Events.LevelComplete); },
			onUpdate = AnimCompleteUpdate
        };
			
        // Both exits from the drop state wait for the animation callback. This one skips linking
        // entirely whenever TimeLimit is not negative.
        animDropItem.AddTransition(new FSM.Transition
        {
			to = animComplete,
			condition = (f, t) => 
            {
				return LevelManager.Instance.TimeLimit >= 0 && m_isDropAnimationComplete;
			}
		});

        animDropItem.AddTransition(new FSM.Transition
        {
            to = linkItemsSend,
            condition = (f, t) =>
            {
                return LevelManager.Instance.IsAllItemsIdle() && m_isDropAnimationComplete;
            }
        });

        // The two exits from linking both need every item idle and split on HasLinks, so exactly
        // one can fire once items settle.
        linkItemsSend.AddTransition(new FSM.Transition
        {
            to = stateBurnItems,
            condition = (f, t) =>
            {
                return LevelManager.Instance.IsAllItemsIdle() && LevelManager.Instance.HasLinks();
            }
        });
        linkItemsSend.AddTransition(new FSM.Transition
        {
            to = animComplete,
            condition = (f, t) =>
            {
                return LevelManager.Instance.IsAllItemsIdle() && !LevelManager.Instance.HasLinks();
            }
        });

		//send finish burn items and wait for this event
        stateBurnItems.AddTransition(new FSM.Transition
        {
            to = waitAfterBurnItems,
            processEvent = (eventId) =>
            {
                // Event-driven rather than polled. LMStateBurnItems posts AnimationComplete
                // through its State.fsm, which GetBurnItemsStateObject pointed at this inner
                // machine.
                return eventId == Events.AnimationComplete;
            }
        });

        waitAfterBurnItems.AddTransition(new FSM.Transition
        {
            to = fallItems,
            condition = (f, t) =>
            {
                // Waits for pending work and for the burn simulation to clear itself, which
                // happens only after its delayed StopSimulation.
                return LevelManager.Instance.IsWaitListEmpty() && !stateBehaviourBurnItems.IsSimRunning;
            }
        });

        // Loops back to linking so items that landed next to each other can form new links.
        fallItems.AddTransition(new FSM.Transition
        {
            to = linkItemsSend,
            condition = (f, t) =>
            {
                return LevelManager.Instance.IsAllItemsIdle();
            }
        });
    }

    private GameObject GetBurnItemsStateObject()
    {
        GameObject burnItemState = (GameObject)Instantiate(LevelManager.Instance.GetStateObjectInChildren("BurnItems"));
        burnItemState.transform.parent = transform;

        FSM.State state = burnItemState.GetComponent<StateBehaviour>().State;
        // Without this reassignment the clone's transitions and ProcessEvent calls would go to
        // whatever machine the template belonged to.
        state.fsm = m_internalFSM;

        return burnItemState;
    }

    public override void OnEnter(FSM.State state)
    {
        m_internalFSM.Start(m_startState, gameObject);
    }

    public override void OnUpdate(FSM.State state)
    {
        m_internalFSM.Update();
    }
    #endregion

    #region StateMethods
	/// <summary>
	/// Posts AnimationComplete to the machine that owns this behaviour's own State, not to
	/// m_internalFSM. It does so on each update once the wait list is empty.
	/// </summary>
	public void AnimCompleteUpdate(FSM.State state)
	{
        if (LevelManager.Instance.IsWaitListEmpty())
        {
            State.fsm.ProcessEvent(Events.AnimationComplete);
        }
	}
            
    private void AnimDropItemEnter(FSM.State state)
    {
        EventManager.SendSimpleEvent(Events.LevelCompleteAnimationStart);

        // Cleared before starting, so a re-entry does not reuse the true value left by a previous
        // run; only the animation callback sets it again.
        m_isDropAnimationComplete = false;
        m_animation.gameObject.SetActive(true);

        m_animation.StartAnimation(() =>
        {
            m_isDropAnimationComplete = true;
        });
    }
	#endregion
}
