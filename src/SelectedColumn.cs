/*
 * Shows a column highlight over the level grid, built from one cell per grid row stacked upward
 * from the grid's first cell. SetHeight lights cells from the top down to a chosen count. Show and
 * Hide fade the lane sprite and tween a shared tint alpha on the three cell materials.
 */
using UnityEngine;
using System.Collections.Generic;

/** Set the Column Behavior!
 * Deal with Show or Hide Methods.
 */
public class SelectedColumn : MonoBehaviour
{
	[SerializeField] private GameObject m_lane;

	[SerializeField] private GameObject m_scrollCellPrefab;
	private LevelGrid m_grid;
	[SerializeField] private Material m_topCell;
	[SerializeField] private Material m_middleCell;
	[SerializeField] private Material m_bottomCell;
	private bool m_isShown;
	[SerializeField] private float m_tweenTime = 0.3f;

	private List<GameObject> m_cells = new List<GameObject>();
	
	void Start()
	{
		// These are copies, so the tint tweens change only this column's cells and not the
		// material assets.
		m_topCell = new Material(m_topCell);
		m_middleCell = new Material(m_middleCell);
		m_bottomCell = new Material(m_bottomCell);

		LevelGrid grid = m_grid = LevelManager.Instance.Grid;
		Vector3 pos = transform.position;
		// Snaps to the centre of the grid's first cell while keeping its own z.
		pos = grid.transform.position + new Vector3(grid.CellSize * 0.5f, grid.CellSize * 0.5f, 0f);
		pos.z = transform.position.z;
		transform.position = pos;
		m_isShown = false;
		InitCells();

		EventManager.Connect(Events.LevelDataLoaded, InitCells);
	}

	void OnDestroy()
	{
		EventManager.Disconnect(Events.LevelDataLoaded, InitCells);
	}

	/** Initialize Cell per Height of grid.
	 * Apply scale per cell height.
	 */
	void InitCells()
	{
		// Cells are rebuilt only when the count differs from the grid height, so loading a level
		// of the same height keeps the existing cells.
		if(m_cells.Count != m_grid.Height)
		{
			foreach(GameObject oldCell in m_cells)
			{
				Destroy(oldCell);
			}
			m_cells.Clear();
			for(int i = 0; i < m_grid.Height; i++)
			{
				GameObject cellGO = Instantiate(m_scrollCellPrefab, transform.position, Quaternion.identity) as GameObject;
				cellGO.transform.parent = transform;
				cellGO.transform.position += transform.up * (i * m_grid.CellSize);
				cellGO.transform.localScale = new Vector3(m_grid.CellSize, m_grid.CellSize, 1);
				m_cells.Add(cellGO);
				
				// Only the two ends get a material here; middle cells keep the prefab's material
				// until SetHeight. With a single row, the top material wins.
				if(i == 0)
				{
					cellGO.renderer.sharedMaterial = m_bottomCell;
				}
				if(i == m_grid.Height - 1)
				{
					cellGO.renderer.sharedMaterial = m_topCell;
				}
				
				cellGO.gameObject.SetActive(m_isShown);
			}
		}
	}
	
	// where height is the maximum selected Height
	public void SetHeight(int height)
	{
		int i = 0;

		int j = m_grid.Height;

		// Walks from the top cell down while i counts from the top. For a grid height of 6 and
		// height 3, cells 5, 4 and 3 get the top, middle and bottom materials and cells 2 to 0 are
		// hidden; with height 1 the single cell gets the bottom material.
		while(--j >= 0) {

			var cell = m_cells[j];

			cell.renderer.sharedMaterial = m_middleCell;
			if(i == 0)
			{
				cell.renderer.sharedMaterial = m_topCell;
			}
			if(i == height - 1)
			{
				cell.renderer.sharedMaterial = m_bottomCell;
			}

			cell.SetActive(i < height);

			i++;
		}
	}
	
	/** Show Selected Column,some color param value too.
	 * Animate some cell color lighten param.
	 */
	public void Show()
	{
		m_isShown = true;
		gameObject.SetActive(m_isShown);
		
		LeanTween.alpha(m_lane, 0.3f, m_tweenTime).setEase(LeanTweenType.easeOutCubic);
		TweenUpdate(0f);
		LeanTween.value(gameObject, TweenUpdate, 0, 0.4f, m_tweenTime).setEase(LeanTweenType.easeOutCubic);
	}
	
	/** Hide Selected Column
	 * Animate some cell color lighten param.
	 */
	public void Hide()
	{
		if(m_isShown)
		{
			m_isShown = false;
			
			LeanTween.value(gameObject, TweenUpdate, 0.4f, 0f, m_tweenTime).setEase(LeanTweenType.easeOutCubic);
			LeanTween.alpha(m_lane, 0f, m_tweenTime).setEase(LeanTweenType.easeOutCubic).setOnComplete(()=> {
				// m_isShown is read when the fade ends, so a Show called during the fade keeps the
				// object active.
				gameObject.SetActive(m_isShown);});
		}
	}

	public void SetBackColor(Color color)
	{
		SpriteRenderer rend  = m_lane.GetComponent<SpriteRenderer>();
		// Keeps the current alpha so the colour change does not undo the lane's fade.
		color.a = rend.color.a;
		rend.color = color;
	}
	
	/** Cell Animation
	 * Set Cell Material Property.
	 */
	private void TweenUpdate(float value)
	{
		Color tintColor = Color.white;
		tintColor.a = value;
		m_topCell.SetColor("_Tint", tintColor);
		m_middleCell.SetColor("_Tint", tintColor);
		m_bottomCell.SetColor("_Tint", tintColor);
	}
}
