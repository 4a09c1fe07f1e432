/*
 * Gives other code one place to operate a ChainIngame: it forwards initialisation, scrolling, item
 * placement, removal, return and movement to the chain. It adds two gates of its own.
 * m_objectRemoved lets only one item out at a time until ItemReturnedToChain, ChainMoved or
 * AddItems clears it. m_itemsCanBeRemoved stays false for half a second after each AddItems call.
 * Random filling draws from the m_testObjs prefab array.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ChainIngameManager : MonoBehaviour {

    [SerializeField] private ChainIngame m_chain;
    [SerializeField] private GameObject[] m_testObjs;
    [SerializeField] private List<GameObject> m_items;
    [SerializeField] private Transform m_chainMainPart;
    [SerializeField] private Transform m_chainSmallPart;
    [SerializeField] private LevelGrid m_levelGrid;

    /// <summary>
    /// Last item handed out by RemoveItem; the parameterless ReturnItem sends this one back.
    /// </summary>
    private GameObject m_removedItem;
    /// <summary>
    /// Set by a successful RemoveItem and cleared by ItemReturnedToChain, ChainMoved or AddItems.
    /// </summary>
    private bool m_objectRemoved;
    private bool m_itemsCanBeRemoved;

	void Start () {
        InitChain();
    }
    void OnDestroy()
    {
        // Unhooks InitChain from the level reset event so a destroyed manager is not called on
        // reset.
        EventManager.Disconnect(Events.LevelReset, InitChain);
    }


	void Update () {
	
	}

    void SetupComponents()
    {
        // Fits the chain's world position and scale to the grid width; widths 4 to 7 have their
        // own layouts and any other width takes the final branch. With no grid assigned nothing
        // changes.
        if (m_levelGrid)
        {
            if (m_levelGrid.Width == 4)
            {
                transform.position = new Vector3(2.17f, 6.5f, 0);
                transform.localScale = new Vector3(0.8f, 0.8f, 0.8f);
            }
            else if(m_levelGrid.Width == 5)
            {
                transform.position = new Vector3(2.725f, 8, 0);
                transform.localScale = new Vector3(0.9f, 0.9f, 0.9f);
                if(m_chainSmallPart)
                {
                    m_chainSmallPart.localPosition = new Vector3(-3.05f, 0.88f, 0);
                }
            }
            else if (m_levelGrid.Width == 6)
            {
                transform.position = new Vector3(3.27f, 9.75f, 0);
                transform.localScale = new Vector3(1.1f, 1.1f, 1.1f);
                if (m_chainSmallPart)
                {
                    m_chainSmallPart.localPosition = new Vector3(-3.05f, 0.88f, 0);
                }
            }
            else if (m_levelGrid.Width == 7)
            {
                transform.position = new Vector3(3.78f, 11.25f, 0);
                transform.localScale = new Vector3(1.2f, 1.2f, 1.2f);
                if (m_chainSmallPart)
                {
                    m_chainSmallPart.localPosition = new Vector3(-3.05f, 1.1f, 0);
                }
            }
            else
            {
                transform.position = new Vector3(2.725f, 8.21f, 0);
                transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
                if (m_chainSmallPart)
                {
                    m_chainSmallPart.localPosition = new Vector3(-3.05f, 0.88f, 0);
                }
            }
        }
        else
        {
        }
    }

    public void ResetChainPivots()
    {
        m_chain.ResetItems();
    }

    public void ResetChainPositionTargetJoints()
    {
        m_chain.ResetChainItemPivotPositionTargets();
    }

    public void InitChain()
    {
        // Order matters: joints are set up before the chain is moved, and scrolling starts last.
        m_chain.InitJoints();
        m_chain.MoveChain();
        ScrollChain();
    }

    public void ScrollChain()
    {
        m_chain.ScrollChain();
    }

    public void ResetAndFill()
    {
        // Clears the pivots, rebuilds them, then fills slots 0 to 2 with random test prefabs.
        ResetChainPivots();
        InitItemPivots();
        AddAllItemsByRandom();
    }

    public void InitItemPivots()
    {
        m_chain.InitItemPivots();
    }

    public void BreakLinks()
    {
        m_chain.BreakLinks();
    }

    public void AddItems(List<GameObject> items)
    {
        // Closes the removal window, and the coroutine reopens it 0.5 s later; a call at t = 3.0 s
        // lets ItemsCanBeRemoved return true from about t = 3.5 s.
        m_itemsCanBeRemoved = false;
        StartCoroutine(WaitForItemRemoval());
        // A new set of items resets the single-removal gate, so an item taken out earlier no
        // longer blocks RemoveItem.
        m_objectRemoved = false;
        ResetChainPositionTargetJoints();

        ResetChainPivots();
        InitItemPivots();
        // Item i goes into slot i, following list order.
        for (int i = 0; i < items.Count; i++)
            m_chain.AddItemToChain(i, items[i]);

        ScrollChain();
    }
    IEnumerator WaitForItemRemoval()
    {
        yield return new WaitForSeconds(0.5f);
        m_itemsCanBeRemoved = true;
    }

    public void PrepareAddExtraItem()
    {
        m_chain.PrepareAddExtraItemToChain();
    }

    public void AddExtraItem(GameObject extraItem)
    {
        m_chain.AddExtraItemToChain(extraItem, this);
    }

    public GameObject RemoveItem(float wobbleValue = 0.0f)
    {
        // Returns null without touching the chain while an item is already out. Otherwise it takes
        // the chain's item, remembers it and wobbles the chain by wobbleValue, which is 0 by
        // default.
        if (!m_objectRemoved)
        {
            m_objectRemoved = true;
            m_removedItem = m_chain.RemoveItem();
            WobbleChain(wobbleValue);
            return m_removedItem;
        }
        return null;
    }

    public void ReturnItem()
    {
        // Does nothing until RemoveItem has produced an item.
        if (m_removedItem != null)
        {
            m_chain.ReturnItem(m_removedItem, this);
        }
    }



    public void ReturnItem(GameObject returnableItem)
    {
        if (returnableItem != null)
        {
            m_chain.ReturnItem(returnableItem, this);
        }
        else
        {
        }
    }

    public void ItemReturnedToChain()
    {
        // Reopens removal once a returned item is back on the chain.
        m_objectRemoved = false;
    }

    public void ChainMoved()
    {
        m_objectRemoved = false;
    }

    public void MoveNext()
    {
        m_chain.MoveNext(this);
    }

    public void AddExtraItemByRandom()
    {
        // The int Range(0, Length) excludes its upper bound, so any prefab index from 0 to
        // Length-1 can be picked.
        m_chain.AddExtraItemToChain(Instantiate(m_testObjs[UnityEngine.Random.Range(0, m_testObjs.Length)]) as GameObject);
    }

    public void AddAllItemsByRandom()
    {
        // Fills exactly slots 0, 1 and 2, each with its own randomly chosen prefab instance.
        m_chain.AddItemToChain(0, Instantiate(m_testObjs[UnityEngine.Random.Range(0, m_testObjs.Length)]) as GameObject);
        m_chain.AddItemToChain(1, Instantiate(m_testObjs[UnityEngine.Random.Range(0, m_testObjs.Length)]) as GameObject);
        m_chain.AddItemToChain(2, Instantiate(m_testObjs[UnityEngine.Random.Range(0, m_testObjs.Length)]) as GameObject);
    }

    void AddFirstItem()
    {
        m_chain.AddItemToChain(0, Instantiate(m_testObjs[UnityEngine.Random.Range(0, m_testObjs.Length)]) as GameObject);
    }

    void AddSecondItem()
    {
        m_chain.AddItemToChain(1, Instantiate(m_testObjs[UnityEngine.Random.Range(0, m_testObjs.Length)]) as GameObject);
    }

    void AddThirdItem()
    {
        m_chain.AddItemToChain(2, Instantiate(m_testObjs[UnityEngine.Random.Range(0, m_testObjs.Length)]) as GameObject);
    }

    public void AddItemToIndex(int index, GameObject item)
    {
        m_chain.AddItemToChain(index, item);
    }

    void MoveLeft()
    {
        m_chain.MoveItemsLeft();
    }

    void MoveRight()
    {
        m_chain.MoveItemsRight();
    }

    public void WobbleChain(float wobbleValue = 0.0f)
    {
        // RemoveItem wobbles the chain through this call, passing its own wobbleValue.
        m_chain.Move(wobbleValue);
    }

    public bool IsChainReady()
    {
        return m_chain.ChainReady();
    }

    public bool ItemsCanBeRemoved()
    {
        return m_itemsCanBeRemoved;
    }
}
