/*
 * Records the position in Awake, lets AlignToCamera move it in Start, then scales localScale by
 * new y over recorded y: a y of 2 becoming 3 gives 1.5.
 */
using UnityEngine;

[RequireComponent(typeof(AlignToCamera))]
public class LightFalloff : MonoBehaviour
{
	private Vector3 m_referencePosition;

	private void Awake()
	{
		Transform tForm = transform;
		m_referencePosition = tForm.position;
	}

	private void Start()
	{
		AlignToCamera align = GetComponent<AlignToCamera>();
		align.Align();

		Transform tForm = transform;

		float scale = tForm.position.y / m_referencePosition.y;

		tForm.localScale *= scale;
	}
}
