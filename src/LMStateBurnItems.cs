/*
 * Replays each linked group of items as a physics simulation and flies it off to a score target.
 * OnEnter computes a group number for every cell and each group's centre, then starts a coroutine
 * that handles one group at a time. For each group it shows puff masks and spawns physics copies
 * of the group's items joined by chain joints. It then drags the topmost copy toward
 * m_flyingTarget and shows and adds the group's score. All spawned copies live under m_root, and
 * StopSimulation destroys them and cancels its delayed calls. AnimationComplete is posted once
 * every group has started, while IsSimRunning stays true until the final StopSimulation.
 */
using UnityEngine;
using System.Collections;

public class LMStateBurnItems : StateBehaviour
{
    [Header("References")]
	[SerializeField] private Transform m_root;
    [SerializeField] private Transform m_flyingTarget;
    [SerializeField] private GameObject m_simItemPrefab;
    [SerializeField] private GameObject m_symbolLinkSegmentPrefab;
    [SerializeField] private GameObject m_colorLinkSegmentPrefab;

    [Header("Animation")]
    [SerializeField] private float m_groupDelay = 0.5f;
    [SerializeField] private float m_tweenTime = 1.5f;
    [SerializeField] private float m_burnItemsDelay = 0.2f;

    [Header("Effects")]
    [SerializeField] private BurnItemGroupParticles[] m_burnGroupParticles;

    /// <summary>
    /// Indexed by grid cell; entries stay null for cells outside every group.
    /// </summary>
    private GameObject[] m_simItems;
    /// <summary>
    /// Indexed by group number, so slot 0 is unused; each slot holds the copy that gets dragged.
    /// </summary>
    private GameObject[] m_dragItems;
    private LevelGrid m_grid;
    /// <summary>
    /// Group number per cell: 0 means the cell is in no group, and groups run from 1 to
    /// m_groupsCount.
    /// </summary>
    private int[] m_order;
    /// <summary>
    /// Link count per group, used for score and particle choice.
    /// </summary>
    private int[] m_groupsLinksCount;
    private int m_groupsCount;

    public bool IsSimRunning
    {
        get
        {
            return m_isSimRunning;
        }
    }

    private bool m_isSimRunning = false;

    /// <summary>
    /// Falls back to this transform as the parent of spawned copies. The grid is cached here, so
    /// LevelManager.Instance must exist when this is enabled.
    /// </summary>
    void OnEnable()
    {
        if(!m_root)
        {
            m_root = transform;
        }

        m_grid = LevelManager.Instance.Grid;
        EventManager.Connect(Events.LevelReset, OnLevelReset);
    }

    void OnDisable()
    {
        EventManager.Disconnect(Events.LevelReset, OnLevelReset);
    }

    /// <summary>
    /// Also stops an unfinished sequence coroutine and any running flight coroutines.
    /// </summary>
    private void OnLevelReset()
    {
        StopSimulation();
        StopAllCoroutines();
    }

    public override void OnEnter(FSM.State state)
    {
        // Clears anything left from an earlier pass before marking the simulation running.
        StopSimulation();
        m_isSimRunning = true;

        LevelManager.Instance.SendEventToAllItems(Events.PrepareBurnItem);

        m_order = m_grid.GetFlyingOrder(true, out m_groupsCount);
        m_groupsLinksCount = m_grid.GetLinksCountForGroups(m_order, m_groupsCount);

        // Sized one larger so group numbers index directly.
        Vector3[] groupsVectors = new Vector3[m_groupsCount + 1];
        int[] groupsCount = new int[m_groupsCount + 1];

        // Sums cell positions per group. For example, a group with cells at x=0 and x=2 gets a
        // middle at x=1. Only grouped cells are divided, so each count is at least 1.
        for(int i = 0; i < m_order.Length; i++)
        {
            if(m_order[i] > 0)
            {
                groupsCount[m_order[i]] += 1;
                groupsVectors[m_order[i]] += m_grid[i].transform.position;
            }
        }

        for(int i = 0; i < m_order.Length; i++)
        {
            if(m_order[i] > 0)
            {
                LinkableItem item = m_grid[i].GetCellItem<LinkableItem>();
                item.GetComponent<ItemStateParams>().BurnMiddlePosition = groupsVectors[m_order[i]] / groupsCount[m_order[i]];
            }
        }

        StartCoroutine(PlaySequenceSimulation(m_burnItemsDelay));
    }

