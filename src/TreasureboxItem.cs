/*
 * Grid item whose locks open one by one as first links reach it from neighbouring cells. After
 * m_damageLevelsCount - 1 openings it plays a reward and sends its treasure flying to the
 * challenge icon for bonus score. Each link raises m_damageLevel, reuses or creates a connection
 * effect for that direction, and schedules animator triggers and sounds with LeanTween delays
 * derived from clip lengths. An FSM built in Awake handles idle, falling, moving up, burn
 * preparation, golden hammer and destroying, driven by events sent through ProcessEvent. While its
 * collect animation is unfinished the box keeps itself on the level manager's wait list.
 */
using System.Collections.Generic;
using UnityEngine;
using Fabric;

public class TreasureboxItem : BaseItem
{
    /// <summary>
    /// The box counts as collected once m_damageLevel reaches this value minus one, so the default
    /// 4 means three openings, Open1 to Open3.
    /// </summary>
    [SerializeField]
    private int m_damageLevelsCount = 4;

    [SerializeField]
    private SpriteRenderer m_box;
    [SerializeField]
    private SpriteRenderer m_lid;
    [SerializeField]
    private SpriteRenderer m_treasure;
    [SerializeField]
    private SpriteRenderer m_boxBehind;
    [SerializeField]
    private SpriteRenderer[] m_lockSprites;

    [SerializeField]
    private ParticleSystem m_destroyParticles;
    [SerializeField]
    private ParticleSystem m_connectionMaskParticles;
    [SerializeField]
    private GameObject m_connectionEffectPrefab;

    [Header("Animations (used to calc. delays)")]
    [SerializeField]
    private AnimationClip m_lastLockOpenAnim;
    [SerializeField]
    private AnimationClip m_rewardAnim;
    [SerializeField]
    private AnimationClip m_connectionAnim;

    [SerializeField]
    private FSM m_fsm = new FSM();
    /// <summary>
    /// Awake clamps a negative value, or one above the universal index, to universal.
    /// </summary>
    [SerializeField]
    private int m_colorIndex = -1;

    private int m_damageLevel = 0;
    private Animator m_animator;
    private bool m_isCollectAnimationComplete = false;

    /// <summary>
    /// One slot per LinkDirection value below 8. Slots are filled on first use, so later links from
    /// the same direction reuse the effect.
    /// </summary>
    private GameObject[] m_connectionEffects;

    public TreasureboxItem() : base()
    {
    }

    public int ColorIndex
    {
        get { return m_colorIndex; }
    }

    public bool IsUniversal
    {
        get { return m_colorIndex == UniversalColorIndex; }
    }

    /// <summary>
    /// Equals the puzzle colour count, one past the last real colour index, so no real colour can
    /// match it.
    /// </summary>
    int UniversalColorIndex
    {
        get { return PuzzleData.Instance.ColorsCount; }
    }

    public bool IsCollected
    {
        get { return m_damageLevel >= m_damageLevelsCount - 1; }
    }

    protected override void Awake()
    {
        // With 5 colours, -1 and 6 both become 5 (universal), while 0 to 5 are kept.
        m_colorIndex = m_colorIndex < 0 || m_colorIndex > UniversalColorIndex ? UniversalColorIndex : m_colorIndex;
        base.Awake();

        m_connectionEffects = new GameObject[8];
        m_animator = GetComponent<Animator>();

        // Colour is applied before the FSM starts. SetColor also accepts the universal index, so
        // the box, lid and lock sprite tables need an entry at ColorsCount.
        SetColor(m_colorIndex);
        m_fsm.Start(BuildFSM(), gameObject);

        // Links open locks, the burn check adds the box to the wait list, and a level reset
        // cancels pending tweens; OnDestroy disconnects all three.
        EventManager.Connect<LinkCreatedEvent>(OnLinkCreated);
        EventManager.Connect(Events.LevelBeforeBurnItems, OnBeforeBurnItems);
        EventManager.Connect(Events.LevelReset, OnLevelReset);
    }

    public override void OnDestroy()
    {
        EventManager.Disconnect<LinkCreatedEvent>(OnLinkCreated);
        EventManager.Disconnect(Events.LevelBeforeBurnItems, OnBeforeBurnItems);
        EventManager.Disconnect(Events.LevelReset, OnLevelReset);

        base.OnDestroy();
    }

