/*
 * Puts color and symbol marks on its parent's LinkableItem and keeps a static count of active
 * marks. Each mark fades once the item gains a link of its kind, and the whole object fades and is
 * removed at turn end; a new link during a combo sends a TestSmartMoveEvent. The static methods
 * spawn diamonds. FindAvailablePlacesForDiamonds builds an 8-bit free-direction mask per cell, and
 * GenerateDiamondPlaces turns these masks into a shuffled list of cell and direction pairs.
 * CreateDiamonds places diamonds there, either at once through GenerateDiamonds or, in
 * GenerateDiamondAnimations, after sparks fly along random curved paths.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// This script shows marks near item that can be linked with selected item.
/// </summary>
public class SmartMoveMark : MonoBehaviour
{
	#region Fields

	[SerializeField]
	private SpriteRenderer m_colorMark;
	[SerializeField]
	private SpriteRenderer m_symbolMark;
	[SerializeField]
	private GameObject m_flyingSpark;

	private LinkableItem m_item;
	private bool m_isColorEnabled = true;
	private bool m_isSymbolEnabled = true;
	/// <summary>
	/// Counts enabled marks over all instances, two for an item with both color and symbol; Start
	/// adds to it, while fading and OnDestroy subtract.
	/// </summary>
	private static int s_activeMarksCount = 0;

	#endregion

	#region Properties

	public bool IsColorEnabled {
		get { return m_isColorEnabled; }
	}

	public bool IsSymbolEnabled {
		get { return m_isSymbolEnabled; }
	}

	public static int ActiveMarksCount {
		get { return s_activeMarksCount; }
	}

	#endregion

	#region Methods

	private static void IncActiveMarks()
	{
		s_activeMarksCount++;
	}

	private static void DecActiveMarks()
	{
		s_activeMarksCount--;
		// Clamped so an extra decrement never drives the count below zero.
		if (s_activeMarksCount < 0) {
			s_activeMarksCount = 0;
		}
	}

	private IEnumerator Start()
	{
		// Expects the parent GameObject to carry a LinkableItem.
		m_item = transform.parent.GetComponent<LinkableItem>();
		EventManager.Connect(Events.LevelTurnEnd, OnLevelTurnEnd);
		m_item.OnNewLinkCreated += OnItemLinked;

		m_isColorEnabled = m_item.HasColor;
		m_colorMark.gameObject.SetActive(m_isColorEnabled);

		m_isSymbolEnabled = m_item.HasSymbol;
		m_symbolMark.gameObject.SetActive(m_isSymbolEnabled);

		if (m_isColorEnabled) {
			IncActiveMarks();
		}
		if (m_isSymbolEnabled) {
			IncActiveMarks();
		}

		// The Appear trigger waits until the item is idle.
		while (!m_item.IsIdle()) {
			yield return null;
		}

		GetComponent<Animator>().SetTrigger("Appear");
	}

	private void OnItemLinked(LinkableItem item, bool isColorLink)
	{
		// A smart-move event is sent only once ComboIndex reaches 1 and at least one mark is still
		// shown.
		if (LevelManager.Instance.ComboIndex >= 1) {
			if (m_isColorEnabled || m_isSymbolEnabled) {
				SmartMove(isColorLink);
			}
		}

		// A mark fades over 0.5 seconds and is then deactivated once the item has a link of its
		// kind; clearing the flag first stops a second decrement on later links or in OnDestroy.
		if (m_isColorEnabled && item.HasColorLinks()) {
			m_isColorEnabled = false;
			DecActiveMarks();
			LeanTween.alpha(m_colorMark.gameObject, 0.0f, 0.5f).setOnComplete(() => m_colorMark.gameObject.SetActive(false));
		}

		if (m_isSymbolEnabled && item.HasSymbolLinks()) {
			m_isSymbolEnabled = false;
			DecActiveMarks();
			LeanTween.alpha(m_symbolMark.gameObject, 0.0f, 0.5f).setOnComplete(() => m_symbolMark.gameObject.SetActive(false));
		}
	}

	private void OnDestroy()
	{
		// Only marks still enabled are subtracted here, since faded ones were counted down in
		// OnItemLinked.
		if (m_isColorEnabled) {
			DecActiveMarks();
		}
		if (m_isSymbolEnabled) {
			DecActiveMarks();
		}

		EventManager.Disconnect(Events.LevelTurnEnd, OnLevelTurnEnd);
		m_item.OnNewLinkCreated -= OnItemLinked;
	}

	private void OnLevelTurnEnd()
	{
		// The Animator is turned off before both marks fade; when the symbol fade ends the object
		// is destroyed, which runs OnDestroy and its count-down.
		GetComponent<Animator>().enabled = false;

		LeanTween.alpha(m_colorMark.gameObject, 0.0f, 0.5f);
		LeanTween.alpha(m_symbolMark.gameObject, 0.0f, 0.5f).setOnComplete(() => Destroy(gameObject));
	}

	private void SmartMove(bool isColorLink)
	{
		EventManager.SendEvent(new TestSmartMoveEvent());
	}

	public static void GenerateDiamondAnimations(int count, GameObject sparkPrefab, Vector3 startPosition, DiamondType diamondType)
	{
		List<DiamondPlace> places = new List<DiamondPlace>(GenerateDiamondPlaces());

		LevelGrid grid = LevelManager.Instance.Grid;

		const float motionTime = 0.5f;

		// At most count sparks fly, and never more than there are free places; with count 5 and 3
		// places, 3 sparks fly and 3 diamonds are made.
		int placesCount = Mathf.Min(count, places.Count);

		for (int i = 0; i < placesCount; ++i) {
			int cellIndex = places[i].cellIndex;
			LinkDirection direction = places[i].direction;

			// Each spark ends half a cell from its cell's center in the place's direction, at the
			// start depth.
			Vector3 endPosition = (Vector3)(LevelGrid.LinkDirectionToVector(direction) * grid.CellSize * 0.5f);
			endPosition += grid.GetCellCenter(cellIndex);
			endPosition.z = startPosition.z;

			GameObject spark = (GameObject)Instantiate(sparkPrefab);			
			spark.transform.position = startPosition;

			Vector3[] path = GetRandomPath(startPosition, endPosition);

			if(spark.GetComponent<FullHandMoveSpark>()){
				spark.GetComponent<FullHandMoveSpark>().AddTrailRenderer();
			}

			// The spark may be gone before the tween ends, and the check then skips the cleanup;
			// otherwise the spark stops emitting, hides its sprite and is destroyed 0.6 seconds
			// later.
			LeanTween.move(spark, path, motionTime).setOnComplete(() => {
				if (spark) {
					Fabric.EventManager.Instance.PostEvent("Play/Game/Diamond/Spawn");

					spark.GetComponent<ParticleSystem>().Stop();
					if(spark.GetComponent<FullHandMoveSpark>()){
						spark.GetComponent<FullHandMoveSpark>().RemoveTrailRenderer();
					}
					spark.GetComponent<SpriteRenderer>().enabled = false;
					Destroy(spark, 0.6f);
				}
			});
		}

		if (placesCount > 0) {
			// Uses a private copy of the places, so another call before this fires does not change it.
			LeanTween.delayedCall(motionTime, () => { CreateDiamonds(places, placesCount, diamondType); });
		}
	}

	public static Vector3[] GetRandomPath(Vector3 start, Vector3 end)
	{
		Vector3 diff = end - start;
		// NDiff is diff turned 90 degrees in the XY plane and normalized, giving the sideways unit
		// vector for the bends; any z difference is dropped.
		Vector3 NDiff = new Vector3(-diff.y, diff.x, 0).normalized;

		float f0 = Random.Range(diff.magnitude * 0.2f, diff.magnitude);
		float f1 = Random.Range(0, diff.magnitude * 0.8f);

		// Each bend is at most 1.5 times the distance to the nearer end: with length 10 and f0 =
		// 4, A1 = min(4, 6) * 1.5 = 6, so L1 lies 3 to 6 units to the side.
		float A1 = Mathf.Min(f0, diff.magnitude - f0) * 1.5f;
		float A2 = Mathf.Min(f1, diff.magnitude - f1) * 1.5f;

		// Pick a random orientation (up or down) to make the S curve
		float curveOrientation = (Random.value < 0.5f ? -1f : 1f);

		Vector3 L1 = start + f0 * diff.normalized + curveOrientation * Random.Range(A1 * 0.5f, A1) * NDiff;
		// L2 is pushed to the side opposite L1, giving the S shape; the four points are returned
		// in this order for LeanTween.move.
		Vector3 L2 = start + f1 * diff.normalized - curveOrientation * Random.Range(A2 * 0.5f, A2) * NDiff;
		Vector3[] path = new Vector3[]{start, L2, L1, end};

		return path;
	}

	public struct DiamondPlace
	{
		public int cellIndex;
		public LinkDirection direction;
	}

	/// <summary>
	/// Shared result buffer of GenerateDiamondPlaces, cleared and refilled on each call.
	/// </summary>
	private static List<DiamondPlace> s_selectionList = new List<DiamondPlace>();

	private static List<DiamondPlace> GenerateDiamondPlaces()
	{
		s_selectionList.Clear();

		int[] availablePlaces = FindAvailablePlacesForDiamonds();

		for (int cellIndex = 0; cellIndex < availablePlaces.Length; ++cellIndex) {
			// Each set bit among the low 8 becomes one place; a mask of 0b101 on cell 7 yields (7,
			// direction 0) and (7, direction 2).
			if (availablePlaces [cellIndex] != 0) {
				int cell = cellIndex & 0xFFFF;
				for (int dirBit = 0; dirBit < 8; ++dirBit) {
					if ((availablePlaces[cellIndex] & (1 << dirBit)) != 0) {
						s_selectionList.Add(new DiamondPlace { cellIndex = cell, direction = (LinkDirection)dirBit });
					}
				}
			}
		}

		if(s_selectionList.Count > 0)
			s_selectionList.Shuffle();
		
		// The shared list itself is returned, so a caller that keeps it past another call must
		// copy it.
		return s_selectionList;
	}

	private static void CreateDiamonds(List<DiamondPlace> places, int count, DiamondType diamondType)
	{
		LevelGrid grid = LevelManager.Instance.Grid;

		for (int i = 0; i < count; ++i) {
			int cellIndex = places [i].cellIndex;
			LinkDirection direction = places [i].direction;

			// A cell that already holds a DiamondsItem gets the new diamond added to it; otherwise
			// a DiamondsItem is created at the cell's position and bound to the cell.
			DiamondsItem diamonds = grid[cellIndex].GetCellItem<DiamondsItem>();
			GridCell cell = grid[cellIndex];
			if (diamonds == null) {
				GameObject diamondsGameObj = (GameObject)Instantiate(PuzzleData.Instance.m_diamondsItemPrefab, cell.transform.position, Quaternion.identity);
				diamonds = diamondsGameObj.GetComponent<DiamondsItem>();
				diamondsGameObj.GetComponent<DiamondsItem>().SetCell(cell);
			}
			diamonds.SetDiamond(direction, diamondType, false);
		}
	}

	public static int GenerateDiamonds(int count)
	{
		List<DiamondPlace> places = GenerateDiamondPlaces();

		int placesCount = Mathf.Min(count, places.Count);

		if (placesCount > 0) {
			CreateDiamonds(places, placesCount, DiamondType.White);
			// Returns the number of free places found, not the number created: count 3 with 10
			// places creates 3 White diamonds and returns 10.
			return places.Count;
		} else {
			return 0;
		}
	}

	/// <summary>
	/// Reused buffers for the eligibility flags and the result masks; the returned array is one of
	/// them, so its contents change on the next call.
	/// </summary>
	static int[] s_allowedCells;
	static int[] s_allowedCellDirs;

	/// <summary>
	/// Returns array of bit masks with diamond direction availability. bit value 1 means that the grid cell allows generating a diamond
	/// in the bit index direction. Bit value 0 means that the cell doesn't allow generating a diamond in the bit index direction.
	/// The bit index is the LinkDirection value.
	/// </summary>
	public static int[] FindAvailablePlacesForDiamonds()
	{
		LevelGrid grid = LevelManager.Instance.Grid;
		int cellCount = grid.Count;

		int[] cells = LevelGrid.InitBuffer(ref s_allowedCells, cellCount);
		int[] cellDirs = LevelGrid.InitBuffer(ref s_allowedCellDirs, cellCount);

		for(int cellIndex = 0; cellIndex < cellCount; ++cellIndex){
			GridCell curCell = grid[cellIndex];
			bool isEmpty = curCell.GetCellItem<EmptyCellItem>() != null;
			bool isPipe = curCell.GetCellItem<PipeItem>() != null;

			// A cell can hold diamonds only if it is neither empty nor a pipe; all neighbour
			// checks below read these flags.
			cells[cellIndex] = (!isEmpty && !isPipe) ? 1 : 0;
		}

		for (int cellIndex = 0; cellIndex < cellCount; ++cellIndex) {
			// Ineligible cells are skipped, so this pass does not write their entries in cellDirs.
			if(cells[cellIndex] != 0){
				GridCell curCell = grid[cellIndex];

				// Bit mask of the directions where a diamond can't be created
				int cannotCreateMask = 0;

				// Check for links
				LinkableItem item = curCell.GetCellItem<LinkableItem>();
				// Directions in which the cell's own item already links are blocked.
				if(item != null && item.CanLink){
					for(LinkDirection dir = LinkDirection.Right; dir <= LinkDirection.DownRight; ++dir){
						if(item.HasLinkInDirection(dir)){
							// The & 31 leaves shift counts from 0 to 7 unchanged.
							cannotCreateMask |= 1 << ((int)dir & 31);
						}
					}
				}

				// Check grid borders
				if (curCell.Column == 0) {
					// Border cells block every direction that points off the grid; Row 0 blocks
					// the three downward directions.
					cannotCreateMask |= (1 << (int)LinkDirection.UpLeft);
					cannotCreateMask |= (1 << (int)LinkDirection.Left);
					cannotCreateMask |= (1 << (int)LinkDirection.DownLeft);
				}
				if (curCell.Column == grid.Width - 1) {
					cannotCreateMask |= (1 << (int)LinkDirection.UpRight);
					cannotCreateMask |= (1 << (int)LinkDirection.Right);
					cannotCreateMask |= (1 << (int)LinkDirection.DownRight);
				}
				if (curCell.Row == 0) {
					cannotCreateMask |= (1 << (int)LinkDirection.DownLeft);
					cannotCreateMask |= (1 << (int)LinkDirection.Down);
					cannotCreateMask |= (1 << (int)LinkDirection.DownRight);
				}
				if (curCell.Row == grid.Height - 1) {
					cannotCreateMask |= (1 << (int)LinkDirection.UpLeft);
					cannotCreateMask |= (1 << (int)LinkDirection.Up);
					cannotCreateMask |= (1 << (int)LinkDirection.UpRight);
				}

				// Check unavailable cells
				if(curCell.Column > 0){
					// Neighbours are read as cellIndex ± 1 for left and right and ± grid.Width for
					// down and up, so cells are laid out row by row. A neighbour that cannot hold
					// diamonds blocks the direction toward it.
					if(cells[cellIndex - 1] == 0) cannotCreateMask |= (1 << (int)LinkDirection.Left);
					if(curCell.Row > 0 && cells[cellIndex - grid.Width - 1] == 0) cannotCreateMask |= (1 << (int)LinkDirection.DownLeft);
					if(curCell.Row < grid.Height - 1 && cells[cellIndex + grid.Width - 1] == 0) cannotCreateMask |= (1 << (int)LinkDirection.UpLeft);
				}
				if (curCell.Column < grid.Width - 1) {
					if(cells[cellIndex + 1] == 0) cannotCreateMask |= (1 << (int)LinkDirection.Right);
					if(curCell.Row > 0 && cells[cellIndex - grid.Width + 1] == 0) cannotCreateMask |= (1 << (int)LinkDirection.DownRight);
					if(curCell.Row < grid.Height - 1 && cells[cellIndex + grid.Width + 1] == 0) cannotCreateMask |= (1 << (int)LinkDirection.UpRight);
				}
				if (curCell.Row > 0 && cells[cellIndex - grid.Width] == 0) cannotCreateMask |= (1 << (int)LinkDirection.Down);
				if (curCell.Row < grid.Height - 1 && cells[cellIndex + grid.Width] == 0) cannotCreateMask |= (1 << (int)LinkDirection.Up);

				// Check diagonal linkables
				if(curCell.Column > 0){
					LinkableItem item0 = grid[curCell.Column - 1, curCell.Row].GetCellItem<LinkableItem>();
					// A diagonal link from the left or right neighbour blocks the diagonal on the
					// same side here; for example, UpRight on the left neighbour blocks UpLeft.
					if(item0 && item0.CanLink && item0.HasLinkInDirection(LinkDirection.UpRight)) cannotCreateMask |= (1 << (int)LinkDirection.UpLeft);
					if(item0 && item0.CanLink && item0.HasLinkInDirection(LinkDirection.DownRight)) cannotCreateMask |= (1 << (int)LinkDirection.DownLeft);
				}
				if(curCell.Column < grid.Width - 1) {
					LinkableItem item0 = grid[curCell.Column + 1, curCell.Row].GetCellItem<LinkableItem>();
					if(item0 && item0.CanLink && item0.HasLinkInDirection(LinkDirection.UpLeft)) cannotCreateMask |= (1 << (int)LinkDirection.UpRight);
					if(item0 && item0.CanLink && item0.HasLinkInDirection(LinkDirection.DownLeft)) cannotCreateMask |= (1 << (int)LinkDirection.DownRight);
				}

				// Check scissors neighbourhood
				ScissorItem scissor = curCell.GetCellItem<ScissorItem>();
				if(scissor){
					// Scissors here block UpRight; scissors to the down-left, to the left and
					// below block DownLeft, UpLeft and DownRight.
					cannotCreateMask |= (1 << (int)LinkDirection.UpRight);
				}

				if(curCell.Column > 0 && curCell.Row > 0){
					ScissorItem item0 = grid[curCell.Column - 1, curCell.Row - 1].GetCellItem<ScissorItem>();
					if(item0) cannotCreateMask |= (1 << (int)LinkDirection.DownLeft);
				}

				if(curCell.Column > 0){
					ScissorItem item0 = grid[curCell.Column - 1, curCell.Row].GetCellItem<ScissorItem>();
					if(item0) cannotCreateMask |= (1 << (int)LinkDirection.UpLeft);
				}

				if(curCell.Row > 0){
					ScissorItem item0 = grid[curCell.Column, curCell.Row - 1].GetCellItem<ScissorItem>();
					if(item0) cannotCreateMask |= (1 << (int)LinkDirection.DownRight);
				}

				// Check diamond conflicts
				// Check for diamonds in neighbour cells
				for (LinkDirection pickedDir = LinkDirection.Right; pickedDir <= LinkDirection.DownRight; ++pickedDir) {
					// A neighbour that already holds a diamond pointing back at this cell blocks
					// that direction.
					LinkDirection diamondDir = LevelGrid.GetOppositeLinkDirection(pickedDir);
					if (NeighbourHasDiamondInDirection(curCell, pickedDir, diamondDir)) {
						cannotCreateMask |= 1 << ((int)pickedDir & 31);
					}

					if (LevelGrid.IsDiagonalDirection(pickedDir)) {
						// For a diagonal, the two directions next to it in the enum are also
						// checked, each against the opposite direction shifted one step, wrapping
						// -1 to 7 and 8 to 0.
						LinkDirection diagDir0 = (LinkDirection)(pickedDir - 1);
						int oppositeDir0 = (int)LevelGrid.GetOppositeLinkDirection(diagDir0) - 1;
						if (oppositeDir0 < 0) oppositeDir0 = 7;
						if (NeighbourHasDiamondInDirection(curCell, diagDir0, (LinkDirection)oppositeDir0)) {
							cannotCreateMask |= 1 << ((int)pickedDir & 31);
						}

						LinkDirection diagDir1 = (LinkDirection)(((int)pickedDir + 1) % 8);
						oppositeDir0 = ((int)LevelGrid.GetOppositeLinkDirection(diagDir1) + 1) % 8;
						if (NeighbourHasDiamondInDirection(curCell, diagDir1, (LinkDirection)oppositeDir0)) {
							cannotCreateMask |= 1 << ((int)pickedDir & 31);
						}
					}
				}

				// Check for diamonds in current cell
				DiamondsItem curDiamond = curCell.GetCellItem<DiamondsItem>();
				// Directions that already hold a diamond in this cell are blocked.
				if (curDiamond) {
					for (int dirBit = 0; dirBit < 8; ++dirBit) {
						if (curDiamond.HasDiamond((LinkDirection)dirBit)) {
							cannotCreateMask |= 1 << (dirBit & 31);
						}
					}
				}

				// Inverting and keeping the low 8 bits leaves one bit per free direction: a
				// blocked mask of 0x0F gives 0xF0.
				int availableDirs = ~cannotCreateMask & 0xFF;

				cellDirs[cellIndex] = availableDirs;
			}
		}

		return cellDirs;
	}

	private static bool NeighbourHasDiamondInDirection(GridCell cell, LinkDirection neighbDir, LinkDirection diamondDir)
	{
		LevelGrid grid = LevelManager.Instance.Grid;
		// Direction from current cell to its neighbour
		GridCell neighbour = grid.CellInDirection(cell, neighbDir);
		// Check if the neighbour has a diamond in the opposite direction
		if (neighbour) {
			DiamondsItem diamonds = neighbour.GetCellItem<DiamondsItem>();
			if (diamonds) {
				return diamonds.HasDiamond(diamondDir);
			}
		}
		// A missing neighbour, or one without diamonds, gives false.
		return false;
	}

	#endregion
}
