using UnityEngine;

/** Add trail renderers when full hands move across background.
 * 1 - add trail renderer to array
 * 2 - animation event for start add
 * 3 - animation event for remove
 */
public class FullHandMoveSpark : MonoBehaviour
{
	[SerializeField] private TrailRenderer m_trailRenderer;

	public void AddTrailRenderer()
	{
		TrailRenderer trailRenderer = Instantiate(m_trailRenderer, transform.position, Quaternion.identity) as TrailRenderer;
		// Parented so the spawned trail moves with this object.
		trailRenderer.transform.parent = transform;
		trailRenderer.time = 0.5f;
	}

	public void RemoveTrailRenderer()
	{
		// Each call destroys only the first child, so add and remove events have to pair up.
		if(transform.childCount > 0 && transform.GetChild(0))
		{
			Destroy(transform.GetChild(0).gameObject);
		}
	}
}
