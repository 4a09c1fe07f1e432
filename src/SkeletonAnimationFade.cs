/*
 * Copies m_alpha into the skeleton's alpha whenever it changes, so an animator or the inspector
 * can drive a fade.
 */
using UnityEngine;

public class SkeletonAnimationFade : MonoBehaviour
{
	[Range(0f, 1f)] public float m_alpha;
	float m_oldAlpha;
	SkeletonAnimation m_skeletonAnimation;
	bool m_skeletonAnimationFound = false;

	void Start ()
	{
		m_skeletonAnimation = GetComponent<SkeletonAnimation>();
		if( m_skeletonAnimation )
			m_skeletonAnimationFound = true;
		// Seeding with the start value means alpha is first written only after it changes.
		m_oldAlpha = m_alpha;
	}

	void Update()
	{
		if( m_skeletonAnimationFound && m_oldAlpha != m_alpha )
		{
			m_oldAlpha = m_alpha;
			m_skeletonAnimation.skeleton.A = m_alpha;
		}
	}
}
