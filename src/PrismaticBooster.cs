/*
 * Offers a booster that instantiates the booster item prefab and adds it to the turn queue. It is
 * available only while the grid holds neither a MirrorItem nor a TreasureboxItem.
 */
using UnityEngine;
using System;

/// <summary>
/// Adds the prismatic booster item to the turn queue
/// </summary>
public class PrismaticBooster : BoosterBase
{
	private bool m_hasRequiredItems = false;

	#region MonoBehaviour Methods

	private void Start()
	{
		EventManager.Connect(Events.LevelPlayerMove, OnPlayerMove);
	}

	private void OnDestroy()
	{
		EventManager.Disconnect(Events.LevelPlayerMove, OnPlayerMove);
	}

	#endregion

	#region Methods

	private void OnPlayerMove()
	{
		UpdateHasRequiredItems();
	}

	private void UpdateHasRequiredItems()
	{
		bool hasMirrors = LevelManager.Instance.Grid.GetComponentInChildren<MirrorItem>();
		bool hasTreasureBox = LevelManager.Instance.Grid.GetComponentInChildren<TreasureboxItem>();
		// True only when neither item type was found among the grid's children; refreshed on each
		// player move and on each IsBoosterAllowedForLevel call.
		m_hasRequiredItems = !(hasMirrors || hasTreasureBox);
	}

	public override bool CanUseBooster()
	{
		TurnQueue tq = LevelManager.Instance.TurnQueue;

		// Also refused while the item at the front of the queue is itself a booster.
		return (LevelManager.Instance.CurrentStateName.Equals("PlayerMove") && tq.Items.Count > 0 && m_hasRequiredItems
			&& !tq.Items[0].GetComponent<BaseItem>().IsBooster
			&& GameManager.Instance.IsBoosterAllowed(PuzzleData.BoosterId.Prismatic));
	}

	public override bool IsBoosterAllowedForLevel()
	{
		UpdateHasRequiredItems();

		return GameManager.Instance.IsBoosterAllowed(PuzzleData.BoosterId.Prismatic)
			&& m_hasRequiredItems;
	}

	public override void UseBooster()
	{
		GameObject prefab = PuzzleData.Instance.GetItemPrefab(BoosterId);
		// The new instance goes straight into the queue; the prefab is looked up by this booster's
		// id.
		LevelManager.Instance.TurnQueue.AddBoosterItem((GameObject)Instantiate(prefab));
	}

	#endregion
}