    private void OnLevelReset()
    {
        // Cancels the delayed triggers and fades still pending on the box and its layers, then
        // drops the box from the wait list so the reset level does not wait on it.
        LeanTween.cancel(gameObject);
        if (m_box) LeanTween.cancel(m_box.gameObject);
        if (m_treasure) LeanTween.cancel(m_treasure.gameObject);
        if (m_boxBehind) LeanTween.cancel(m_boxBehind.gameObject);
        LevelManager.Instance.RemoveFromWaitList(this);
    }

    /// <summary>
    /// Finds a child named stateName under the FSMStates child and binds its state to this FSM.
    /// Returns null when that child is absent.
    /// </summary>
    FSM.State GetState(string stateName)
    {
        var transform = this.transform.FindChild("FSMStates").FindChild(stateName);
        var state = (transform != null) ? transform.GetComponent<StateBehaviour>().State : null;
        if (state != null)
        {
            state.fsm = m_fsm;
        }
        return state;
    }

    public void SetColor(int colorIndex)
    {
        m_colorIndex = colorIndex;

        m_box.sprite = PuzzleData.Instance.treasureboxColors[colorIndex];
        m_lid.sprite = PuzzleData.Instance.treasureboxLidColors[colorIndex];

        m_lockSprites.ForEach(x =>
        {
            x.sprite = PuzzleData.Instance.treasureboxLocks[m_colorIndex];
        });
    }

    void OnBeforeBurnItems()
    {
        // A collected box whose treasure has not finished flying holds the burn step back.
        // StartTreasureFlyingAnimation removes it again when the flight ends.
        if (m_damageLevel >= m_damageLevelsCount - 1 && !m_isCollectAnimationComplete)
        {
            LevelManager.Instance.AddToWaitList(this);
        }
    }

    /// <summary>
    /// Returns true unless a diagonal link crosses a corner holding a ScissorItem. In that case the
    /// link is handed to the scissors and false is returned. The cell searched is this one, moved
    /// one column left for leftward directions and one row down for downward ones.
    /// </summary>
    bool CheckScissors(LinkCreatedEvent e)
    {
        LevelGrid grid = LevelManager.Instance.Grid;
        LinkDirection direction = LevelGrid.GetNeighbourCellDirection(Cell, e.Item.Cell);
        if (LevelGrid.IsDiagonalDirection(direction))
        {
            ScissorItem scissors = null;
            switch (direction)
            {
                case LinkDirection.UpRight:
                    scissors = Cell.GetCellItem<ScissorItem>();
                    break;
                case LinkDirection.UpLeft:
                    scissors = grid[Cell.Column - 1, Cell.Row].GetCellItem<ScissorItem>();
                    break;
                case LinkDirection.DownRight:
                    scissors = grid[Cell.Column, Cell.Row - 1].GetCellItem<ScissorItem>();
                    break;
                case LinkDirection.DownLeft:
                    scissors = grid[Cell.Column - 1, Cell.Row - 1].GetCellItem<ScissorItem>();
                    break;
            }
            if (scissors)
            {
                scissors.HandleLink(e.Item.gameObject, gameObject);
                return false;
            }
        }
        return true;
    }

