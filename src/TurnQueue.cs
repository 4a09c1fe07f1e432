/*
 * Keeps the row of pieces that the player takes one at a time during a turn. A three-state machine
 * drives it: StartTurn spawns m_length pieces and flies them into their slots, Idle waits, and
 * NextMove rearranges the remaining pieces after a drop. Callers take the front piece with
 * DequeItem and mark it as dragged with HandleDragItem. They then either put it back with
 * ReturnItem or report HandleDropItem, which sends ItemDropped to the machine. In m_queueItems,
 * index 0 is the active piece. When m_chainEffect is set, it handles most of the layout in place
 * of the per-slot tweens. New pieces come from the predefined list in order, or as random
 * SimpleItem pieces once that list is off or used up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JsonFx.Json;
using UnityEngine;
using Random = UnityEngine.Random;
using Fabric;

[Serializable]
public class TurnQueueItem{
	/// <summary>
	/// The value -2 means the color is chosen at random when the piece is created.
	/// </summary>
	public int color = 0;
	/// <summary>
	/// As with color, -2 means the symbol is chosen at random.
	/// </summary>
	public int symbol = 0;
	public string itemDataKey;
	/// <summary>
	/// Each entry produces this many pieces in a row before CreateNewItem moves to the next entry.
	/// </summary>
	public int repeat = 1;

	public bool IsSymbolRandom(){
		return symbol == -2;
	}

	public bool IsColorRandom(){
		return color == -2;
	}
}

[Serializable]
public class PredefinedTurnQueue{
	public bool enabled = false;
	public List<TurnQueueItem> items;
}

public class TurnQueue : MonoBehaviour, IDictionarySerializable {
	/// <summary>
	/// Number of pieces created per turn. SetData can also overwrite it from level data.
	/// </summary>
	[SerializeField] int m_length = 3;
	/// <summary>
	/// Recomputed at run time by NextMoveEnter and AddBoosterItem, so the inspector value only
	/// matters for the first layout and for the gizmos.
	/// </summary>
	[SerializeField] bool m_compressedPositions = false;
	[SerializeField] float m_itemDistance = 1f;
	/// <summary>
	/// Gap between the active slot and the second slot. Compressed layout ignores it and uses
	/// m_itemDistance instead.
	/// </summary>
	[SerializeField] float m_firstItemDistance = 2f;
	List<GameObject> m_queueItems = new List<GameObject>();
	/// <summary>
	/// Radius around slot 0 inside which a dragged piece counts as dropped back onto the queue.
	/// </summary>
	[SerializeField] float m_returnAreaRadius = 0.75f;

	[Header("References")]
	[SerializeField] GameObject m_activeItemDeco = null;
	[SerializeField] GameObject m_dragItemDeco = null;
	[SerializeField] Transform m_startTransform = null;
	[SerializeField] LeanTweenType m_appearTweenType = LeanTweenType.easeOutBounce;
	/// <summary>
	/// A value of zero or less skips the flight animation and places pieces directly in their
	/// slots.
	/// </summary>
	[SerializeField] public float m_appearTweenTime = 0.4f;
	[SerializeField] float m_appearItemDelay = 0.1f;
	[SerializeField] float m_activateTime = 0.2f;
	[SerializeField] public ChainIngameManager m_chainEffect;
	/// <summary>
	/// Index of the next entry in m_predefinedQueue.items. Reset sets it back to zero.
	/// </summary>
	[SerializeField] int m_queueIndex = 0;
	#region Predefined queue

    [Header("Predefined queue")]
	// enabled - использовать заранее заданную очередь элементов или нет
	// items - массив элементов очереди
	// itemDataKey - ключ словаря из PuzzleData.Itemprefabs - префабы элементов, которыми нужно запоплнить очередь
	// color - 0 .. 7 - указанный цвет; -2 - случайный цвет
	// repeat - количество повторений (удобно, если числа повторений элементов комбинируются в фиксированный набор попеременно)
	
	public PredefinedTurnQueue m_predefinedQueue;
	
	// symbol - 0 .. 7 - указанный символ; -2 - случайный символ
	#endregion

    #region Test and Debug
    
	//debug
    [SerializeField, Header("Test and Debug")]
	FSM m_fsm = new FSM();
	FSM.State m_startState;
	/// <summary>
	/// Number of pieces already made from the current predefined entry, compared against its repeat
	/// value.
	/// </summary>
	int m_queueRepeatCounter = 0;


	#endregion

	#region firm the turn queue dynamic changeable length

	public int QueueLength {
		get {
			return m_length;
		}
	}

	#endregion

	#region handle acces to turn queue items

	public List<GameObject> Items {
		get {
			return m_queueItems;
		}
	}

	#endregion

	public bool IsEmpty {
		get {
			return m_queueItems.Count == 0;
		}
	}
	
    /// <summary>
    /// Counts drops since the last StartTurn. HandleDropItem increments it and StartTurnEnter sets
    /// it back to zero.
    /// </summary>
    public int TurnDroppedItemsCount { get; private set; }

    #region handle Events

	/// <summary>
	/// Returns a predicate that matches only the given event, used as a transition condition.
	/// </summary>
	Func<Events, bool> EventHandler(Events eventToHandle) {
		return (Events eventId) => {
			return eventId == eventToHandle;
		};
	}

        /// <summary>
        /// Builds the queue state machine. Only Idle reacts to FillTurnQueue and to a first
        /// ItemDropped. StartTurn and NextMove return to Idle on AnimationComplete, and NextMove
        /// also returns on ItemDropped.
        /// </summary>
        void Start() {

		FSM.State startTurn, idle, nextMove;

		startTurn = new FSM.State() {
			name = "StartTurn",
			fsm = m_fsm,
			onEnter = StartTurnEnter,
		};

		// Kept so that Reset can restart the machine from StartTurn. Reset therefore depends on
		// Start having run first.
		m_startState = startTurn;

		idle = new FSM.State() {
			name = "Idle",
			fsm = m_fsm,
		};

		nextMove = new FSM.State() {
			name = "NextMove",
			fsm = m_fsm,
			onEnter = NextMoveEnter,
			onExit = NextMoveExit,
		};

		startTurn.AddTransition(new FSM.Transition(){
			to = idle,
			processEvent = EventHandler(Events.AnimationComplete)
		});

		nextMove.AddTransition(new FSM.Transition(){
			to = idle,
			processEvent = EventHandler(Events.AnimationComplete)
		});

		nextMove.AddTransition(new FSM.Transition(){
			to = idle,
			processEvent = EventHandler(Events.ItemDropped)
		});


		idle.AddTransition(new FSM.Transition(){
			to = startTurn,
			processEvent = EventHandler(Events.FillTurnQueue)
		});

		idle.AddTransition(new FSM.Transition(){
			to = nextMove,
			processEvent = EventHandler(Events.ItemDropped)
		});

		m_fsm.Start(startTurn, gameObject);
	}

    #endregion

    #region reinit turn queue wity start values befor game plaing

	/// <summary>
	/// Clears all pieces and pending tweens on this object, then restarts from StartTurn, which
	/// builds a fresh row of pieces.
	/// </summary>
	public void Reset() {
		m_queueIndex = 0;
		m_queueRepeatCounter = 0;

		// destroy existing ones
		foreach(BaseItem item in transform.GetComponentsInChildren<BaseItem>()) {
			Destroy(item.gameObject);
		}
		m_queueItems.Clear();

		// Also cancels the delayed TurnQueueFirtsItemAppeared call, because that call is
		// registered on this gameObject.
		LeanTween.cancel(gameObject);

		m_fsm.Start(m_startState, gameObject);
	}

    #endregion

	public bool IsIdle() {
		// The string must match the state name given in Start.
		return "Idle".Equals(m_fsm.CurrentStateName);
	}

	public bool IsPointInActiveItemArea(Vector3 point) {
		// Slot 0 is computed for the current piece count, so the area moves when the row shifts
		// for more than four pieces.
		Vector3 activeItemCenter = transform.TransformPoint(GetItemLocalPosition(transform.right, 0, m_queueItems.Count));
		// point is a copy, so flattening its z here does not change the caller's vector. The test
		// compares squared distances, so no square root is needed.
		activeItemCenter.z = point.z = 0;
		return (activeItemCenter - point).sqrMagnitude <= m_returnAreaRadius * m_returnAreaRadius;
	}

    #region firm queue move cancel

	void NextMoveExit(FSM.State state) {
		if(m_activeItemMove != null) {
			m_activeItemMove.cancel();
		}
		m_activeItemMove = null;
	}

	/// <summary>
	/// Runs after a drop, once DequeItem has already removed the old front piece. It lays out the
	/// remaining pieces and activates the new front.
	/// </summary>
	void NextMoveEnter(FSM.State state) {
		if(m_queueItems.Count > 0) {
			// Rows longer than three pieces switch to the tighter spacing in GetItemLocalPosition.
			m_compressedPositions = m_queueItems.Count > 3;

			if (!m_chainEffect) {
				for (int i = 0; i < m_queueItems.Count; i++) {
					Vector3 localTransform = GetItemLocalPosition(transform.right, i, m_queueItems.Count);
					// Slot 0 is offset by Vector3.back so the active piece sits one unit nearer in
					// local z than the others.
					LeanTween.moveLocal(m_queueItems[i], localTransform + (i == 0 ? Vector3.back : Vector3.zero), m_activateTime)
							.setEase(LeanTweenType.easeOutCubic);
				}
			}

            // This is the new front of the list, not a removed piece.
            GameObject poppedItem = m_queueItems[0];

			poppedItem.transform.localPosition += Vector3.back;
            AddActiveItemDecoration(poppedItem);

            poppedItem.GetComponent<BaseItem>().ProcessEvent(Events.FirstItemInQueue);

			if (m_chainEffect) m_chainEffect.MoveNext();
		}

		// Sent even when the queue is empty, so the machine always leaves NextMove for Idle.
		state.fsm.ProcessEvent(Events.AnimationComplete);
	}

	#endregion firm queue move cancel

	void UpdateItemPositions() {
		for (int i = 0; i < m_queueItems.Count; i++) {
			Vector3 localTransform = GetItemLocalPosition(transform.right, i, m_queueItems.Count);
			// Existing tweens are cancelled first so an earlier move does not fight the new
			// target.
			LeanTween.cancel(m_queueItems[i]);
			LeanTween.moveLocal(m_queueItems[i], localTransform + (i == 0 ? Vector3.back : Vector3.zero), m_activateTime)
                        .setEase(LeanTweenType.easeOutCubic);
		}
	}
    #region creat item in turn queue

	int[] GetCalculatedTurn() {
		return null;
	}

	void StartTurnEnter(FSM.State state) {
        TurnDroppedItemsCount = 0;

		// When not null, the array holds a color and symbol pair for each slot: index i*2 is the
		// color and index i*2+1 is the symbol.
		int[] calculatedTurn = GetCalculatedTurn();

		for (int i = 0; i < m_length; i++) {
			Vector3 finishTransform = transform.position + GetItemLocalPosition(transform.right, i, m_length);
			// The piece is created at its own offset from m_startTransform, but the flight path
			// below begins at m_startTransform itself.
			Vector3 startTransform = m_startTransform.position + GetItemLocalPosition(m_startTransform.right, i, m_length);
			GameObject item = null;
			if(calculatedTurn != null) {
				int forceColor = calculatedTurn[i*2];
				int forceSymbol = calculatedTurn[i*2+1];
				item = CreateNewItem(startTransform, forceColor, forceSymbol);
			} else {
				item = CreateNewItem(startTransform);
			}

			Vector3 startV3 = m_startTransform.transform.position;
			Vector3 endV3 = finishTransform - startV3;

			// The offsets bend the path using half of each axis of the travel. For a travel of (4,
			// -2, 0), offsetDown is (0, -1, 0) and offsetSide is (-2, 0, 0).
			Vector3 offsetDown = Vector3.down * Mathf.Abs(endV3.y * 0.5f);
			Vector3 offsetSide = Vector3.left * Mathf.Abs(endV3.x * 0.5f);

			// The four points form the curved path that the tween follows from the spawn point to
			// the slot.
			Vector3[] appearAnimVectors = new Vector3[]{
				startV3,
			    finishTransform + offsetSide,
				startV3 + offsetDown,
				finishTransform
            };

			if (m_appearTweenTime > 0) {
				// Pieces start one after another. For example, with a delay of 0.1, the third
				// piece (i = 2) waits 0.2 seconds.
				float delay = i * m_appearItemDelay;
				
				LTDescr moveTween = LeanTween.move(item, appearAnimVectors, m_appearTweenTime)
                        .setEase(m_appearTweenType)
                        .setDelay(delay);

				Fabric.EventManager.Instance.PostEvent("Play/Game/Item/AppearInQueue", Fabric.EventAction.PlaySound);
                
                // All tweens have the same duration and the last one starts last, so its
                // completion marks the whole row as arrived and moves the machine to Idle.
                if (m_length - 1 == i) {
					moveTween.setOnComplete(() => {
						m_fsm.ProcessEvent(Events.AnimationComplete);
                    });
				}
			} else {
				item.transform.position = finishTransform;
			}

			if(i == 0) {
				AddActiveItemDecoration(item);
			}
			m_queueItems.Add(item);
		}

		if(m_chainEffect) m_chainEffect.AddItems(m_queueItems);

		EventManager.SendSimpleEvent(Events.TurnQueueStartTurn);
		LeanTween.delayedCall(gameObject, m_appearTweenTime * 0.8f, () => {
			EventManager.SendSimpleEvent(Events.TurnQueueFirtsItemAppeared);
		});

		// Without animation no tween completes, so the event is sent directly.
		if(m_appearTweenTime <= 0) {
			m_fsm.ProcessEvent(Events.AnimationComplete);
		}
	}

	/// <summary>
	/// A forceColor or forceSymbol value below zero means random. Forced values apply only when the
	/// predefined queue is not in use.
	/// </summary>
	GameObject CreateNewItem(Vector3 initPos, int forceColor = -1, int forceSymbol = -1) {
		GameObject item = null;
		// Falls back to random SimpleItem pieces when the predefined queue is disabled, empty, or
		// used up.
		if(m_predefinedQueue.enabled && m_predefinedQueue.items.Count > 0 && m_queueIndex < m_predefinedQueue.items.Count) {
			TurnQueueItem predefinedItem = m_predefinedQueue.items[m_queueIndex];

			//make item
			GameObject prefab = PuzzleData.Instance.GetItemPrefab(String.IsNullOrEmpty(predefinedItem.itemDataKey) ? "SimpleItem" : predefinedItem.itemDataKey);
			item = Instantiate(prefab, initPos, Quaternion.identity) as GameObject;
			item.transform.parent = transform;

			// set color and symbol
			int itemColor = predefinedItem.IsColorRandom() ? LevelManager.Instance.GetRandomColor() : predefinedItem.color;
			int itemSymbol = predefinedItem.IsSymbolRandom() ? LevelManager.Instance.GetRandomSymbol() : predefinedItem.symbol;
            LinkableItem linkableItem = item.GetComponent<LinkableItem>();
            linkableItem.SetColorAndSymbol(itemColor, itemSymbol);
			
			// count repeats and go next
			m_queueRepeatCounter++;
			// After the last repeat of an entry, the index advances and skips entries with repeat
			// 0. For entries [A×2, B×0, C×1], the pieces are A, A, C, followed by random pieces.
			if(m_queueRepeatCounter >= predefinedItem.repeat) {
				m_queueRepeatCounter = 0;
				m_queueIndex++;
				
				while(m_queueIndex < m_predefinedQueue.items.Count && m_predefinedQueue.items[m_queueIndex].repeat == 0) {
					m_queueIndex++;
				}
			}
			
		} else {
			GameObject prefab = PuzzleData.Instance.GetItemPrefab("SimpleItem");
			item = Instantiate(prefab, initPos, Quaternion.identity) as GameObject;
			item.transform.parent = transform;
            int itemColor = forceColor >= 0 ? forceColor : LevelManager.Instance.GetRandomColor();
            int itemSymbol = forceSymbol >=0 ? forceSymbol: LevelManager.Instance.GetRandomSymbol();
            LinkableItem linkableItem = item.GetComponent<LinkableItem>();
            linkableItem.SetColorAndSymbol(itemColor, itemSymbol);
		}

		return item;
	}

	#endregion item creation

	void Update () {
		m_fsm.Update();
	}

	/// <summary>
	/// Slot 0 is the origin. Slot 1 lies one first gap along -right, and each later slot adds one
	/// element gap. Every piece beyond four shifts the whole row back by one element gap.
	/// Uncompressed, with gaps of 1 and 2 and three pieces, the slots are 0, -2 and -3 along right.
	/// Compressed, with five pieces, slot 0 is +0.8 and slot 4 is -2.6.
	/// </summary>
	Vector3 GetItemLocalPosition(Vector3 right, int queuePlaceIndex, int count) {
		Vector3 res = Vector3.zero;
		float elementDistance = m_compressedPositions ? m_itemDistance * 0.8f : m_itemDistance;
		float firstDistance = m_compressedPositions ? m_itemDistance : m_firstItemDistance;

		if(queuePlaceIndex > 0) {
			res += (-right * firstDistance);
			queuePlaceIndex--;
		}

		res += -right * (elementDistance * queuePlaceIndex - elementDistance * Mathf.Max(0, count - 4));

		return res;
	}

    #region work with Items in queue

	/// <summary>
	/// Puts a piece back at the front, for example after it was dropped inside the return area. The
	/// chain effect is told only when the 0.5 second move finishes.
	/// </summary>
	public void ReturnItem(GameObject item) {
		item.transform.parent = transform;
		m_queueItems.Insert(0, item);

		LeanTween.moveLocal(item, GetItemLocalPosition(transform.right, 0, m_queueItems.Count) + Vector3.back, 0.5f)
                .setEase(LeanTweenType.easeOutBack)
                .setOnComplete(() => {
					item.GetComponent<BaseItem>().ProcessEvent(Events.FirstItemInQueue);
					if (m_chainEffect) m_chainEffect.ReturnItem(item);
				});
		RemoveDragDecoration(item);
		AddActiveItemDecoration(item);
	}

	/// <summary>
	/// Returns null when the queue is empty or the chain effect does not allow a removal. The
	/// caller must handle null.
	/// </summary>
	public GameObject DequeItem(Vector3 worldPosition) {
		GameObject item = null;
		if(m_chainEffect) {
			if(m_chainEffect.ItemsCanBeRemoved() && m_queueItems.Count > 0) {
				item = m_queueItems[0];
				m_queueItems.RemoveAt(0);

				if(item != null) {
					LeanTween.cancel(item);
				}
				RemoveActiveItemDecoration(item);
			}
		} else if(m_queueItems.Count > 0) {
			item = m_queueItems[0];
			m_queueItems.RemoveAt(0);

			if(item != null) {
				LeanTween.cancel(item);
			}
			RemoveActiveItemDecoration(item);
		}

		if(m_chainEffect && item != null) {
			// The pointer position is flattened to z = 0 before measuring, but the piece position
			// is not.
			float distance = Vector3.Distance(new Vector3(worldPosition.x, worldPosition.y, 0), item.transform.position);
            m_chainEffect.RemoveItem(distance);

            // присваиваем родителем айтема корневой объект очереди,
			// при том, что очередь в элементе все еще привязана к той цепочке, 
			// из которой мы только-что взяли айтем
            item.transform.parent = transform;
            item.transform.localRotation = Quaternion.identity;
            item.transform.localScale = Vector3.one;
		}

		return item;
	}

	#endregion item control

    #region more work with Item a queue

	public void HandleDragItem(GameObject item) {
		// Named after the prefab so that RemoveDragDecoration can find it by name, since Unity
		// adds "(Clone)" to instantiated objects.
		GameObject dragDeco = (GameObject)Instantiate(m_dragItemDeco, item.transform.position + item.transform.forward * 0.1f, Quaternion.identity);
		dragDeco.transform.parent = item.transform;
		dragDeco.name = m_dragItemDeco.name;
		m_fsm.ProcessEvent(Events.DragItem);
	}

	public void HandleDropItem(GameObject item) {
        TurnDroppedItemsCount++;
		// From Idle this moves to NextMove, which rearranges the queue. From NextMove it goes
		// straight back to Idle.
		m_fsm.ProcessEvent(Events.ItemDropped);
		RemoveDragDecoration(item);
	}
	#endregion item handling

	/// <summary>
	/// The decoration is a child of the piece, so it moves with the piece and is destroyed with it.
	/// </summary>
	void AddActiveItemDecoration(GameObject activeItem) {
		GameObject deco = (GameObject)GameObject.Instantiate(m_activeItemDeco, activeItem.transform.position + activeItem.transform.forward * 0.1f, Quaternion.identity);
		deco.transform.parent = activeItem.transform;
		deco.name = m_activeItemDeco.name;
	}

	void RemoveActiveItemDecoration(GameObject item) {
		Transform deco = item.transform.FindChild(m_activeItemDeco.name);
		if(deco) {
			Destroy(deco.gameObject);
		}
	}

	/// <summary>
	/// The decoration is detached before the Stop trigger so it can play out for 0.5 seconds, even
	/// if the piece is reused or destroyed.
	/// </summary>
	void RemoveDragDecoration(GameObject item) {
		Transform deco = item.transform.FindChild(m_dragItemDeco.name);
		if(deco) {
			deco.transform.parent = null;
			deco.GetComponent<Animator>().SetTrigger("Stop");
			Destroy(deco.gameObject, 0.5f);
		}
	}

	/// <summary>
	/// Only Idle has a transition for FillTurnQueue, so the call takes effect from Idle.
	/// </summary>
	public void FillQueue() {
		m_fsm.ProcessEvent(Events.FillTurnQueue);
	}

	LTDescr m_activeItemMove;

	void OnDrawGizmos() {
		Gizmos.color = Color.cyan;
		// Gizmos use the current value of m_compressedPositions, so the drawn slots can differ
		// from the layout at run time.
		for (int i = 0; i < m_length; i++) {
			Gizmos.DrawWireCube(transform.position + GetItemLocalPosition(transform.right, i, m_length), Vector3.one * 0.2f);
		}

		Gizmos.color = Color.green;
		for (int i = 0; i < m_length; i++) {
			Gizmos.DrawWireCube(m_startTransform.position + GetItemLocalPosition(m_startTransform.right, i, m_length), Vector3.one * 0.2f);
		}

		Gizmos.color = Color.yellow;
		if(!Application.isPlaying) {
			Gizmos.DrawWireSphere(transform.position + GetItemLocalPosition(transform.right, 0, m_length), m_returnAreaRadius);
		}
	}


    #region IDictionarySerializable implementation
	/// <summary>
	/// The keys written here must match the ones SetData reads.
	/// </summary>
	public Dictionary<string, object> GetData() {
		Dictionary<string, object> data = new Dictionary<string, object>();
		data.Add("Length", m_length);
		data.Add("PredefinedQueue", m_predefinedQueue);
		return data;
	}

	public string GetDataKey() {
		return GetType().Name;
	}

	public void SetData(Dictionary<string, object> data) {
		m_predefinedQueue = JsonReader.CoerceType<PredefinedTurnQueue>(data["PredefinedQueue"]);
		// Both keys must be present, and "Length" must be stored as a boxed int for this cast to
		// succeed.
		m_length = (int)data["Length"];
	}
    #endregion

	/// <summary>
	/// Sends each piece the ItemDestroy event and empties the list, so IsEmpty becomes true.
	/// </summary>
	public void BurnItemsInQueue() {
		for(int i = 0; i < m_queueItems.Count; i++) {
			m_queueItems[i].GetComponent<BaseItem>().ProcessEvent(Events.ItemDestroy);
		}
		m_queueItems.Clear();
        if(m_chainEffect) m_chainEffect.BreakLinks();
	}

	#region booster is on

	/// <summary>
	/// The queue must not be empty, because index 0 is read. Compression is decided before the
	/// booster is inserted, so the tighter spacing applies once there are four or more pieces.
	/// </summary>
	public void AddBoosterItem(GameObject boosterObject) {
		m_compressedPositions = m_queueItems.Count > 2;

		GameObject baseItem = m_queueItems[0];
		RemoveActiveItemDecoration(baseItem);
		// The previous front piece loses its active state, since the booster becomes the piece
		// taken next.
		baseItem.GetComponent<BaseItem>().ProcessEvent(Events.CancelFirstItemInQueue);

		m_queueItems.Insert(0, boosterObject);
		boosterObject.transform.parent = transform;
		// The booster is placed at slot 0 immediately, without a tween or the Vector3.back offset
		// used by other moves.
		boosterObject.transform.localPosition = GetItemLocalPosition(transform.right, 0, m_queueItems.Count);
		AddActiveItemDecoration(boosterObject);

		if (m_chainEffect) {
			m_chainEffect.PrepareAddExtraItem();
            m_chainEffect.AddExtraItem(boosterObject);
        } else {
			UpdateItemPositions();
		}

		boosterObject.GetComponent<BaseItem>().ProcessEvent(Events.BoosterAddedToTurnQueue);

		Fabric.EventManager.Instance.PostEvent("Play/Game/Item/Prismatic/PreSparkSpawn");
	}
	#endregion
}
