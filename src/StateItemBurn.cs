/*
 * Runs an item burn as an FSM state. OnEnter records whether the item has color links and symbol
 * links, hides the link objects of those kinds, sends StarbarScaleUp and raises AnimationComplete
 * one frame later. An item with no links raises AnimationComplete at once. OnExit then destroys
 * the burned color and symbol parts, and destroys the whole item once it has neither left.
 */
using UnityEngine;
using System.Collections;

public class StateItemBurn : StateBehaviour
{
	//------------------------------------------------------------------------
	// Inputs
	//------------------------------------------------------------------------
	public GameObject m_item;

	//------------------------------------------------------------------------
	// Private fields
	//------------------------------------------------------------------------
	private bool m_isColorBurned = false;
	private bool m_isSymbolBurned = false;

	private void OnDestroy()
	{
		LeanTween.cancel(gameObject);
	}

	public override void OnEnter (FSM.State state)
	{
		LinkableItem item = m_item.GetComponent<LinkableItem>();
		m_isSymbolBurned = item.HasSymbolLinks();
		m_isColorBurned = item.HasColorLinks();

		if(m_isSymbolBurned || m_isColorBurned){
			if(item != null){
				HideLinks();
				StartCoroutine(RunNextFrame( ()=>{
					// Raised one frame later, so the state change does not run from inside
					// OnEnter.
					State.fsm.ProcessEvent(Events.AnimationComplete);
				}));
			}
			EventManager.SendSimpleEvent(Events.StarbarScaleUp);
		}
		else{
			State.fsm.ProcessEvent(Events.AnimationComplete);
		}
	}

	private void HideLinks()
	{
		LinkableItem item = m_item.GetComponent<LinkableItem>();
		if (m_isSymbolBurned) {
			// Only the Right, UpRight, Up and UpLeft link objects are hidden for each burned kind.
			if(item.RightSymbolLink != null)item.RightSymbolLink.SetActive(false);
			if(item.UpRightSymbolLink != null)item.UpRightSymbolLink.SetActive(false);
			if(item.UpSymbolLink != null)item.UpSymbolLink.SetActive(false);
			if(item.UpLeftSymbolLink != null)item.UpLeftSymbolLink.SetActive(false);
		}
		if (m_isColorBurned) {
			if(item.RightColorLink != null)item.RightColorLink.SetActive(false);
			if(item.UpRightColorLink != null)item.UpRightColorLink.SetActive(false);
			if(item.UpColorLink != null)item.UpColorLink.SetActive(false);
			if(item.UpLeftColorLink != null)item.UpLeftColorLink.SetActive(false);
		}
	}

	public override void OnExit (FSM.State state)
	{
		DestroyItem();
	}

	private IEnumerator RunNextFrame(System.Action action)
	{
		yield return null;
		if (action != null) action();
	}

	private void DestroyItem()
	{
		if (m_item) {
			LinkableItem item = m_item.GetComponent<LinkableItem>();
			// Only the parts flagged in OnEnter are destroyed.
			if (m_isColorBurned) item.DestroyColor();
			if (m_isSymbolBurned) item.DestroySymbol();
			if(!item.HasColor && !item.HasSymbol) {
				// m_item is cleared so that a later DestroyItem skips the destroyed object.
				Destroy(m_item);
				m_item = null;
			}
		}
	}
}
