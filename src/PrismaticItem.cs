/*
 * Linkable item that accepts any color or symbol index of zero or above and is driven by an FSM
 * built in Awake. The queue states and HitTheRoof are made in code, while Drop, Idle, Fall, Link,
 * Burn and MoveUp are read from children under an FSMStates child; Fall, Link, Burn and MoveUp are
 * wired only when found. Events come in through ProcessEvent, and Update ticks the machine each
 * frame. Link setters swap link sprites and fire animator triggers, sounds and particles, while
 * the queue and roof states keep the item on the level manager's wait list while they animate.
 */
using UnityEngine;

public class PrismaticItem : LinkableItem
{
    public GameObject m_back;
    public GameObject m_strokeBack;
    /// <summary>
    /// Both sparkle renderers are optional: each is checked before use, then tinted and animated
    /// through animator triggers.
    /// </summary>
    public SpriteRenderer m_backElectricSparkle;
    public SpriteRenderer m_symbolElectricSparkle;
    public SpriteRenderer m_outlineMask;
    /// <summary>
    /// Its length sets how long the item waits in AddedToTurnQueue before AnimationComplete moves
    /// it on.
    /// </summary>
    public AnimationClip m_appearAnimClip;
    /// <summary>
    /// Started on any symbol or color link, but only when not already playing, so repeated links
    /// don't restart it.
    /// </summary>
    public ParticleSystem m_linkedParticles;
    private Animator m_animator;

    [SerializeField]
    private FSM m_fsm = new FSM();

    /// <summary>
    /// Names of children under FSMStates that GetState looks up.
    /// </summary>
    public static readonly string StateNameFall = "Fall";
    public static readonly string StateNameMoveUp = "MoveUp";

    public FSM FSM { get { return m_fsm; } }

    /// <summary>
    /// Any index zero or above links, so this item matches every color; CanSymbolLink applies the
    /// same rule to symbols.
    /// </summary>
    public override bool CanColorLink(int otherColorIndex)
    {
        return otherColorIndex >= 0;
    }

    public override bool CanSymbolLink(int otherSymbolIndex)
    {
        return otherSymbolIndex >= 0;
    }

    protected override void Awake()
    {
        base.Awake();
        m_animator = GetComponent<Animator>();
        // The animator is fetched before the FSM starts, so any state callback that uses it finds
        // it set.
        m_fsm.Start(BuildFSM(), gameObject);
    }

