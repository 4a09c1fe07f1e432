/*
 * Fires the Reflect trigger after m_idleTimeBeforeEffect seconds of counting, and disables the
 * animator while the object is off screen.
 */
using UnityEngine;

public class MeshReflection : MonoBehaviour
{
	[SerializeField] private float m_idleTimeBeforeEffect = 4f;
	
	protected Animator anim;
	float countdown;
	bool trigger;

	void Start()
	{
		trigger = true;
		anim = GetComponent<Animator>();
	}

	void Update()
	{
		if (trigger)
		{
			countdown += Time.deltaTime;
			
			if (countdown >= m_idleTimeBeforeEffect)
			{
				trigger = false;
				anim.SetTrigger("Reflect");
			}
		}
		
		// The timer is zeroed and re-armed on every frame the base layer is in the Wait state.
		if(anim.GetCurrentAnimatorStateInfo(0).IsName("Wait"))
		{
			countdown = 0f;
			trigger= true;
		}
	}

	void OnBecameVisible()
	{
		anim.enabled = true;
	}

	void OnBecameInvisible()
	{
		anim.enabled = false;
	}
}
