/*
 * Builds one blurred tile for every grid cell that has no EmptyCellItem. A single template gets
 * the current blurred background texture and the back sprite, is cloned into each tile position
 * under this object, then destroyed.
 */
using UnityEngine;

public class BlurredGrid : MonoBehaviour {
	public SpriteRenderer m_back;
	public GameObject m_blurredCellPrefab;
	public string m_backName;

	void Start () {
        LevelGrid grid = LevelManager.Instance.Grid;
        var go = (GameObject)Instantiate(m_blurredCellPrefab);
        var mat = go.GetComponent<Renderer>().material;
        mat.mainTexture = PuzzleData.Instance.GetCurrentBackgroundTexture(true);
        go.GetComponent<CopyTextureRectQuad>().m_back = m_back;
        for (int i = 0; i < grid.Count; i++)
        {
            var emptyItem = grid[i].GetCellItem<EmptyCellItem>();
          
            if (emptyItem == null)
            {
                // Cloning the configured template carries its material and m_back to each tile, so
                // no per-tile setup is needed.
                var goTile = (GameObject)Instantiate(go);
                goTile.transform.SetParent(transform);
                goTile.transform.localPosition = grid[i].transform.localPosition;
                goTile.name = grid[i].gameObject.name;
            }
        }
        // Only the clones remain; the template was just a source for copying.
        Destroy(go);
	}
}