    private FSM.State BuildFSM()
    {

        // Root state, InQueue: the item waits here until it is dragged, put first in the queue,
        // added to the turn queue, moved up or woken into Idle.
        var root = new FSM.State
        {
            name = "InQueue",
            fsm = m_fsm

        };

        // Plays the appear animation and raises AnimationComplete after the clip's length, which
        // moves the item on to FirstInQueue.
        var addedToQueue = new FSM.State
        {
            name = "AddedToTurnQueue",
            fsm = m_fsm,
            onEnter = AddedToTurnQueueEnter,
            onExit = AddedToTurnQueueExit
        };

        var firstInQueue = new FSM.State
        {
            name = "FirstInQueue",
            fsm = m_fsm,
            onEnter = FirstInQueueEnter,
            onExit = FirstInQueueExit
        };

        var drag = new FSM.State
        {
            name = "Drag",
            fsm = m_fsm,
            onEnter = DragEnter
        };

        // Destroying and MidasTouch are reached from any state and hand their work to SimpleItem's
        // shared helpers.
        var destroying = new FSM.State
        {
            name = "Destroying",
            fsm = m_fsm,
            onEnter = (s) =>
            {
                SimpleItem.DestroyWithAnimation(this);
            }
        };

        var midasTouch = new FSM.State
        {
            name = "MidasTouch",
            fsm = m_fsm,
            onEnter = (s) =>
            {
                SimpleItem.MidasTouchEnter(this);
            }
        };
        

        // Drop and Idle are used below without a null check, so the FSMStates child must contain
        // both; the other four are optional.
        var dropState = GetState("Drop");
        var idle = GetState(StateNameIdle);
        var fall = GetState(StateNameFall);
        var link = GetState("Link");
        var burn = GetState("Burn");        
        // Any exit from Burn destroys the item, including the AnimationComplete transition back to
        // idle.
        if (burn != null)
        {
            burn.onExit += (s) =>
                {
                    Destroy(gameObject);            
                };        
        }

        var moveUp = GetState(StateNameMoveUp);
        if (moveUp != null)
        {
            moveUp.fsm = m_fsm;
        }

        var hitTheRoof = new FSM.State
        {
            name = "HitTheRoof",
            fsm = m_fsm,
            onEnter = HitTheRoofEnter
        };

        //Any state
        m_fsm.AnyState.AddTransition(new FSM.Transition
        {
            to = destroying,
            processEvent = (Events eventId) => { return eventId == Events.ItemDestroy; }
        });

        m_fsm.AnyState.AddTransition(new FSM.Transition
        {
            to = midasTouch,
            processEvent = (Events eventId) => { return eventId == Events.MidasTouchItem; }
        });
        

        //In queue
        root.AddTransition(new FSM.Transition
        {
            to = drag,
            processEvent = (Events eventId) => { return eventId == Events.DragItem; }
        });

        // From the queue, FirstItemInQueue and DragItem jump straight to their states, while
        // BoosterAddedToTurnQueue goes through the appear animation first.
        root.AddTransition(new FSM.Transition
        {
            to = firstInQueue,
            processEvent = (Events eventId) => { return eventId == Events.FirstItemInQueue; }
        });
        
        root.AddTransition(new FSM.Transition
        {
            to = addedToQueue,
            processEvent = (Events eventId) => { return eventId == Events.BoosterAddedToTurnQueue; }
        });

        addedToQueue.AddTransition(new FSM.Transition
        {
            to = firstInQueue,
            processEvent = (Events eventId) => { return eventId == Events.AnimationComplete; }
        });

        // When MoveUp exists, it is reachable from both the queue and idle.
        if( moveUp != null )
        {
            root.AddTransition(new FSM.Transition
            {
                to = moveUp,
                processEvent = (Events eventId) => { return eventId == Events.MoveUpItem; }
            });
        }        

        // WakeUp takes the item out of the queue into normal board play in Idle.
        root.AddTransition(new FSM.Transition
        {
            to = idle,
            processEvent = (Events eventId) => { return eventId == Events.WakeUp; }
        });

        firstInQueue.AddTransition(new FSM.Transition
        {
            to = drag,
            processEvent = (Events eventId) => { return eventId == Events.DragItem; }
        });

        // Cancelling returns the item to InQueue; from Drag it can only go back to FirstInQueue or
        // on to Drop.
        firstInQueue.AddTransition(new FSM.Transition
        {
            to = root,
            processEvent = (Events eventId) => { return eventId == Events.CancelFirstItemInQueue; }
        });

        drag.AddTransition(new FSM.Transition
        {
            to = firstInQueue,
            processEvent = (Events eventId) => { return eventId == Events.FirstItemInQueue; }
        });

        // Dropping enters Drop, whose AnimationComplete then lands the item in Idle.
        drag.AddTransition(new FSM.Transition
        {
            to = dropState,
            processEvent = (Events eventId) => { return eventId == Events.ItemDropped; }
        });

        //DropState
        dropState.AddTransition(new FSM.Transition
        {
            to = idle,
            processEvent = (Events eventId) => { return eventId == Events.AnimationComplete; }
        });

        if (fall != null)
        {
            idle.AddTransition(new FSM.Transition
            {
                to = fall,
                processEvent = (Events eventId) => { return eventId == Events.FallItem; }
            });
        }        

        if (link != null)
        {
            // AddTransition returns the state, so the conditional transition below also leaves
            // idle.
            var destinationState = idle.AddTransition(new FSM.Transition
            {
                to = link,
                processEvent = (Events eventId) => { return eventId == Events.CreateLinks; }
            });

            // The Link child must carry a StateItemLink component, whose condition drives the
            // event-free transition into Link.
            var stateItemLink = GetStateBehaviour<StateItemLink>("Link");

            destinationState.AddTransition(new FSM.Transition
            {
                to = link,
                condition = stateItemLink.IdleToLinkStateCondition
            });            
        }

        if (burn != null)
        {
            idle.AddTransition(new FSM.Transition
            {
                to = burn,
                processEvent = (Events eventId) => { return eventId == Events.BurnItem; }
            });
        }

        if (moveUp != null)
        {
            idle.AddTransition(new FSM.Transition
            {
                to = moveUp,
                processEvent = (Events eventId) => { return eventId == Events.MoveUpItem; }
            });
        }
        //Fall      
        if (fall != null)
        {
            // Fall, Link and Burn each return to idle on AnimationComplete.
            fall.AddTransition(new FSM.Transition
            {
                to = idle,
                processEvent = (Events eventId) => { return eventId == Events.AnimationComplete; }
            });
        }

        if (link != null)
        {
            link.AddTransition(new FSM.Transition
            {
                to = idle,
                processEvent = (Events eventId) => { return eventId == Events.AnimationComplete; }
            });
        }

        if (burn != null)
        {
            burn.AddTransition(new FSM.Transition
            {
                to = idle,
                processEvent = (Events eventId) => { return eventId == Events.AnimationComplete; }
            });
        }

        //MoveUp      
        if (moveUp != null)
        {
            // AddTransition returns the state, so each chained call adds another transition
            // leaving moveUp.
            moveUp.AddTransition(new FSM.Transition
            {
                to = root,
                processEvent = (Events eventId) =>
                {
                    // HatcheryRow picks the exit: zero or above sends the item back to InQueue,
                    // below zero sends it to Idle. The two tests are complementary, so exactly one
                    // matches; for example, HatcheryRow 2 returns to InQueue and -1 goes to Idle.
                    return eventId == Events.AnimationComplete && HatcheryRow >= 0;
                }
            }).AddTransition(new FSM.Transition
            {
                to = idle,
                processEvent = (Events eventId) =>
                {
                    return eventId == Events.AnimationComplete && HatcheryRow < 0;
                }
            }).AddTransition(new FSM.Transition
            {
                to = hitTheRoof,
                processEvent = (Events eventId) =>
                {
                    // Reaching the roof during MoveUp starts the fly-away in HitTheRoofEnter.
                    return eventId == Events.ItemHitTheRoof;
                }
            });
        }

        return root;
    }