    void OnLinkCreated(LinkCreatedEvent e)
    {
        // Counts only a first link from a neighbouring item. Either it is a colour link the item
        // can make with this box's colour, or the box is universal.
        if (e.IsFirstLink && LevelGrid.AreCellsNeighbors(Cell, e.Item.Cell))
        {
            if ((e.IsColorLink && e.Item.CanColorLink(m_colorIndex)) || IsUniversal)
            {
                // Boxes already collected and links cut by scissors change nothing.
                if (m_damageLevel < m_damageLevelsCount - 1 && CheckScissors(e))
                {
                    var direction = LevelGrid.GetNeighbourCellDirection(Cell, e.Item.Cell);

                    // Directions with value 8 or more get no effect but still open a lock below.
                    if ((int)direction < m_connectionEffects.Length)
                    {
                        var connectionEffect = m_connectionEffects[(int)direction];
                        if (connectionEffect == null)
                        {
                            Vector3 itemPosition = e.Item.transform.position;
                            // Vector from this box to the linked item, used both for the halfway
                            // offset and for the effect's angle.
                            Vector3 direction2 = itemPosition - transform.position;

                            connectionEffect = m_connectionEffects[(int)direction] =
                                Instantiate(m_connectionEffectPrefab) as GameObject;
                            connectionEffect.transform.parent = transform;
                            connectionEffect.transform.position = Cell.transform.position;
                            var localPosition = direction2 * 0.5f; // halfway
                            // Keeps the prefab's own local z instead of the halfway value.
                            localPosition.z = m_connectionEffectPrefab.transform.localPosition.z;
                            connectionEffect.transform.localPosition = localPosition;

                            if (LevelGrid.AreCellsDirectNeighbors(Cell, e.Item.Cell))
                            {
                                // 1/sqrt(2)
                                connectionEffect.transform.localScale = new Vector3(0.707106f, 1f, 1f);
                            }

                            // The sign makes the angle signed around +x, and adding 180 turns the
                            // effect from the item back toward the box. An item straight above
                            // gives 90 + 180 = 270 degrees; one straight below gives -90 + 180 =
                            // 90.
                            var cross = Vector3.Cross(direction2, Vector3.right);
                            int sign = (cross.z > 0) ? -1 : 1;
                            float angle = sign * Vector3.Angle(direction2, Vector3.right) + 180f;
                            Vector3 euler = connectionEffect.transform.localRotation.eulerAngles;
                            euler.z = angle;
                            connectionEffect.transform.localRotation = Quaternion.Euler(euler);
                        }

                        if (e.IsColorLink)
                        {
                            connectionEffect.GetComponent<Animator>().SetTrigger("Color");

                            // A linked item with the universal index or higher tints the effect
                            // with this box's colour instead.
                            var colorIndex = e.Item.ColorIndex < PuzzleData.Instance.ColorsCount
                                ? e.Item.ColorIndex
                                : this.ColorIndex;

                            var position = connectionEffect.transform.FindChild("Color");
                            position.GetComponent<SpriteRenderer>().color = PuzzleData.Instance.electricityColors[colorIndex];
                        }
                        else
                        {
                            connectionEffect.GetComponent<Animator>().SetTrigger("Symbol");
                        }
                    }

                    // Incremented before the trigger name is built, so the first link plays Open1.
                    m_damageLevel++;
            
                    // With a 1 s connection clip, the particles and shake start at 0.19 s and the
                    // lock opens at 0.36 s.
                    float openLockDelay = m_connectionAnim.length * .19f;

                    // to make particles appear synchronous with link effect appearance
                    LeanTween.delayedCall(gameObject, openLockDelay, () =>
                    {
                        m_connectionMaskParticles.Play(true);
                        m_animator.SetTrigger("Shake");
                    });



                    // The name is fixed now and captured by the delayed call, so a quick second
                    // link cannot change which lock this call opens.
                    string triggerName = "Open" + m_damageLevel;

                    // it depends on graphics to be as it is, so experimentally changeable
                    float delay = m_connectionAnim.length * .36f;
                    
                    LeanTween.delayedCall(gameObject, delay, () =>
                    {
                        m_animator.SetTrigger(triggerName);
                        Fabric.EventManager.Instance.PostEvent("Play/Game/Item/TreasureBox/LockOpen", Fabric.EventAction.PlaySound);
                    });

                    // Collection is recorded and the burn requested at once. The reward trigger
                    // waits for the last lock clip and the flight for the reward clip. With clips
                    // of 1 s, 0.5 s and 0.8 s, the reward comes at 0.86 s and the flight at 1.66
                    // s.
                    if (m_damageLevel >= m_damageLevelsCount - 1)
                    {
                        LevelManager.Instance.IsBurnItemsRequested = true;

                        Fabric.EventManager.Instance.PostEvent("Play/Game/TreasureBox/Collect", Fabric.EventAction.PlaySound);
                        SingletonMonoBehaviour<GameProgress, SingletonPolicyDontDestroy>.Instance.AddCollectedTreasurebox(m_colorIndex, 1);

                        float rewardDelay = delay + m_lastLockOpenAnim.length;
                        LeanTween.delayedCall(gameObject, rewardDelay, () =>
                        {
                            m_animator.SetTrigger("Reward");
                        });

                        float flyAwayDelay = rewardDelay + m_rewardAnim.length;
                        LeanTween.delayedCall(gameObject, flyAwayDelay, () => {
                            StartTreasureFlyingAnimation();
                        });
                    }
                }
            }
        }
    }

