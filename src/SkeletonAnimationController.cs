/*
 * Finds a SkeletonAnimation on this object or its children, optionally freezes it at start by
 * setting timeScale to zero, and lets callers switch the animation, which also resumes it at
 * normal speed.
 */
using UnityEngine;

public class SkeletonAnimationController : MonoBehaviour
{
	[SerializeField] bool m_pauseOnStart = false;
	SkeletonAnimation m_skeletonAnimation;
	/// <summary>
	/// Calls made before Start, or when no animation was found, are ignored.
	/// </summary>
	bool m_skeletonAnimationFound = false;

	void Start ()
	{
		m_skeletonAnimation = GetComponentInChildren<SkeletonAnimation>();
		if( m_skeletonAnimation )
		{
			m_skeletonAnimationFound = true;
			if( m_pauseOnStart )
				m_skeletonAnimation.timeScale = 0.0f;
		}
	}

	public void SetAnimation(string animationName)
	{
		if( m_skeletonAnimationFound )
		{
			m_skeletonAnimation.AnimationName = animationName;
			m_skeletonAnimation.timeScale = 1.0f;
		}
	}

	public void SetLooping(int loop)
	{
		if( m_skeletonAnimationFound )
			m_skeletonAnimation.loop = true;
	}
}
