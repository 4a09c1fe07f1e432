// Stand-in for the Spine Unity component SkeletonAnimation: the animation settings and skeleton its users set.
using UnityEngine;

public class SkeletonAnimation : MonoBehaviour
{
	public float timeScale = 1f;
	public bool loop;
	public Spine.Skeleton skeleton = new Spine.Skeleton();

	/// <summary>The name of the animation playing.</summary>
	public string AnimationName { get; set; }
}
