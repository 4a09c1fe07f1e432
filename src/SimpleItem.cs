/*
 * Gives a grid piece a coloured back sprite and a symbol sprite, and drives its life cycle with a
 * state machine built in Awake. Some states are created in code and others come from child state
 * components under "FSMStates". Outside callers feed events through ProcessEvent, and Update ticks
 * the machine every frame. Link setters swap to active or linked sprites, and link removal
 * restores them through UpdateSpritesOfLinkedState. Static helpers fade out an item, destroy it,
 * and remove the links that neighbouring items hold toward it.
 */
using System.Collections.Generic;
using UnityEngine;
using Fabric;

public class SimpleItem : LinkableItem
{
    public GameObject m_back = null;
    public GameObject m_symbol = null;
    public GameObject m_symbolGlow = null;
	public GameObject m_symbolMask = null;

	public GameObject m_strokeBack = null;
	public GameObject m_strokeSymbol = null;

    /// <summary>
    /// Sparkle renderers are optional: a symbol link tints the symbol sparkle cyan, and the first
    /// colour link tints the back sparkle with the item's electricity colour.
    /// </summary>
    public SpriteRenderer m_symbolElectricSparkle = null;
    public SpriteRenderer m_backElectricSparkle = null;

	public SpriteRenderer m_outlineMask = null;

    public ParticleSystem m_linkedParticles = null;

    public GameObject SymbolGlow { get { return m_symbolGlow; } }

    /// <summary>
    /// Cached in Awake and read only by OnDrawGizmos, so gizmo lines appear only after Awake has
    /// run.
    /// </summary>
    private LevelGrid m_grid = null;

    [SerializeField]
    private FSM m_fsm = new FSM();
    public FSM FSM { get { return m_fsm; } }

    private Animator m_animator = null;

    /// <summary>
    /// Shared names that must match the child objects under "FSMStates" that GetState looks up.
    /// </summary>
    public static readonly string StateNameFall = "Fall";
    public static readonly string StateNameMoveUp = "MoveUp";