    /// <summary>
    /// Over 0.5 s the treasure moves to the HUD challenge icon, converted to main world space, and
    /// fades out. When that time is up the box is removed from the wait list, the bonus is added,
    /// TreasureboxCollected is sent and onComplete runs.
    /// </summary>
    public void StartTreasureFlyingAnimation(System.Action onComplete = null)
    {
        m_animator.enabled = false;
        Vector3 iconPosition = LevelCameras.WorldFromHudToMainPoint(LevelManager.Instance.ChallengeIconGroup.position);
        var delay = 0.5f;

        var trail = m_treasure.GetComponent<TrailRenderer>();
        if (trail) trail.enabled = true;

        var trailParticles = m_treasure.GetComponent<ParticleSystem>();
        if (trailParticles) trailParticles.Play(true);

        LeanTween.move(m_treasure.gameObject, iconPosition, delay).
            setOnComplete(() => { m_treasure.gameObject.SetActive(false); Fabric.EventManager.Instance.PostEvent("Play/Game/Item/TreasureBox/PearlCollect", Fabric.EventAction.PlaySound); });
        // Tracks the same 0.5 s as the move, on the box's own object, so OnLevelReset's cancel
        // also stops it.
        LeanTween.delayedCall(gameObject, delay, () =>
        {
            m_isCollectAnimationComplete = true;
            LevelManager.Instance.RemoveFromWaitList(this);
            LevelManager.Instance.AddBonusScore(LevelManager.Instance.TreasureboxScore);
            EventManager.SendSimpleEvent(Events.TreasureboxCollected);
            if (onComplete != null)
            {
                onComplete();
            }
        });
        LeanTween.alpha(m_treasure.gameObject, 0f, delay).setEase(LeanTweenType.easeInCubic);

        Vector3 randomPosition = transform.position;
        // The score popup shows TreasureboxScore at the box's position.
        var scoreObject = ChainScore.Instantiate(randomPosition);
        scoreObject.SetValue(LevelManager.Instance.TreasureboxScore);
        scoreObject.Animate(0.2F);
    }

    /// <summary>
    /// Returns idle as the start state. From any state, ItemDestroy or ItemHitTheRoof goes to
    /// Destroying. Falling, moving up, burn preparation and golden hammer each return to idle on
    /// AnimationComplete.
    /// </summary>
    FSM.State BuildFSM()
    {
        var stateIdle = new FSM.State()
        {
            name = StateNameIdle,
            fsm = m_fsm
        };
        var stateFalling = GetState(SimpleItem.StateNameFall);
        var stateMovingUp = GetState(SimpleItem.StateNameMoveUp);

        var statePreparingToDestroy = new FSM.State()
        {
            name = "PrepareBurn",
            fsm = m_fsm,
            onEnter = (s) => {
                // Only a collected box dies here. It leaves its cell and parent, fades its layers
                // over half the particle duration and is destroyed when the particles end. Either
                // way AnimationComplete is sent at once, so the FSM goes straight back to idle.
                if (m_damageLevel >= m_damageLevelsCount - 1)
                {
                    m_destroyParticles.Play(true);

                    LeanTween.alpha(m_box.gameObject, 0f, m_destroyParticles.duration * 0.5f);
                    LeanTween.alpha(m_boxBehind.gameObject, 0f, m_destroyParticles.duration * 0.5f);

                    SetCell(null);
                    gameObject.transform.SetParent(null);
                    Destroy(gameObject, m_destroyParticles.duration);
                }
                s.fsm.ProcessEvent(Events.AnimationComplete);
                return;
            }
        };

        var stateDestroying = new FSM.State()
        {
            name = "Destroying",
            fsm = m_fsm,
            onEnter = DestroyingEnter
        };

        var stateGoldenHammerHit = new FSM.State()
        {
            name = "GoldenHammerHit",
            fsm = m_fsm,
            onEnter = GoldenHammerHitEnter
        };

        m_fsm.AnyState.AddTransition(new FSM.Transition
        {
            to = stateDestroying,
            processEvent = (eventId) => eventId == Events.ItemDestroy || eventId == Events.ItemHitTheRoof
        });

        stateIdle.AddTransition(new FSM.Transition
        {
            to = stateFalling,
            processEvent = (eventId) => eventId == Events.FallItem
        });

        stateIdle.AddTransition(new FSM.Transition
        {
            to = stateMovingUp,
            processEvent = (eventId) => eventId == Events.MoveUpItem
        });

        stateIdle.AddTransition(new FSM.Transition
        {
            to = statePreparingToDestroy,
            processEvent = (eventId) => eventId == Events.PrepareBurnItem
        });

        stateIdle.AddTransition(new FSM.Transition
        {
            to = stateGoldenHammerHit,
            processEvent = (eventId) => eventId == Events.GoldenHammerHitItem
        });

        stateFalling.AddTransition(new FSM.Transition
        {
            to = stateIdle,
            processEvent = (eventId) => eventId == Events.AnimationComplete
        });

        stateMovingUp.AddTransition(new FSM.Transition
        {
            to = stateIdle,
            processEvent = (eventId) => eventId == Events.AnimationComplete
        });

        statePreparingToDestroy.AddTransition(new FSM.Transition
        {
            to = stateIdle,
            processEvent = (eventId) => eventId == Events.AnimationComplete
        });

        stateGoldenHammerHit.AddTransition(new FSM.Transition
        {
            to = stateIdle,
            processEvent = (eventId) => eventId == Events.AnimationComplete
        });

        return stateIdle;
    }

