/*
 * Runs the Animator only while this object's renderer is visible to a camera, optionally firing
 * its Play trigger each time it becomes visible.
 */
using UnityEngine;

public class MapAnimationController : MonoBehaviour
{
	protected Animator m_animator;

	[SerializeField] private bool m_triggerIsUsed = true;

	void Start()
	{
		m_animator = GetComponent<Animator>();
		m_animator.enabled = false;
	}

	void OnBecameVisible()
	{
		m_animator.enabled = true;

		if (m_triggerIsUsed)
		{
			m_animator.SetTrigger("Play");
		}
	}
	
	void OnBecameInvisible()
	{
		m_animator.enabled = false;
	}
}