    #region BaseItem
    public override void ProcessEvent(Events eventId)
    {
        m_fsm.ProcessEvent(eventId);
    }

    public override bool IsIdle()
    {
        // Idleness is checked by comparing the current state's name against StateNameIdle.
        return StateNameIdle.Equals(m_fsm.CurrentStateName);
    }
    #endregion

    private FSM.State GetState(string stateName)
    {
        // Looks up FSMStates/stateName under this object. A missing state child yields null, and a
        // found state is rebound to this item's FSM so it runs on it.
        var targetStateTransform = transform.FindChild("FSMStates").FindChild(stateName);
        FSM.State targetState = targetStateTransform != null
            ? targetStateTransform.GetComponent<StateBehaviour>().State
            : null;

        if (targetState != null)
        {
            targetState.fsm = m_fsm;
        }

        return targetState;
    }

    private T GetStateBehaviour<T>(string stateName) where T: StateBehaviour
    {
        // Unlike GetState, this has no null check, so the named child must exist and carry a T.
        return transform.FindChild("FSMStates").FindChild(stateName).GetComponent<T>();
    }

    void Update()
    {
        // Ticks the FSM each frame.
        m_fsm.Update();
    }

    void AddedToTurnQueueEnter(FSM.State state)
    {
        // Keeps the item on the level manager's wait list for the appear animation;
        // AddedToTurnQueueExit takes it off when the state is left.
        m_animator.SetTrigger("Appear");
        LevelManager.Instance.AddToWaitList(this);
        LeanTween.delayedCall(gameObject, m_appearAnimClip.length, () => ProcessEvent(Events.AnimationComplete));
    }

    void AddedToTurnQueueExit(FSM.State state)
    {        
        LevelManager.Instance.RemoveFromWaitList(this);
    }
    
    void DragEnter(FSM.State state)
    {
        // The selection sound plays only while the level is in its PlayerMove state.
        if (LevelManager.Instance.CurrentStateName.Equals("PlayerMove"))
        {
            Fabric.EventManager.Instance.PostEvent("Play/Game/Item/Prismatic/SelectedForDragging");
        }
    }