    /// <summary>
    /// Depends on OnEnter having stored BurnMiddlePosition and on CreateSimulationItems having
    /// chosen the drag item for this group.
    /// </summary>
    private Vector3 GetGroupMiddlePosition(int group)
    {
        GameObject dragItem = m_dragItems[group];
        GridCell cell = m_grid[dragItem.GetComponent<BurnSimulationItem>().CellIndex];
        LinkableItem item = cell.GetCellItem<LinkableItem>();
        return item.GetComponent<ItemStateParams>().BurnMiddlePosition;
    }
        
    IEnumerator PlaySequenceSimulation(float delay)
    {
        yield return new WaitForSeconds(delay);

        // Allocated after the initial delay; everything that reads these arrays runs later in this
        // coroutine.
        m_simItems = new GameObject[m_grid.Count];
        m_dragItems = new GameObject[m_groupsCount + 1];

        // Groups are processed one at a time from 1 upward. Each waits 30% of the puff mask
        // length, builds and links its copies, and starts flying with no extra delay. It then
        // tells the real items to burn and waits m_groupDelay before the next group.
        int group = 1;
        while(group < m_dragItems.Length)
        {
            Fabric.EventManager.Instance.PostEvent("Play/Game/Item/Group/TurnToGold");
            float animDuration = ShowGroupMask(group);
            yield return new WaitForSeconds(animDuration * 0.3f);

            CreateSimulationItems(group);
            LinkSimulationItems(group);

            Vector3 midPos = GetGroupMiddlePosition(group);

            PlayGroupSimulation(group, 0, midPos);
            SendEventToGroup(group, Events.BurnItem);

            yield return new WaitForSeconds(m_groupDelay);
            group++;
        }
            
        // The last group started m_groupDelay ago and flies for m_tweenTime. For example, 1.5 -
        // 0.5 leaves 1.0 s before cleanup, clamped at 0. It is scheduled on m_root, so a reset
        // cancels it.
        float stopDelay = m_tweenTime - m_groupDelay;
        LeanTween.delayedCall(m_root.gameObject, stopDelay < 0 ? 0 : stopDelay, () =>
            {
                StopSimulation();
            });
			
		// Sent as soon as the last group is under way. The owning machine then waits on
		// IsSimRunning, which clears only when the delayed StopSimulation runs.
		State.fsm.ProcessEvent(Events.AnimationComplete);
    }

    /// <summary>
    /// Destroys every copy, the chains, and the decorations moved onto the copies, since all sit
    /// under m_root. It also cancels all delayed calls on m_root, including pending score cash-ins.
    /// </summary>
    private void StopSimulation()
    {
        m_root.DestroyAllChildren();
        LeanTween.cancel(m_root.gameObject);
        m_isSimRunning = false;
    }

