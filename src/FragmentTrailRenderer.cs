/*
 * Collapses the trail while the sibling BurnItemParticleHandler has no FollowTransform and
 * restores it once one is set, checking every frame.
 */
using UnityEngine;


[RequireComponent(typeof(BurnItemParticleHandler))]
[RequireComponent(typeof(TrailRenderer))]
public class FragmentTrailRenderer : MonoBehaviour
{
	private TrailRenderer m_trailRenderer;
	private BurnItemParticleHandler m_burnItemHandler;

	private float OriginalTime
	{
		get;
		set;
	}

	void Awake()
	{
		m_trailRenderer = GetComponent<TrailRenderer>();
		m_burnItemHandler = GetComponent<BurnItemParticleHandler>();

		// Captured once, before Update overwrites it, so the configured length survives the 0.001
		// collapse.
		OriginalTime = m_trailRenderer.time;
	}

	public void Update()
	{
		if( m_burnItemHandler.FollowTransform == null )
		{
			m_trailRenderer.time = 0.001f;
		}
		else
		{
			m_trailRenderer.time = OriginalTime;
		}
	}
}