    /// <summary>
    /// Requests a burn even when the box is already collected.
    /// </summary>
    private void GoldenHammerHitEnter(FSM.State state)
    {
        LevelManager.Instance.IsBurnItemsRequested = true;
        // An already collected box completes at once and returns to idle.
        if (m_damageLevel < m_damageLevelsCount - 1)
        {
            m_animator.SetTrigger("Shake");
            
            float delayStep = 0f;
            // Opens all remaining locks with 0.1 s between triggers: from 0 with four levels it
            // plays Open1 to Open3 at 0, 0.1 and 0.2 s, leaving delayStep at 0.3.
            while (m_damageLevel < m_damageLevelsCount - 1)
            {
                m_damageLevel++;
                string triggerName = "Open" + m_damageLevel;
                LeanTween.delayedCall(gameObject, delayStep, () =>
                {
                    m_animator.SetTrigger(triggerName);
                    Fabric.EventManager.Instance.PostEvent("Play/Game/Item/TreasureBox/LockOpen", Fabric.EventAction.PlaySound);
                });

                delayStep += 0.1f;
            }

            SingletonMonoBehaviour<GameProgress, SingletonPolicyDontDestroy>.Instance.AddCollectedTreasurebox(m_colorIndex, 1);

            float rewardDelay = delayStep + m_lastLockOpenAnim.length;
            LeanTween.delayedCall(gameObject, rewardDelay, () =>
            {
                m_animator.SetTrigger("Reward");
            });

            float flyAwayDelay = rewardDelay + m_rewardAnim.length;
            LeanTween.delayedCall(gameObject, flyAwayDelay, () =>
            {
                // The state finishes only when the flight's onComplete sends AnimationComplete,
                // unlike the link path.
                StartTreasureFlyingAnimation(() => {
                    ProcessEvent(Events.AnimationComplete);
                });
            });
        }
        else
        {
            state.fsm.ProcessEvent(Events.AnimationComplete);
        }
    }

    void DestroyingEnter(FSM.State state)
    {
        // Fades the box, treasure and back layer over 0.25 s and destroys the object when the box
        // fade ends. A pooled small explosion plays 3 units along -z from the box.
        EventManager.SendSimpleEvent(Events.TreasureboxDestroyed);

        float delay = 0.25f;
        LeanTween.alpha(m_box.gameObject, 0f, delay).
            setOnComplete(() => { Destroy(gameObject); });
        LeanTween.alpha(m_treasure.gameObject, 0f, delay);
        LeanTween.alpha(m_boxBehind.gameObject, 0f, delay);

        GameObject fx = CFX_SpawnSystem.GetNextObject(PuzzleData.Instance.psSmallExplosion, true);
        fx.transform.position = transform.position - Vector3.forward*3f;
        fx.particleSystem.Play(true);
    }

    void Update()
    {
        m_fsm.Update();
    }

    public override void ProcessEvent(Events eventId)
    {
        m_fsm.ProcessEvent(eventId);
    }

    public override bool IsIdle()
    {
        // Idle means the FSM's current state carries the idle name.
        return StateNameIdle.Equals(m_fsm.CurrentStateName);
    }

    public override Dictionary<string, object> GetData()
    {
        // Only the colour is saved.
        var ret = new Dictionary<string, object>();
        ret.Add("ColorIndex", ColorIndex);
        return ret;
    }

    public override void SetData(Dictionary<string, object> data)
    {
        // A missing key loads as universal. The value is unboxed directly, so it must be stored as
        // an int.
        var colorIndex = data.ContainsKey("ColorIndex") ? (int)data["ColorIndex"] : UniversalColorIndex;
        SetColor(colorIndex);
    }
}