    /// <summary>
    /// Takes a pooled effect, adds a BurnItemParticleHandler if missing, and makes it follow the
    /// copy, offset 0.1 along z. A null prefab or a null object from the pool adds nothing.
    /// </summary>
    private void AddBurnItemParticle(GameObject prefabFromCache, Transform simItemTransform)
    {
        if(prefabFromCache != null)
        {
            GameObject simParticleSystemMirrorFragment = CFX_SpawnSystem.GetNextObject(prefabFromCache, false);
            if(simParticleSystemMirrorFragment != null)
            {
                BurnItemParticleHandler particleHandler = simParticleSystemMirrorFragment.GetComponent<BurnItemParticleHandler>();
                if(particleHandler == null)
                {
                    particleHandler = simParticleSystemMirrorFragment.AddComponent<BurnItemParticleHandler>();
                }

                particleHandler.FollowTransform = simItemTransform;
                var tr = simParticleSystemMirrorFragment.transform;
                tr.position = simItemTransform.position + Vector3.forward * 0.1f;

                simParticleSystemMirrorFragment.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Group 0 builds copies for every grouped cell; any other value builds only that group. Copies
    /// take the item's x and y, m_root's z and the item's rotation, and a layer from the group
    /// number, e.g. group 7 gives "Chain2".
    /// </summary>
    private void CreateSimulationItems(int group = 0)
    {
        PuzzleData pd = PuzzleData.Instance;

        for(int i = 0; i < m_order.Length; i++)
        {
            if(m_order[i] > 0)
            {
                if(m_order[i] == group || group == 0)
                {
                    LinkableItem item = m_grid[i].GetCellItem<LinkableItem>();
                    Vector3 watchpos = item.transform.position;
                    watchpos.z = m_root.position.z;
                    GameObject simItem = m_simItems[i] = (GameObject)Instantiate(m_simItemPrefab, watchpos, item.transform.rotation);
                    Transform simItemTransform = simItem.transform;
                    simItemTransform.parent = m_root;
                    simItem.name = "SimItem" + item.Cell.Row + "-" + item.Cell.Column;
                    simItem.layer = LayerMask.NameToLayer("Chain" + (m_order[i] % 5));

                    BurnSimulationItem simItemScript = simItem.GetComponent<BurnSimulationItem>();
                    simItemScript.CellIndex = i;

                    AddBurnItemParticle(PuzzleData.Instance.psMirrorFragmentBurnedItem, simItemTransform);

                    // The linked background appears only for items with color links and a regular
                    // color index below ColorsCount.
                    simItemScript.m_back.GetComponent<SpriteRenderer>().sprite = (item.HasColorLinks() && item.ColorIndex < pd.ColorsCount ? pd.backgroundLinked[item.ColorIndex] : null);

                    // Indexes at or past SymbolsCount are special symbols and are shown even
                    // without links. For example, with SymbolsCount 6, index 7 uses
                    // activeSpecialSymbols[1].
                    if(item.SymbolIndex >= pd.SymbolsCount)
                    {
                        simItemScript.m_symbol.GetComponent<SpriteRenderer>().sprite = pd.activeSpecialSymbols[item.SymbolIndex - pd.SymbolsCount];
                    }
                    else if (item.HasSymbolLinks())
                    {
                        simItemScript.m_symbol.GetComponent<SpriteRenderer>().sprite = item.SymbolIndex < pd.SymbolsCount ? pd.activeSymbols[item.SymbolIndex] : null;
                    }
                    else
                    {
                        simItemScript.m_symbol.GetComponent<SpriteRenderer>().sprite = null;
                    }

                    // Decorations move onto the copy so they fly with it and are destroyed with it
                    // by StopSimulation.
                    if(item.DecorationTransformColor != null)
                    {
                        item.ParentDecorationTransformColor(simItemScript.transform);
                    }

                    if(item.DecorationTransformSymbol != null)
                    {
                        item.ParentDecorationTransformSymbol(simItemScript.transform);
                    }
						
						// The shine object moves onto the copy, and its component is removed from
						// the real item.
						ShineObject shineObject = item.GetComponent<ShineObject>();
						if(shineObject != null && shineObject.enabled)
						{
							Transform sinobj = shineObject.GetShineObjectTransform();
							if(sinobj != null)
							{
								sinobj.parent = simItemScript.transform;
								Destroy(shineObject);
							}
						}

                    // The highest copy in the group becomes the drag item; on equal heights the
                    // first cell in index order is kept.
                    if(m_dragItems[m_order[i]] == null || item.transform.position.y > m_dragItems[m_order[i]].transform.position.y)
                    {
                        m_dragItems[m_order[i]] = simItem;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Adds a ChainJoint to this copy for each link in directions 0 to 3, connected to the
    /// neighbour's copy. Diagonal links get 4 segments and straight ones 3. Each neighbour's copy
    /// must already exist, so this runs after CreateSimulationItems for the same group. Symbol
    /// chains are done first, then color chains.
    /// </summary>
    private void LinkSimulationItems(int group = 0)
    {
        for(int i = 0; i < m_order.Length; i++)
        {
            if(m_order[i] > 0)
            {
                if(m_order[i] == group || group == 0)
                {
                    GameObject simObj = m_simItems[i];
                    LinkableItem item = m_grid[i].GetCellItem<LinkableItem>();

                    System.Collections.Generic.List<AnchoredJoint2D> colorJoints = new System.Collections.Generic.List<AnchoredJoint2D>();
                    for(int linkDir = 0; linkDir <= 3; linkDir++)
                    {
                        ChainJoint chain;
                        LinkDirection linkDirection = (LinkDirection)linkDir;

                        if(item.HasSymbolLinkInDirection(linkDirection))
                        {                            
							chain = simObj.AddComponent<ChainJoint>();
						    chain.m_connectedBody = m_simItems[m_grid.IndexInDirection(i, linkDirection)].GetComponent<Rigidbody2D>();

							chain.m_segmentsCount = LevelGrid.IsDiagonalDirection(linkDirection) ? 4 : 3;
						    chain.m_segmentPrefab = m_symbolLinkSegmentPrefab;
						    chain.m_root = m_root;
                            chain.Init();

							colorJoints.Add( chain.StartJoint);
                        }

                    }

                    if(colorJoints.Count > 0)
                    {
                        JointLinksRenderer jointRenderer = simObj.AddComponent<JointLinksRenderer>();
                        jointRenderer.m_joints = colorJoints.ToArray();
                        jointRenderer.m_linkSprite = m_symbolLinkSegmentPrefab.GetComponent<JointLinksRenderer>().m_linkSprite;
                        // Symbol chains draw at -0.1 and color chains at +0.1, keeping the two
                        // sets on separate depths.
                        jointRenderer.m_localOffsetZ = -0.1f;
                    }
                    
                    // The list is reused for the color pass, so it is cleared first.
                    colorJoints.Clear();
                    System.Collections.Generic.List<Sprite> sprites = new System.Collections.Generic.List<Sprite>();
                    for(int linkDir = 0; linkDir <= 3; linkDir++)
                    {
                        ChainJoint chain;
                        LinkDirection linkDirection = (LinkDirection)linkDir;

                        if(item.HasColorLinkInDirection(linkDirection))
                        {
                            chain = simObj.AddComponent<ChainJoint>();
                            chain.m_connectedBody = m_simItems[m_grid.IndexInDirection(i, linkDirection)].GetComponent<Rigidbody2D>();

							chain.m_segmentsCount = LevelGrid.IsDiagonalDirection(linkDirection) ? 4 : 3;
							chain.m_segmentPrefab = m_colorLinkSegmentPrefab;
							chain.m_root = m_root;
                            chain.Init();

                            LinkableItem linkedItem = item.GetItemColorLinkedInDirection(linkDirection).GetComponent<LinkableItem>();

                            // Uses the item's own color if it is a regular one, else the linked
                            // item's, else 0. For example, with ColorsCount 5, own 6 and linked 2,
                            // the result is 2.
                            int colorIndex = 0;
                            if(item.ColorIndex < PuzzleData.Instance.ColorsCount)
                            {
                                colorIndex = item.ColorIndex;
                            } else if(linkedItem.ColorIndex < PuzzleData.Instance.ColorsCount)
                            {
                                colorIndex = linkedItem.ColorIndex;
                            }

                            chain.m_segments.ForEachIndex((k, x) =>
                                    {
                                        // Segment 0 is skipped; only the later segments get the
                                        // color sprite.
                                        if(k > 0)
                                        {
                                            JointLinksRenderer jointLinksRenderer = x.GetComponent<JointLinksRenderer>();
                                            if(jointLinksRenderer)
                                            {
                                                jointLinksRenderer.m_linkSprite =  PuzzleData.Instance.colorJointLinks[colorIndex];
                                                jointLinksRenderer.m_localOffsetZ = 0.1f;
                                            }
                                        }
                                    });
							
                            colorJoints.Add( chain.StartJoint );
                            sprites.Add( PuzzleData.Instance.colorJointLinks[colorIndex] );
                        }
                    }

                    if(colorJoints.Count > 0)
                    {
                        JointLinksRenderer jointRenderer = simObj.AddComponent<JointLinksRenderer>();
                        jointRenderer.m_joints = colorJoints.ToArray();
                        jointRenderer.m_linkSprites = sprites.ToArray();
                        jointRenderer.m_localOffsetZ = 0.1f;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Lets every copy in the group except the drag item react to physics, or freezes them. The
    /// drag item is moved by MovePosition instead.
    /// </summary>
    private void SetGroupKinematic(int group, bool isKinematic)
    {
        GameObject dragItem = m_dragItems[group];

        for(int i = 0; i < m_order.Length; i++)
        {
            GameObject simItem = m_simItems[i];

            if(simItem != null && group == m_order[i])
            {
                if(simItem != dragItem)
                {
                    simItem.GetComponent<Rigidbody2D>().isKinematic = isKinematic;
                }
            }
        }
    }

    private float EaseInQuad(float t, float b, float c, float d)
    {
        // Quadratic ease-in from b, reaching b+c at t=d. Here c is the distance from start to
        // target, so the end point is the target.
        t /= d;
        // For example, at t=0.75 with d=1.5 the result is b + c*0.25.
        return c * t * t + b;
    }
		
	/// <summary>
	/// Releases the group into physics and waits groupDelay in fixed steps. It then eases the drag
	/// body toward m_flyingTarget from where it stands at that moment. elapsed is not reset, so the
	/// wait counts toward m_tweenTime. The loop ends at m_tweenTime or once the body has been
	/// destroyed.
	/// </summary>
	IEnumerator MoveBurnItems(int curGroup, GameObject dragItem, float groupDelay)
	{
        Fabric.EventManager.Instance.PostEvent("Play/Game/Item/Group/StartFlyingToScore");

		SetGroupKinematic(curGroup, false);

		Rigidbody2D rb = dragItem.GetComponent<Rigidbody2D>();

		float elapsed = 0f;

		while(elapsed < groupDelay)
		{
			elapsed += Time.fixedDeltaTime;
			yield return new WaitForFixedUpdate();
		}

		float targetx = m_flyingTarget.position.x;
		float targety = m_flyingTarget.position.y;

		Vector3 rbp = rb.transform.position;

		float startx = rbp.x;
		float starty = rbp.y;


		// A destroyed Rigidbody2D compares equal to null, so StopSimulation also ends this loop.
		while(elapsed < m_tweenTime && rb != null)
		{
			elapsed += Time.fixedDeltaTime;

			float curx = EaseInQuad(elapsed, startx, targetx - startx, m_tweenTime);
			float cury = EaseInQuad(elapsed, starty, targety - starty, m_tweenTime);

			rb.MovePosition(new Vector3(curx,cury,rbp.z));

			yield return new WaitForFixedUpdate();
		}
	}

    /// <summary>
    /// Starts the flight, shows the score popup at scorePosition, and sends BurnItemsGroupEvent
    /// after the delay. It also plays group particles at the drag item's cell and schedules the
    /// score cash-in. All delayed calls are bound to m_root, so StopSimulation cancels them.
    /// </summary>
    void PlayGroupSimulation(int group, float groupDelay, Vector3 scorePosition)
    {
        int curGroup = group;
        GameObject dragItem = m_dragItems[curGroup];

        float delay = groupDelay;

        StartCoroutine(MoveBurnItems(group, dragItem, delay));

        GridCell cell = m_grid[dragItem.GetComponent<BurnSimulationItem>().CellIndex];

        int groupLinksCount = m_groupsLinksCount[group];
        int groupScore = LevelManager.Instance.GetGroupScore(groupLinksCount);

        ChainScore chainScore = ChainScore.Instantiate(scorePosition);
        chainScore.SetValue(groupScore);
        chainScore.Animate(delay);

        LeanTween.delayedCall(m_root.gameObject, delay, () =>
            {
                EventManager.SendEvent<BurnItemsGroupEvent>(new BurnItemsGroupEvent() { groupScore = groupScore });
            });

        BurnItemGroupParticles burnGroupParticles = GetBurnGroupParticles(groupLinksCount);
        if(burnGroupParticles != null)
        {
            GameObject groupParticleObj = CFX_SpawnSystem.GetNextObject(burnGroupParticles.m_effectPrefab, false);
            if(groupParticleObj != null)
            {
                // Pulled 1 unit toward -z from the cell.
                groupParticleObj.transform.position = cell.transform.position + Vector3.forward * -1f;
                groupParticleObj.SetActive(true);
                groupParticleObj.GetComponent<ParticleSystem>().Play();

                Fabric.EventManager.Instance.PostEvent(burnGroupParticles.m_fabricEventName);
            }
        }

        // The score is cashed in at 60% of the flight. For example, with m_tweenTime 1.5 and no
        // delay, that is 0.9 s.
        float explosionDelay = delay + m_tweenTime * 0.6f;

        LeanTween.delayedCall(m_root.gameObject, explosionDelay, () =>
            {
                // Skips the cash-in if the drag item was already destroyed.
                if (dragItem)
                {
                    Fabric.EventManager.Instance.PostEvent("Play/Game/Item/Group/CashInScore");
                    LevelManager.Instance.AddGroupScore(groupLinksCount);

                    EventManager.SendSimpleEvent(Events.StarbarGotItem);
                }
            });
    }

    /// <summary>
    /// Scans from the end and returns the last entry whose groupLength is at most the count. For
    /// example, entries 2, 4 and 6 with a count of 5 give the entry for 4. A count below every
    /// entry returns null.
    /// </summary>
    private BurnItemGroupParticles GetBurnGroupParticles(int groupLength)
    {
        int i = m_burnGroupParticles.Length;
        while((--i) >= 0)
        {
            if(m_burnGroupParticles[i].groupLength <= groupLength)
            {
                return m_burnGroupParticles[i];
            }
        }
            
        return null;
    }

    [System.Serializable]
    public class BurnItemGroupParticles
    {
        public int groupLength;
        public GameObject m_effectPrefab;
        public string m_fabricEventName;
    }

    /// <summary>
    /// Spawns a puff mask over each cell of the group and triggers "Show". Update(0) makes the
    /// animator enter that state now, so its length can be read. It returns the length from the
    /// last mask spawned, or 0 for an empty group.
    /// </summary>
    private float ShowGroupMask(int group)
    {
        float minTime = 0;

        for(int i = 0; i < m_order.Length; i++)
        {
            if(group == m_order[i])
            {
                GameObject animPuffMask = (GameObject)Instantiate(PuzzleData.Instance.animPuffMask, m_grid.GetCellCenter(i) - Vector3.forward * 1, Quaternion.identity);
                animPuffMask.GetComponent<Animator>().SetTrigger("Show");
                animPuffMask.GetComponent<Animator>().Update(0);
                minTime = animPuffMask.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).length;
            }
        }

        return minTime;
    }

    /// <summary>
    /// Sends the event to the real items of every cell in the group, not to the copies.
    /// </summary>
    private void SendEventToGroup(int group, Events eventId)
    {
        for (int i = 0; i < m_order.Length; i++)
        {
            if (group == m_order[i])
            {
                m_grid[i].GetCellItem<LinkableItem>().ProcessEvent(eventId);
            }
        }
    }
}
