// Stand-in for the SmoothFollow camera script (with the project's UpdatePosition): follows a target from behind and above.
using UnityEngine;

public class SmoothFollow : MonoBehaviour
{
	public Transform target;
	public float distance = 10f;
	public float height = 5f;
	public float heightDamping = 2f;
	public float rotationDamping = 3f;

	void LateUpdate()
	{
		UpdatePosition(false);
	}

	/// <summary>
	/// Places the object distance behind the target (along the target's heading) and height above it,
	/// looking at it; immediate skips the damping, otherwise it eases there over frames.
	/// </summary>
	public void UpdatePosition(bool immediate)
	{
		if (!target) return;
		float wantedAngle = target.eulerAngles.y;
		float wantedHeight = target.position.y + height;
		float angle = transform.eulerAngles.y;
		float y = transform.position.y;
		if (immediate)
		{
			angle = wantedAngle;
			y = wantedHeight;
		}
		else
		{
			angle = Mathf.LerpAngle(angle, wantedAngle, rotationDamping * Time.deltaTime);
			y = Mathf.Lerp(y, wantedHeight, heightDamping * Time.deltaTime);
		}
		Vector3 position = target.position - Quaternion.Euler(0f, angle, 0f) * Vector3.forward * distance;
		position.y = y;
		transform.position = position;
		transform.LookAt(target);
	}
}
