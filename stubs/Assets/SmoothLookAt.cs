// Stand-in for the SmoothLookAt script (with the project's SetTarget): turns the object toward a target.
using UnityEngine;

namespace AElf.Automaton
{
	public class SmoothLookAt : MonoBehaviour
	{
		public Transform target;
		public float damping = 6f;
		public bool smooth = true;

		public void SetTarget(Transform newTarget)
		{
			target = newTarget;
		}

		void LateUpdate()
		{
			if (!target) return;
			if (smooth)
			{
				Quaternion wanted = Quaternion.LookRotation(target.position - transform.position);
				transform.rotation = Quaternion.Slerp(transform.rotation, wanted, Time.deltaTime * damping);
			}
			else
			{
				transform.LookAt(target);
			}
		}
	}
}
