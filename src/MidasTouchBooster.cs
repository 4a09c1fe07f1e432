/*
 * Runs a column booster. UseBooster puts the booster on the level's wait list and starts a
 * coroutine. The coroutine waits for a tap on a column that is not full, then sends
 * Events.MidasTouchItem to each cell of that column from the top row down, with particles and a
 * sound on non-empty cells. After all items go idle, it sends Events.FallItem from the bottom up,
 * using per-column fall delays. A cached per-column full flag decides which taps are accepted; it
 * is rebuilt on Start, on each player move, on level reset and at the end of the coroutine. A
 * level reset stops the coroutine and takes the booster off the wait list.
 */
using UnityEngine;
using System;
using System.Collections;

/// <summary>
/// Upgrades X photon balls into golden balls for the selected column.
/// As soon as the column is full from bottom to top, this booster does not appear.
/// </summary>
public class MidasTouchBooster : BoosterBase
{
	#region Fields

	[SerializeField]
	private GameObject m_particlesPrefab;

	private int m_curColumn;
	private LevelGrid m_grid;
	/// <summary>
	/// One flag per grid column, reallocated whenever its length differs from the grid width.
	/// </summary>
	private bool[] m_isColumnsFull;

	#endregion

	#region MonoBehaviour Methods

	private void Awake()
	{
		m_grid = LevelManager.Instance.Grid;

		EventManager.Connect(Events.LevelPlayerMove, OnPlayerMove);
		EventManager.Connect(Events.LevelReset, OnLevelReset);
	}

	private void Start()
	{
		UpdateIsColumnsFull();
	}

	private void OnDestroy()
	{
		EventManager.Disconnect(Events.LevelReset, OnLevelReset);
		EventManager.Disconnect(Events.LevelPlayerMove, OnPlayerMove);
	}

	#endregion

	#region Methods

	private void OnLevelReset()
	{
		StopAllCoroutines();
		LevelManager.Instance.RemoveFromWaitList(this);

		UpdateIsColumnsFull();
	}

	private void UpdateIsColumnsFull()
	{
		if (null == m_isColumnsFull || m_isColumnsFull.Length != m_grid.Width) {
			m_isColumnsFull = new bool[m_grid.Width];
		}

		for (int c = 0; c < m_grid.Width; c++) {
			bool columnHasItem = LevelManager.Instance.m_hatchery.HasItemAtColumn(c);
			int topOpenRow = m_grid.GetTopOpenRow(c);
			// A column counts as full only when it has no open row at the top, the hatchery holds
			// an item for it and no open cell remains below the grid height; if any one of these
			// fails, the flag is false.
			m_isColumnsFull[c] = topOpenRow < 0 && columnHasItem &&
				!m_grid.HasOpenCellsBelow(c, m_grid.Height);
		}
	}

	private void OnPlayerMove()
	{
		UpdateIsColumnsFull();
	}

	public void SetCurrentColumn(int column)
	{
		m_curColumn = column;
	}

	public bool IsColumnFull(int column)
	{
		// Columns outside the array read as not full instead of throwing.
		return (column >= 0 && column < m_isColumnsFull.Length) ? m_isColumnsFull[column] : false;
	}

	public override bool CanUseBooster()
	{
		TurnQueue tq = LevelManager.Instance.TurnQueue;
		// Usable only in the PlayerMove state, with at least one queued item and the booster
		// allowed by the game.
		return (LevelManager.Instance.CurrentStateName.Equals("PlayerMove")
			&& tq.Items.Count > 0
			&& GameManager.Instance.IsBoosterAllowed(PuzzleData.BoosterId.MidasTouch));
	}

	public override bool IsBoosterAllowedForLevel()
	{
		return GameManager.Instance.IsBoosterAllowed(PuzzleData.BoosterId.MidasTouch);
	}

	public override void UseBooster()
	{
		// m_curColumn starts at 0, so this passes unless a negative column was set; the column
		// actually used is chosen later, by the tap in Complete.
		if (m_curColumn >= 0) {
			LevelManager.Instance.AddToWaitList(this);
			StartCoroutine(Complete());
			Fabric.EventManager.Instance.PostEvent("Play/Game/Item/MidasTouch/Use");
		}
	}

	/// <summary>
	/// The column of the cell the player taps, as GoldenHammerBooster takes its cell; a tap outside
	/// the grid or on a full column picks none.
	/// </summary>
	private bool PickColumn()
	{
		Vector3 pos = LevelCameras.MainCamera.ScreenToWorldPoint(Input.mousePosition);
		int column = (int)(pos.x / m_grid.CellSize);
		// A tap counts only on mouse-button release inside the grid bounds; the column is the
		// world x divided by the cell size, truncated toward zero.
		if (Input.GetMouseButtonUp(0) && m_grid.GetBounds().Contains(pos) && !IsColumnFull(column)) {
			SetCurrentColumn(column);
			return true;
		}
		return false;
	}

	private IEnumerator Complete()
	{
		while (!PickColumn()) {
			yield return null;
		}

		LevelGrid grid = LevelManager.Instance.Grid;
		// Walks from the top row down, one row every 0.1 seconds, so a column of 8 rows takes 0.8
		// seconds.
		for (int row = grid.Height - 1; row >= 0; row--) {
			GridCell cell = grid[m_curColumn, row];
			cell.SendEventToItems(Events.MidasTouchItem);

			if (cell.GetCellItem<EmptyCellItem>() == null) {
				GameObject ps = CFX_SpawnSystem.GetNextObject(m_particlesPrefab, true);
				ps.transform.position = grid.GetCellCenter(m_curColumn, row) - Vector3.forward * 2.0f;
				ps.particleSystem.Play(true);

				Fabric.EventManager.Instance.PostEvent("Play/Game/Item/MidasTouch/ItemDestroyed");
			}
			yield return new WaitForSeconds(0.1f);
		}

		// Falling starts only after every item has settled from the Midas event.
		while (!LevelManager.Instance.IsAllItemsIdle()) {
			yield return null;
		}

		LevelManager.Instance.SetFallItemDelays(m_curColumn);

		// Fall events go to the bottom row first.
		for (int row = 0; row < grid.Height; row++) {
			grid[m_curColumn, row].SendEventToItems(Events.FallItem);
		}

		while (!LevelManager.Instance.IsAllItemsIdle()) {
			yield return null;
		}

		// The level stays waiting until the falls have settled, not just until the Midas pass
		// ends.
		LevelManager.Instance.RemoveFromWaitList(this);

		UpdateIsColumnsFull();
	}

	#endregion
}
