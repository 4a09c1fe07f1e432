using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A linked group that reaches from one edge of the grid to the opposite one (left to right, or
/// bottom to top) scores LevelManager.EdgeToEdgeScore once and shows its own pop-up.
/// </summary>
[RequireComponent(typeof(ModifiedItemGroupsProcessor))]
public class EdgeToEdgeBonus : MonoBehaviour
{
	[Tooltip("Pooled in CFX_SpawnSystem; played with its Animation at the group's middle")]
	[SerializeField] private GameObject m_bonusAnimation;

	private List<LinkableItem> m_group = new List<LinkableItem>();
	// Items of groups already paid; a group that grows over several frames is paid once. Cleared
	// after each burn, since burned groups are gone.
	private HashSet<LinkableItem> m_paidItems = new HashSet<LinkableItem>();

	/// <summary>
	/// True from the group's OnGroup until the next group: set before OnDroppedItemInGroup, so the
	/// stroke number stays hidden for a bonus group.
	/// </summary>
	public bool NeedShowAnimation { get; private set; }

	private void Start()
	{
		ModifiedItemGroupsProcessor processor = GetComponent<ModifiedItemGroupsProcessor>();
		processor.OnBeforeProcessing += ResetGroup;
		processor.OnItemInGroup += OnItemInGroup;
		processor.OnGroup += OnGroup;
		processor.OnAfterProcessing += ResetGroup;

		EventManager.Connect(Events.LevelAfterBurnItems, ClearPaidItems);
		EventManager.Connect(Events.LevelReset, ClearPaidItems);
	}

	private void OnDestroy()
	{
		EventManager.Disconnect(Events.LevelAfterBurnItems, ClearPaidItems);
		EventManager.Disconnect(Events.LevelReset, ClearPaidItems);
	}

	private void ResetGroup()
	{
		m_group.Clear();
		NeedShowAnimation = false;
	}

	private void OnItemInGroup(LinkableItem item)
	{
		m_group.Add(item);
	}

	private void OnGroup(int groupLength)
	{
		NeedShowAnimation = false;
		if (SpansGrid() && !m_group.Exists(m_paidItems.Contains))
		{
			m_paidItems.UnionWith(m_group);
			LevelManager.Instance.AddBonusScore(LevelManager.Instance.EdgeToEdgeScore);

			if (m_bonusAnimation != null)
			{
				NeedShowAnimation = true;
				ShowAnimation();
			}
		}
		m_group.Clear();
	}

	private bool SpansGrid()
	{
		LevelGrid grid = LevelManager.Instance.Grid;
		int minColumn = grid.Width, maxColumn = -1, minRow = grid.Height, maxRow = -1;
		for (int i = 0; i < m_group.Count; i++)
		{
			GridCell cell = m_group[i].Cell;
			minColumn = Mathf.Min(minColumn, cell.Column);
			maxColumn = Mathf.Max(maxColumn, cell.Column);
			minRow = Mathf.Min(minRow, cell.Row);
			maxRow = Mathf.Max(maxRow, cell.Row);
		}
		return (minColumn == 0 && maxColumn == grid.Width - 1) || (minRow == 0 && maxRow == grid.Height - 1);
	}

	private void ShowAnimation()
	{
		Vector3 middle = Vector3.zero;
		for (int i = 0; i < m_group.Count; i++)
		{
			middle += m_group[i].Cell.transform.position;
		}
		middle /= m_group.Count;

		GameObject go = CFX_SpawnSystem.GetNextObject(m_bonusAnimation, true);
		go.transform.position = middle;
		go.transform.rotation = Quaternion.identity;
		go.GetComponent<Animation>().Play(PlayMode.StopAll);
	}

	private void ClearPaidItems()
	{
		m_paidItems.Clear();
	}
}