    /// <summary>
    /// The grid and animator are cached before the machine starts, and the root returned by
    /// BuildFSM ("InQueue") is passed to Start as the initial state.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        m_grid = LevelManager.Instance.Grid;
        m_animator = GetComponent<Animator>();
        m_fsm.Start(BuildFSM(), gameObject);
    }

    /// <summary>
    /// Builds the state graph and returns its root. The normal path is InQueue, then Drag on
    /// DragItem, then Drop on ItemDropped, then Idle on AnimationComplete. From Idle the item
    /// branches to Fall, Link, Burn or MoveUp, and each of these returns to Idle when its animation
    /// completes.
    /// </summary>
    private FSM.State BuildFSM()
    {
        FSM.State root = new FSM.State { name = "InQueue", fsm = m_fsm };
        FSM.State firstInQueue = new FSM.State { name = "FirstInQueue", fsm = m_fsm, onEnter = FirstInQueueEnter, onExit = FirstInQueueExit };
        FSM.State drag = new FSM.State { name = "Drag", fsm = m_fsm, onEnter = DragEnter };
        FSM.State destroying = new FSM.State { name = "Destroying", fsm = m_fsm, onEnter = s => DestroyWithAnimation(this) };
        FSM.State midasTouched = new FSM.State { name = "MidasTouch", fsm = m_fsm, onEnter = s => MidasTouchEnter(this) };

        // Drop and Idle get transitions below without null checks, so their children must exist;
        // Fall, Link, Burn and MoveUp are optional and their edges are added only when found.
        var drop = GetState("Drop");
        var idle = GetState(BaseItem.StateNameIdle);
        var fall = GetState(StateNameFall);
        var link = GetState("Link");
        var burn = GetState("Burn");
        var moveUp = GetState(StateNameMoveUp);
        // Set again here even though GetState already assigns fsm, and skipped when moveUp is
        // null. The later null checks on moveUp show it is
        // optional.
        if (moveUp != null) moveUp.fsm = m_fsm;

        var hitTheRoof = new FSM.State { name = "HitTheRoof", fsm = m_fsm, onEnter = HitTheRoofEnter };

		// AnyState edges let ItemDestroy or MidasTouchItem end the item from whatever state it is
		// in, including mid-drag or mid-fall.
		m_fsm.AnyState.AddTransition(new FSM.Transition { to = destroying, processEvent = eventId => eventId == Events.ItemDestroy });
        m_fsm.AnyState.AddTransition(new FSM.Transition{ to = midasTouched, processEvent = eventId => eventId == Events.MidasTouchItem});

        root.AddTransition(new FSM.Transition { to = drag, processEvent = eventId => eventId == Events.DragItem });
        root.AddTransition(new FSM.Transition { to = firstInQueue, processEvent = eventId => eventId == Events.FirstItemInQueue });
        if (moveUp != null) root.AddTransition(new FSM.Transition { to = moveUp, processEvent = eventId => eventId == Events.MoveUpItem });
        root.AddTransition(new FSM.Transition { to = idle, processEvent = eventId => eventId == Events.WakeUp });

        firstInQueue.AddTransition(new FSM.Transition { to = drag, processEvent = eventId => eventId == Events.DragItem });
        firstInQueue.AddTransition(new FSM.Transition { to = root, processEvent = eventId => eventId == Events.CancelFirstItemInQueue });

        drag.AddTransition(new FSM.Transition { to = firstInQueue, processEvent = eventId => eventId == Events.FirstItemInQueue });
        drag.AddTransition(new FSM.Transition { to = drop, processEvent = eventId => eventId == Events.ItemDropped });

		drop.AddTransition(new FSM.Transition { to = idle, processEvent = eventId => eventId == Events.AnimationComplete });

		if (fall != null) idle.AddTransition(new FSM.Transition { to = fall, processEvent = eventId => eventId == Events.FallItem });
		// Idle gets two edges into Link: one fires on the CreateLinks event, the other has no
		// event and relies on the Link behaviour's IdleToLinkStateCondition. GetStateBehaviour is
		// reached only when the Link child was found.
		if (link != null) idle.AddTransition(new FSM.Transition { to = link, processEvent = eventId => eventId == Events.CreateLinks }).AddTransition(new FSM.Transition { to = link, condition = this.GetStateBehaviour<StateItemLink>("Link").IdleToLinkStateCondition });
		if (burn != null) idle.AddTransition(new FSM.Transition { to = burn, processEvent = eventId => eventId == Events.BurnItem });
		if (moveUp != null) idle.AddTransition(new FSM.Transition { to = moveUp, processEvent = eventId => eventId == Events.MoveUpItem });

		if (fall != null) fall.AddTransition(new FSM.Transition { to = idle, processEvent = eventId => eventId == Events.AnimationComplete });
		if (link != null) link.AddTransition(new FSM.Transition { to = idle, processEvent = eventId => eventId == Events.AnimationComplete });
		if (burn != null) burn.AddTransition(new FSM.Transition { to = idle, processEvent = eventId => eventId == Events.AnimationComplete });
        // On AnimationComplete the HatcheryRow sign picks the target: with row 2 the item goes
        // back to InQueue, with row -1 it goes to Idle. ItemHitTheRoof sends it to HitTheRoof
        // instead.
        if (moveUp != null) moveUp
            .AddTransition(new FSM.Transition { to = root, processEvent = eventId => eventId == Events.AnimationComplete && HatcheryRow >= 0 })
            .AddTransition(new FSM.Transition { to = idle, processEvent = eventId => eventId == Events.AnimationComplete && HatcheryRow < 0 })
            .AddTransition(new FSM.Transition { to = hitTheRoof, processEvent = eventId => eventId == Events.ItemHitTheRoof });

        return root;
    }

    public override void ProcessEvent(Events eventId)
    {
        m_fsm.ProcessEvent(eventId);
    }

    /// <summary>
    /// Compares by state name, so a state whose name matches the idle name counts as idle.
    /// </summary>
    public override bool IsIdle()
    {
        return BaseItem.StateNameIdle.Equals(m_fsm.CurrentStateName);
    }

    /// <summary>
    /// "FSMStates" is dereferenced unchecked and must exist. A missing named child yields null,
    /// while a found child must carry a StateBehaviour. The returned state is rebound to this
    /// item's machine.
    /// </summary>
    private FSM.State GetState(string stateName)
    {
        Transform t = transform.FindChild("FSMStates").FindChild(stateName);
        FSM.State state = t != null ? t.GetComponent<StateBehaviour>().State : null;
        if (state != null) state.fsm = m_fsm;
        return state;
    }

    /// <summary>
    /// No null checks: call it only for a state child that is known to exist.
    /// </summary>
    private T GetStateBehaviour<T>(string stateName) where T : StateBehaviour
    {
        return transform.FindChild("FSMStates").FindChild(stateName).GetComponent<T>();
    }

    void Update()
    {
        m_fsm.Update();
    }

    /// <summary>
    /// A negative index means the item has no colour or no symbol. The matching renderer is then
    /// disabled and its previous sprite is left in place.
    /// </summary>
    public override void SetColorAndSymbol(int colorIndex, int symbolIndex)
    {
        base.SetColorAndSymbol(colorIndex, symbolIndex);
        
        if (m_colorIndex >= 0)
        {
            m_back.GetComponent<SpriteRenderer>().sprite = PuzzleData.Instance.sphereBackground[m_colorIndex];
			if (m_strokeBack)
			{
				m_strokeBack.GetComponent<SpriteRenderer>().sprite = PuzzleData.Instance.strokeBack[m_colorIndex];
			}
			if (m_outlineMask)
			{
                m_outlineMask.sprite = PuzzleData.Instance.outlineMasks[m_colorIndex];
			}
        }
        m_back.GetComponent<SpriteRenderer>().enabled = (m_colorIndex >= 0);

        if (m_symbolIndex >= 0)
        {
            // The free symbol is used when colours are turned off or the item has no colour, but
            // only for items on a cell or in the hatchery. For example, colour -1 with a Cell
            // gives freeSymbols, while colour 3 with colours enabled gives symbols.
            bool drawFreeSymbol = (!LevelManager.Instance.ItemColorEnabled || m_colorIndex < 0) && (Cell != null || IsHatcheryItem);
            m_symbol.GetComponent<SpriteRenderer>().sprite = drawFreeSymbol ? PuzzleData.Instance.freeSymbols[m_symbolIndex] : PuzzleData.Instance.symbols[m_symbolIndex];
			if (m_symbolMask)
			{
				m_symbolMask.GetComponent<SpriteRenderer>().sprite = PuzzleData.Instance.symbolMasks[m_symbolIndex];
			}
			if (m_strokeSymbol)
			{
				m_strokeSymbol.GetComponent<SpriteRenderer>().sprite = PuzzleData.Instance.strokeSymbol[m_symbolIndex];
			}
        }
        m_symbol.GetComponent<SpriteRenderer>().enabled = (m_symbolIndex >= 0);
    }

    private void DragEnter(FSM.State state)
    {
        Fabric.EventManager.Instance.PostEvent("Play/Game/Item/SelectedForDragging");
    }

    /// <summary>
    /// Registers on the level wait list, waits 0.5 s, then moves over 0.35 s to the time-bonus
    /// target converted from HUD space into main-camera space. The item is removed from the wait
    /// list and destroyed about 0.85 s after entry.
    /// </summary>
    void HitTheRoofEnter(FSM.State state)
    {
        Vector3 destination = LevelCameras.WorldFromHudToMainPoint(LevelManager.Instance.TimeBonusesTarget.position);
        float delay = 0.5f;
        float moveTime = 0.35f;
        LevelManager.Instance.AddToWaitList(this);
        LeanTween.move(gameObject, destination, moveTime).setOnComplete(
            () =>
            {
                LevelManager.Instance.RemoveFromWaitList(this);
                Destroy(gameObject);
            }).setDelay(delay);
        
        // The deco is parented to the item so it travels with it and is destroyed with it. Its
        // animation is stopped when the move starts.
        GameObject deco = (GameObject)Instantiate(PuzzleData.Instance.hitTheRoofItemDecoPrefab, transform.position, transform.rotation);
        deco.transform.parent = transform;
        LeanTween.delayedCall(gameObject, delay, () =>
        {
            deco.GetComponent<Animation>().Stop();
        });
    }

    /// <summary>
    /// Static so any LinkableItem can use it: it shows and awards the level's score for a group of
    /// 2 as a bonus at the item's position, then destroys the item with animation.
    /// </summary>
    public static void MidasTouchEnter(LinkableItem item)
    {
        int scoreValue = LevelManager.Instance.GetGroupScore(2);

        Vector3 scorePosition = item.transform.position;
        ChainScore chainScore = ChainScore.Instantiate(scorePosition);
        chainScore.SetValue(scoreValue);
        chainScore.Animate(0);
        LevelManager.Instance.AddBonusScore(scoreValue);

        DestroyWithAnimation(item);
    }

	/// <summary>
	/// Finds children named exactly "Back" and "Symbol" and fades each one that exists over 0.25 s.
	/// The GameObject is destroyed at 0.26 s, after the fades end, and the check skips it if it is
	/// already gone.
	/// </summary>
	public static void DestroyWithAnimation(LinkableItem item)
    {
        Transform back = item.transform.FindChild("Back");
        Transform symbol = item.transform.FindChild("Symbol");
        float tweenTime = 0.25f;

        if (back) LeanTween.alpha(back.gameObject, 0, tweenTime);
        if (symbol) LeanTween.alpha(symbol.gameObject, 0, tweenTime);

        LeanTween.delayedCall(item.gameObject, tweenTime + 0.01f, () =>
        {
            if (item)
            {
                Destroy(item.gameObject);
            }
        });

        // The pooled explosion is placed 3 units along negative z from the item and plays with its
        // child systems.
        GameObject effect = CFX_SpawnSystem.GetNextObject(PuzzleData.Instance.psSmallExplosion, true);
        effect.transform.position = item.transform.position - Vector3.forward*3;
        effect.particleSystem.Play(true);

        // Link cleanup needs a grid cell, so items off the grid skip it.
        if(item.Cell)
        {
            DestroyLinks(item, tweenTime, LeanTweenType.linear);
        }
    }

    /// <summary>
    /// Fades this item and puts a golden nail item on the same cell. Cell is still readable after
    /// DestroyWithAnimation because the actual destroy is delayed.
    /// </summary>
    private void GoldenHammerHitEnter(FSM.State state)
    {
        DestroyWithAnimation(this);
        GameObject item = (GameObject)Instantiate(PuzzleData.Instance.m_goldenNailItemPrefab, Cell.transform.position, Quaternion.identity);
        item.transform.parent = Cell.transform;
        item.GetComponent<BaseItem>().SetCell(Cell);
    } 

    private void FirstInQueueExit(FSM.State state)
    {
    }

    private void FirstInQueueEnter(FSM.State state)
    {
    }

    /// <summary>
    /// With a positive spriteDelay the swap to the active symbol waits and rechecks the symbol
    /// first, because the item may change or vanish during the delay. A delay of 0 swaps at once
    /// and expects a valid symbol index.
    /// </summary>
    public override void SetSymbolLink(LinkDirection dir, GameObject newLink, GameObject linkTarget, float spriteDelay)
    {
        base.SetSymbolLink(dir, newLink, linkTarget, spriteDelay);
        
        if( spriteDelay > 0 )
        {
            LeanTween.delayedCall(spriteDelay, () =>
            {
                if (m_symbol != null && m_symbolIndex >= 0)
                {
                    m_symbol.GetComponent<SpriteRenderer>().sprite = PuzzleData.Instance.activeSymbols[m_symbolIndex];
                }
            });
        }
        else
        {
            m_symbol.GetComponent<SpriteRenderer>().sprite = PuzzleData.Instance.activeSymbols[m_symbolIndex];
        }

        if (m_symbolElectricSparkle)
        {
            m_symbolElectricSparkle.color = Color.cyan;
        }

        m_animator.SetTrigger("ElectricSparkleSmall");
        PlayLinkedEffect();

        Fabric.EventManager.Instance.PostEvent("Play/Game/Item/SymbolLink");
    }

    public override void SetColorLink(LinkDirection dir, GameObject newLink, GameObject linkTarget)
    {
        // Read before the base call, which records the new link; otherwise HasColorLinks would
        // already be true here.
        bool isFirstLink = !HasColorLinks();

        base.SetColorLink(dir, newLink, linkTarget);
        // The link sprite is set only when the direction indexes into m_colorLinks. Diagonal links
        // get their own sprite set, tinted by this item's colour.
        if (((int)dir) < m_colorLinks.Length)
        {
            var spriteRenderer = newLink.transform.Find("Link").GetComponent<SpriteRenderer>();
            if(LevelGrid.IsDiagonalDirection(dir))
            {
                spriteRenderer.sprite = PuzzleData.Instance.colorDiagonalLinks[m_colorIndex];
            }
            else
            {
            spriteRenderer.sprite = PuzzleData.Instance.colorLinks[m_colorIndex];
        }
        }

        // Only the first colour link shows the outline and, if a back sparkle exists, tints and
        // triggers it; later links skip this.
        if (isFirstLink)
        {
            m_animator.SetTrigger("ShowOutline");
            if (m_backElectricSparkle)
            {
                m_backElectricSparkle.color = PuzzleData.Instance.electricityColors[ColorIndex];
                m_animator.SetTrigger("ElectricSparkle");
            }
        }

        PlayLinkedEffect();

        // The back switches to its linked sprite after 0.2 s and is skipped if m_back is gone by
        // then.
        LeanTween.delayedCall(0.2f, () =>
        {
            if (m_back)
            {
                m_back.GetComponent<SpriteRenderer>().sprite = PuzzleData.Instance.backgroundLinked[m_colorIndex];
            }
        });
        Fabric.EventManager.Instance.PostEvent("Play/Game/Item/ColorLink");
    }

    /// <summary>
    /// Plays the linked particles at most once per turn. ItemStateParams must be stamped with the
    /// current turn, and its IsFirstLinkAnimated flag, once set, blocks further links this turn.
    /// ItemStateParams must be present whenever m_linkedParticles is set.
    /// </summary>
    private void PlayLinkedEffect()
    {
        if (m_linkedParticles)
        {
            ItemStateParams _param = GetComponent<ItemStateParams>();
            if (_param.TurnIndex == LevelManager.Instance.TurnIndex && !_param.IsFirstLinkAnimated)
            {
                _param.IsFirstLinkAnimated = true;
                if (!m_linkedParticles.isPlaying)
                {
                    m_linkedParticles.Play();
                }
            }
        }
    }

    public void SetFreeSymbol()
    {
        if (m_symbolIndex >= 0)
        {
            m_symbol.GetComponent<SpriteRenderer>().sprite = PuzzleData.Instance.freeSymbols[m_symbolIndex];
        }
    }

    /// <summary>
    /// Recomputes sprites from the current links. The symbol uses its active sprite if any symbol
    /// link remains, the normal sprite if the item has a colour, and the free sprite otherwise. The
    /// back uses the linked sprite only while a colour link remains.
    /// </summary>
    public void UpdateSpritesOfLinkedState()
    {
        if (m_symbolIndex >= 0)
        {
            if (HasSymbolLinks())
            {
                m_symbol.GetComponent<SpriteRenderer>().sprite = PuzzleData.Instance.activeSymbols[m_symbolIndex];
            }
            else if (HasColor)
            {
                m_symbol.GetComponent<SpriteRenderer>().sprite = PuzzleData.Instance.symbols[m_symbolIndex];
            }
            else
            {
                m_symbol.GetComponent<SpriteRenderer>().sprite = PuzzleData.Instance.freeSymbols[m_symbolIndex];
            }
        }

        if (m_colorIndex >= 0)
        {
            if (HasColorLinks())
            {
                m_back.GetComponent<SpriteRenderer>().sprite = PuzzleData.Instance.backgroundLinked[m_colorIndex];
            }
            else
            {
		        m_back.GetComponent<SpriteRenderer>().sprite = PuzzleData.Instance.sphereBackground[m_colorIndex];
            }
        }
    }

    
    /// <summary>
    /// Hides the whole back object, and shows the free sprite because an item without a colour
    /// draws the free symbol.
    /// </summary>
    public override void DestroyColor()
    {
        base.DestroyColor();
        m_back.SetActive(false);
        if (m_symbolIndex >= 0)
        {
            m_symbol.GetComponent<SpriteRenderer>().sprite = PuzzleData.Instance.freeSymbols[m_symbolIndex];
        }
    }

    public override void DestroySymbol()
    {
        base.DestroySymbol();
        m_symbol.SetActive(false);
    }

    /// <summary>
    /// Resyncs after removal, so dropping the last colour link restores the plain sphere
    /// background.
    /// </summary>
    public override void DestroyColorLink(LinkDirection dir)
    {
        base.DestroyColorLink(dir);
        UpdateSpritesOfLinkedState();
    }

    public override void DestroySymbolLink(LinkDirection dir)
    {
        base.DestroySymbolLink(dir);
        UpdateSpritesOfLinkedState();
    }


    /// <summary>
    /// Fades the "Link" child of this item's colour link and symbol link in one direction. Each
    /// link is destroyed only when its fade completes, using the direction captured by the closure.
    /// </summary>
    private static void DestroyLinksWithAnimation(LinkableItem item, LinkDirection dir, float tweenTime, LeanTweenType tweenType)
    {
        var itemColorLink = item.GetColorLinkInDirection(dir);
        if (itemColorLink != null)
        {
		LinkDirection direction = dir;
		LeanTween.alpha(itemColorLink.transform.Find("Link").gameObject, 0, tweenTime).setEase(tweenType).setOnComplete(
			() =>
			{
				item.DestroyColorLink(direction);
			});
	}
        var itemSymbolLink = item.GetSymbolLinkInDirection(dir);
        if (itemSymbolLink != null)
		{
		    LinkDirection direction = dir;
            LeanTween.alpha(itemSymbolLink.transform.Find("Link").gameObject, 0, tweenTime).setEase(tweenType).setOnComplete(
			() =>
			{
				item.DestroySymbolLink(direction);
			});
        }
    }

    /// <summary>
    /// Clears every link touching the item. The first loop covers enum values Left through
    /// DownRight in numeric order and asks each neighbouring item to drop its link pointing back in
    /// the opposite direction. The second loop covers Up through UpLeft and drops this item's own
    /// links.
    /// </summary>
    public static void DestroyLinks(LinkableItem item, float tweenTime, LeanTweenType tweenType)
    {
        GridCell cell = item.Cell;
        LevelGrid grid = LevelManager.Instance.Grid;

        for (int dirNum = (int)LinkDirection.Left; dirNum <= (int)LinkDirection.DownRight; ++dirNum)
        {
            LinkDirection dir = ((LinkDirection)dirNum);

            GridCell targetCell = grid.CellInDirection(cell, dir);
            if (targetCell)
            {
                var targetItem = targetCell.GetCellItem<LinkableItem>();
                if (targetItem)
                {
                    DestroyLinksWithAnimation(targetItem, LevelGrid.GetOppositeLinkDirection(dir), tweenTime, tweenType);
                }
            }
        }

        for (int dirNum = (int)LinkDirection.Up; dirNum <= (int)LinkDirection.UpLeft; ++dirNum)
        {
            LinkDirection dir = ((LinkDirection)dirNum);
            DestroyLinksWithAnimation(item, dir, tweenTime, tweenType);
        }
    }

    /// <summary>
    /// Editor aid that draws one-cell diagonal lines for the up-left and up-right symbol links.
    /// </summary>
    void OnDrawGizmos()
    {
        if (m_symbolLinks != null && m_symbolLinks.Length > 0)
        {
            if (UpLeftSymbolLink && m_grid)
            {
                Gizmos.DrawLine(transform.position, transform.position + Vector3.left * m_grid.CellSize + Vector3.up * m_grid.CellSize);
            }
            if (UpRightSymbolLink && m_grid)
            {
                Gizmos.DrawLine(transform.position, transform.position + Vector3.right * m_grid.CellSize + Vector3.up * m_grid.CellSize);
            }
        }
    }

    public override void SetData(Dictionary<string, object> data)
    {
        base.SetData(data);
        PuzzleData puzzleData = PuzzleData.Instance;

        if (Application.isPlaying)
        {
            // A stored index of -2 asks the level for a random value, and any other value,
            // including negatives meaning none, is used as-is. This runs only in play mode, so
            // editor loads keep the stored data.
            int colorIndex = m_originalColorIndex == -2 ? LevelManager.Instance.GetRandomColor() : m_originalColorIndex;
            int symbolIndex = m_originalSymbolIndex == -2 ? LevelManager.Instance.GetRandomSymbol() : m_originalSymbolIndex;
            SetColorAndSymbol(colorIndex, symbolIndex);
        }
    }
}