    void HitTheRoofEnter(FSM.State state)
    {
        // The bonus target lives in HUD space, so its position is converted to a main-camera world
        // point before the tween.
        Vector3 targetWorldPos = LevelCameras.WorldFromHudToMainPoint(LevelManager.Instance.TimeBonusesTarget.position);
        float flyAwayDelay = .5f;
        float flyTime = .35f;
        // Timeline: the item holds still for 0.5 s, then flies for 0.35 s, so it leaves the wait
        // list and is destroyed about 0.85 s after entering.
        LevelManager.Instance.AddToWaitList(this);
        LeanTween.move(gameObject, targetWorldPos, flyTime).setOnComplete(() =>
        {
            LevelManager.Instance.RemoveFromWaitList(this);
            Destroy(gameObject);
        }).setDelay(flyAwayDelay);
        GameObject deco = (GameObject)Instantiate(PuzzleData.Instance.hitTheRoofItemDecoPrefab, transform.position, transform.rotation);
        // Parented to the item, so the deco travels with it and is destroyed along with it; its
        // animation stops at 0.5 s, just as the flight starts.
        deco.transform.parent = transform;
        LeanTween.delayedCall(gameObject, flyAwayDelay, () => {
            deco.GetComponent<Animation>().Stop();
        });
    }

    void FirstInQueueExit(FSM.State state)
    {
        
    }

    void FirstInQueueEnter(FSM.State state)
    {
        
    }

    public override void SetSymbolLink(LinkDirection dir, GameObject newLink, GameObject linkTarget, float spriteDelay)
    {
        // Base link setup runs first, then the symbol sparkle is tinted cyan if assigned, followed
        // by the small sparkle trigger, the sound and the particles.
        base.SetSymbolLink(dir, newLink, linkTarget, spriteDelay);

        if(m_symbolElectricSparkle)
        {
            m_symbolElectricSparkle.color = Color.cyan;
        }

        m_animator.SetTrigger("ElectricSparkleSmall");

        Fabric.EventManager.Instance.PostEvent("Play/Game/Item/Prismatic/SymbolLink");

        if(!m_linkedParticles.isPlaying)
        {
            m_linkedParticles.Play();
        }
    }

    public override void SetColorLink(LinkDirection dir, GameObject newLink, GameObject linkTarget)
    {
        // Read before base.SetColorLink so it reflects the links held before this one; the outline
        // and back sparkle show only on the first color link.
        bool needShowOutline = !HasColorLinks();

        base.SetColorLink(dir, newLink, linkTarget);
        var linkableItem = linkTarget.GetComponent<LinkableItem>();

        // Sprites are set only for directions that fall inside m_colorLinks.
        if ((int)dir < m_colorLinks.Length)
        {
            var linkSprite = newLink.transform.Find("Link").GetComponent<SpriteRenderer>();

            // An out-of-range color index falls back to color 0; for example, with 6 colors, an
            // index of 6 or more uses entry 0.
            int index = linkableItem.ColorIndex < PuzzleData.Instance.ColorsCount ? linkableItem.ColorIndex : 0;

            // Diagonal directions use their own sprite set.
            if (LevelGrid.IsDiagonalDirection(dir))
            {
                linkSprite.sprite = PuzzleData.Instance.colorDiagonalLinks[index];
            }
            else
            {
                linkSprite.sprite = PuzzleData.Instance.colorLinks[index];
            }              
        }       

        if (needShowOutline)
        {
            m_animator.SetTrigger("ShowOutline");

            if(m_backElectricSparkle)
            {
                m_backElectricSparkle.color = PuzzleData.Instance.electricityColors[linkableItem.ColorIndex];
                m_animator.SetTrigger("ElectricSparkle");
            }
        }

        if (!m_linkedParticles.isPlaying)
        {
            m_linkedParticles.Play();
        }

        Fabric.EventManager.Instance.PostEvent("Play/Game/Item/Prismatic/ColorLink");
    }

    /// <summary>
    /// Left empty, so assigned color and symbol indices are not applied to this item.
    /// </summary>
    public override void SetColorAndSymbol(int colorIndex, int symbolIndex){
    }
}
