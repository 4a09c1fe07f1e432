/*
 * Fires the shine trigger after a random 5 to 10 seconds and re-arms when the animator reaches
 * End. The timer pauses while the parent MirrorItem is flipped.
 */
using UnityEngine;

public class MirrorShine : MonoBehaviour
{
	protected Animator anim;
	float countdown;
	bool trigger;
	MirrorItem mirrorItem;
	
	/// <summary>
	/// This is static, so every MirrorShine shares one threshold and each reroll changes it for all
	/// of them.
	/// </summary>
	public static float s_rand = 5;
	
	void Start()
	{
		trigger = true;
		s_rand = Random.Range(5f, 10f);
		anim = GetComponent<Animator>();
		mirrorItem = transform.GetComponentInParent<MirrorItem>();
	}
	
	void Update()
	{
		if (!mirrorItem.IsFlipped)
		{
			if (trigger)
			{
				countdown += Time.deltaTime;
				
				if (countdown >= s_rand)
				{
					trigger = false;
					anim.SetTrigger("shine");
				}
			}
			
			if (anim.GetCurrentAnimatorStateInfo(0).IsName("End"))
			{
				countdown = 0f;
				s_rand = Random.Range(5f, 10f);
				trigger= true;
			}
		}
	}
}
