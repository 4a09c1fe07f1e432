using UnityEngine;

public class BurnItemsGroupEvent {
	public int		groupScore;
}

public class StateItemDrop : StateBehaviour
{
	//------------------------------------------------------------------------
	// Inputs
	//------------------------------------------------------------------------
	public GameObject m_item;

	/// <summary>
	/// Tween type. It's a tween action applied to the animated object.
	/// </summary>
	public LeanTweenType m_tweenType = LeanTweenType.easeOutElastic;
	/// <summary>
	/// Tween time. Specifies for how long the animated object will translate from position A to position B.
	/// </summary>
	public float m_tweenTime = 0.8f;

	/// <summary>
	/// Moves the item to its cell center; completing the tween advances the FSM.
	/// </summary>
	public override void OnEnter (FSM.State state)
	{
		BaseItem item = m_item.GetComponent<BaseItem>();
		GridCell cell = item.Cell;
		LTDescr tween = LeanTween.move(m_item, LevelManager.Instance.Grid.GetCellCenter(cell.Column, cell.Row), m_tweenTime);
		// Set tween type
		tween.tweenType = m_tweenType;
		// Set tween callback
		tween.onComplete = ()=>{
			State.fsm.ProcessEvent(Events.AnimationComplete);
		};

		// The drop sound plays at 28% of the tween, 0.224 s with the default 0.8 s.
		LeanTween.delayedCall(m_tweenTime * 0.28f, () => {
			PuzzleData.ResolveAndPlayDropSound(item);
		});
	}
}
