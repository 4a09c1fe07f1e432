using UnityEngine;

/// <summary>
/// Keeps its content (its children) active only while its rect overlaps the view rect, so that a
/// long scroll list keeps only the rows in view active.
/// </summary>
public class EnableOnVisible : MonoBehaviour
{
	public RectTransform m_viewRect;

	private RectTransform m_rect;
	private bool m_visible = true;

	private void Awake()
	{
		m_rect = GetComponent<RectTransform>();
	}

	private void LateUpdate()
	{
		bool visible = Overlaps(WorldRect(m_rect), WorldRect(m_viewRect));
		if (visible != m_visible)
		{
			m_visible = visible;
			foreach (Transform child in transform)
			{
				child.gameObject.SetActive(visible);
			}
		}
	}

	private static Rect WorldRect(RectTransform rectTransform)
	{
		Rect local = rectTransform.rect;
		Vector3 a = rectTransform.TransformPoint(new Vector3(local.xMin, local.yMin, 0));
		Vector3 b = rectTransform.TransformPoint(new Vector3(local.xMax, local.yMax, 0));
		return new Rect(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y), Mathf.Abs(b.x - a.x), Mathf.Abs(b.y - a.y));
	}

	private static bool Overlaps(Rect a, Rect b)
	{
		return a.xMin < b.xMax && a.xMax > b.xMin && a.yMin < b.yMax && a.yMax > b.yMin;
	}
}
