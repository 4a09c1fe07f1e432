using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// One board position; items are its child objects, and a cache of them is kept only for
/// GetCellItem while playing.
/// </summary>
public class GridCell : MonoBehaviour {
	[SerializeField]
	private int			m_row;

	[SerializeField]
	private int			m_column;

	private List<GameObject>		m_itemsCache;

	public int Row {
		get {
			return m_row;
		}

		set {
			m_row = value;
		}
	}

	public int Column {
		get {
			return m_column;
		}
	}

	public void Init(int column, int row) {
		m_row = row;
		m_column = column;

		// Name is row then column, the reverse of Init's argument order.
		name = "Cell" + row + "-" + column;
	}

	private List<GameObject> GetCache() {
		if(m_itemsCache == null) {
			m_itemsCache = new List<GameObject>(4);
		}

		return m_itemsCache;
	}

	public T GetCellItem<T>() where T : Component {
		// Only items added through AddItem are found while playing; in the editor the child
		// hierarchy is searched instead.
		if(Application.isPlaying) {
			var cache = GetCache();
			for(int i = 0, cacheCount = cache.Count; i < cacheCount; i++){
				T item = cache[i].GetComponent<T>();
				// Unity's overloaded null check is used so a missing component's placeholder is
				// not returned.
				if(item != null){
					return item;
				}
			}

			return null;
		}
		else {
			return GetComponentInChildren<T>();
		}
	}

	public BaseItem GetCellItemCanFall() {
		for(int i = 0, cnt = transform.childCount; i < cnt; i++) {
			BaseItem item = transform.GetChild(i).GetComponent<BaseItem>();

			if(item && item.CanFall) {
				return item;
			}
		}

		return null;
	}

	public BaseItem GetCellItemCanBreak() {
		for(int i = 0, cnt = transform.childCount; i < cnt; i++) {
			BaseItem item = transform.GetChild(i).GetComponent<BaseItem>();

			if(item && item.CanBreak) {
				return item;
			}
		}
		
		return null;
	}

	public bool IsAllCellItemsIdle() {
		bool isIdle = true;
		for(int i = 0, cnt = transform.childCount; i < cnt; i++) {
			BaseItem item = transform.GetChild(i).GetComponent<BaseItem>();

			if(item) {
				// Stops at the first busy item; children without BaseItem are ignored, so an empty
				// cell counts as idle.
				isIdle &= item.IsIdle();

				if(!isIdle) {
					break;
				}
			}
		}

		return isIdle;
	}

	public bool IsBlockFalling() {
		if(transform.childCount == 0) {
			// There is no block here, shouldn't solve column
			return false;
		}

		for(int i = 0, cnt = transform.childCount; i < cnt; i++) {
			BaseItem item = transform.GetChild(i).GetComponent<BaseItem>();

			// True when a cell-closing item is held in place, such as one blocked by an
			// obstructor.
			if(item && item.IsCloseCell && !item.CanFall) {
				// There is at least one block that can not fall due to obstructor
				return true;
			}
		}

		return false;
	}

	public bool IsOpen() {
		if(transform.childCount == 0) {
			// Cell is empty, no obstructing items
			return true;
		}

		for(int i = 0, cnt = transform.childCount; i < cnt; i++) {
			BaseItem item = transform.GetChild(i).GetComponent<BaseItem>();

			// A single IsCloseCell item closes the cell, whatever other items it holds.
			if(item && item.IsCloseCell) {
				// Cell is closed by obstructing item
				return false;
			}
		}

		// Cell is open
		return true;
	}

	public void SendEventToItems(Events eventId) {
		// Find through all items in the grid cell and fire event.
		// Iterate backwards in order in case object is removed from cell.
		int cellItemCount = transform.childCount;
		while(--cellItemCount >= 0) {
			BaseItem item = transform.GetChild(cellItemCount).GetComponent<BaseItem>();

			if(item) {
				item.ProcessEvent(eventId);
			}
		}
	}

	private void OnDrawGizmos() {
		Gizmos.color = Color.green;
		Gizmos.DrawWireCube(transform.position, Vector3.one * 0.1f);
	}

	public void AddItem(GameObject item) {
		item.transform.parent = this.transform;

		var cache = GetCache();
		cache.Add(item);
	}

	public void RemoveItem(GameObject item) {
		// Detaches to the scene root; the cache must change with the parent or GetCellItem goes
		// stale.
		item.transform.parent = null;

		var cache = GetCache();
		cache.Remove(item);
	}

	public static GridCell GetItemCell(GameObject item) {
		return item.transform.parent ? item.transform.parent.GetComponent<GridCell>() : null;
	}

	public BaseItem GetCellItemAtLayer(int layer) {
		for(int i = 0, cnt = transform.childCount; i < cnt; i++) {
			BaseItem item = transform.GetChild(i).GetComponent<BaseItem>();

			if(item != null && item.Layer == layer) {
				return item;
			}
		}

		return null;
	}

	public void RemoveAllItems() {
		// Iterate backwards in order in case object is removed from cell.
		int cellItemCount = transform.childCount;
		while(--cellItemCount >= 0) {
			BaseItem item = transform.GetChild(cellItemCount).GetComponent<BaseItem>();
			
			if(item != null) {
				// Immediate destruction so later child counts are exact, but the item cache is not
				// emptied here.
				DestroyImmediate(item.gameObject);
			}
		}
	}

	public void SetBackgroundVisible(bool isVisible) {
		GetComponent<SpriteRenderer>().enabled = isVisible;
	}

	public void SetBackground(Sprite sprite) {
		GetComponent<SpriteRenderer>().sprite = sprite;
	}
}
