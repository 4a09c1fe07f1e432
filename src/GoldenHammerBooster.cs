/*
 * Lets the player strike one grid cell that holds a mirror or an uncollected treasure box.
 * UseBooster activates it, which adds it to LevelManager's wait list and shows the grid and cell
 * highlights. From then on, Update reads the pointer each frame until a hit or a cancel
 * deactivates it. When input is limited to a rect with positive area, the hit happens on press.
 * Otherwise it happens on release over the grid, and a release anywhere else cancels.
 */
using UnityEngine;
using Fabric;

public class GoldenHammerBooster : BoosterBase {
	[SerializeField]
	private GridHighlight	m_gridHighlight;

	[SerializeField]
	private GameObject		m_cursor;

	[SerializeField]
	private GameObject		m_cellHighlightPrefab;

	[SerializeField]
	private Transform		m_cellHighlightRoot;

	[SerializeField]
	private ParticleSystem	m_hitParticles;
	
	private bool			m_isActivated;
	private LevelGrid		m_grid;

	/// <summary>
	/// True when the grid has any MirrorItem or TreasureboxItem child, collected or not. It is
	/// refreshed on every LevelPlayerMove event and in IsBoosterAllowedForLevel.
	/// </summary>
	private bool			m_hasRequiredItems;

	private void Start() {
		m_grid = LevelManager.Instance.Grid;

		EventManager.Connect(Events.LevelPlayerMove, OnPlayerMove);
	}

	private void OnDestroy() {
		EventManager.Disconnect(Events.LevelPlayerMove, OnPlayerMove);
	}

	private void OnPlayerMove() {
		UpdateHasRequiredItems();
	}

	private void UpdateHasRequiredItems() {
		bool hasMirror = LevelManager.Instance.Grid.GetComponentInChildren<MirrorItem>() != null;
		bool hasTreasurebox = LevelManager.Instance.Grid.GetComponentInChildren<TreasureboxItem>() != null;

		m_hasRequiredItems = (hasMirror || hasTreasurebox);
	}

	private void Update() {
		if(m_isActivated) {
			//--------------------
			// Mouse/Touch Input
			//--------------------
			bool isInputDown = Input.GetMouseButtonDown(0);
			bool isInputPressed = Input.GetMouseButton(0);
			bool isInputUp = Input.GetMouseButtonUp(0);
			Vector3 mousePos = Input.mousePosition;
			
			if(isInputDown) {
				//--------------------------
				// Manage Cursor Object
				//--------------------------
				m_cursor.SetActive(true);

				Vector3 cursorPos = LevelCameras.MainCamera.ScreenToWorldPoint(mousePos);
				cursorPos.z = -3;
				m_cursor.transform.position = cursorPos;

				Rect inputRect = LevelManager.Instance.GetAllowedInputRect();
				Vector3 pos = LevelCameras.MainCamera.ScreenToWorldPoint(mousePos);

				// The press path acts only when the allowed rect has positive area and contains
				// the pointer. Column and row come from the world position divided by cell size
				// and truncated, so with cell size 0.8 an x of 2.0 gives column 2.
				if(inputRect.width * inputRect.height > 0 && inputRect.Contains(pos)) {
					int column = (int)(pos.x / m_grid.CellSize);
					int row = (int)(pos.y / m_grid.CellSize);

					GridCell cell = m_grid[column, row];
					if(CanUseBoosterInCell(cell)) {
						// Hit items
						cell.SendEventToItems(Events.GoldenHammerHitItem);

						// Display particles
						if(m_hitParticles) {
							m_hitParticles.transform.position = cell.transform.position;
							m_hitParticles.gameObject.SetActive(true);
							m_hitParticles.Play();

							Fabric.EventManager.Instance.PostEvent("Play/Game/Item/GoldenHammer/Use", Fabric.EventAction.PlaySound);
						}
					}

					// End and Cancel booster
					SetBoosterActivated(false);
					
					m_cursor.SetActive(false);
				}
			}
			
			// While the pointer is held, the cursor follows it.
			if(isInputPressed) {
				// Manage Cursor Object
				Vector3 cursorPos = LevelCameras.MainCamera.ScreenToWorldPoint(mousePos);
				cursorPos.z = -3;
				m_cursor.transform.position = cursorPos;
			}
			
			if(isInputUp) {
				//--------------------------
				// Manage Cursor Object
				//--------------------------
				m_cursor.SetActive(false);
				
				Vector3 pos = LevelCameras.MainCamera.ScreenToWorldPoint(mousePos);
				Rect inputRect = LevelManager.Instance.GetAllowedInputRect();

				// Release is handled only when no restricted rect is in force. With a rect, a
				// release does nothing and the booster stays active.
				if(inputRect.width * inputRect.height <= 0) {
					Rect bounds = m_grid.GetBounds();
					
					if(bounds.Contains(pos)) {
						int column = (int)(pos.x / m_grid.CellSize);
						int row = (int)(pos.y / m_grid.CellSize);

						GridCell cell = m_grid[column, row];
						if(CanUseBoosterInCell(cell)) {
							// Hit items
							cell.SendEventToItems(Events.GoldenHammerHitItem);

							// Display particles
							if(m_hitParticles) {
								m_hitParticles.transform.position = cell.transform.position;
								m_hitParticles.gameObject.SetActive(true);
								m_hitParticles.Play();

								Fabric.EventManager.Instance.PostEvent("Play/Game/Item/GoldenHammer/Use", Fabric.EventAction.PlaySound);
							}

							// One booster is spent only when IsCancelable is true.
							if(IsCancelable) {
								Inventory.Instance.SpendBoosters(BoosterId, 1);
							}

							SetBoosterActivated(false);
						}
						else {
							// Can't use booster
							CancelBooster();
						}
					}
					else {
						// Outside grid
						CancelBooster();
					}
				}
				else {
					// Input restricted to rect
					// Do nothing until input (way out of board or in rect)
				}
			}
		}
	}

	private void CancelBooster() {
		SetBoosterActivated(false);
	}

	/// <summary>
	/// A treasure box counts only while it is uncollected, but any mirror counts.
	/// </summary>
	private bool CanUseBoosterInCell(GridCell cell) {
		TreasureboxItem treasure = cell.GetCellItem<TreasureboxItem>();
		MirrorItem mirror = cell.GetCellItem<MirrorItem>();

		return (treasure != null && !treasure.IsCollected) || mirror != null;
	}

	//
	// ## BoosterBase Methods ##
	//
	public override bool CanUseBooster() {
		// All four conditions must hold: the state is named "PlayerMove", the turn queue has
		// items, the required items are present, and GameManager allows this booster.
		TurnQueue turnQueue = LevelManager.Instance.TurnQueue;

		return LevelManager.Instance.CurrentStateName.Equals("PlayerMove") 
			&& turnQueue.Items.Count > 0 
			&& m_hasRequiredItems 
			&& GameManager.Instance.IsBoosterAllowed(PuzzleData.BoosterId.GoldenHammer);
	}

	public override bool IsBoosterAllowedForLevel() {
		UpdateHasRequiredItems();

		return GameManager.Instance.IsBoosterAllowed(PuzzleData.BoosterId.GoldenHammer) && m_hasRequiredItems;
	}

	public override void UseBooster() {
		SetBoosterActivated(true);
	}

	/// <summary>
	/// The guard makes repeated calls with the same value do nothing, so each add to the wait list
	/// is paired with one remove.
	/// </summary>
	private void SetBoosterActivated(bool isActivated) {
		if(m_isActivated != isActivated) {
			m_isActivated = isActivated;

			if(m_isActivated) {
				LevelManager.Instance.AddToWaitList(this);

				m_gridHighlight.Show();
				AddCellHighlights();
			}
			else {
				LevelManager.Instance.RemoveFromWaitList(this);

				m_gridHighlight.Hide();
				RemoveCellHighlights();
			}
		}	
	}

	private void AddCellHighlights() {
		// Existing highlights are cleared first so they are not duplicated.
		RemoveCellHighlights();

		MirrorItem[] mirrorItemObjects = m_grid.GetComponentsInChildren<MirrorItem>();
		TreasureboxItem[] treasureItemObjects = m_grid.GetComponentsInChildren<TreasureboxItem>();
		Rect inputRect = LevelManager.Instance.GetAllowedInputRect();

		// Iterate thru all Mirrors and inititalize highlight
		foreach(MirrorItem item in mirrorItemObjects) {
			Vector3 cellPos = m_grid.GetCellCenter(item.Cell.Column, item.Cell.Row);
			// A highlight is placed at the item's position when there is no restricted rect or the
			// rect contains the cell center.
			if(inputRect.width * inputRect.height <= 0 || inputRect.Contains(cellPos)) {
				GameObject highlight = Instantiate(m_cellHighlightPrefab, item.transform.position, Quaternion.identity) as GameObject;
				highlight.transform.parent = m_cellHighlightRoot;
			}
		}

		// Iterate thru uncollected treasure and inititalize highlight
		foreach(TreasureboxItem item in treasureItemObjects) {
			if(!item.IsCollected) {
				Vector3 cellPos = m_grid.GetCellCenter(item.Cell.Column, item.Cell.Row);
				if(inputRect.width * inputRect.height <= 0 || inputRect.Contains(cellPos)) {
					GameObject highlight = Instantiate(m_cellHighlightPrefab, item.transform.position, Quaternion.identity) as GameObject;
					highlight.transform.parent = m_cellHighlightRoot;
				}
			}
		}
	}

	private void RemoveCellHighlights() {
		m_cellHighlightRoot.transform.DestroyAllChildren(false);
	}
}
