using UnityEngine;

/// <summary>
/// Keeps its object at a viewport point of its target camera (the main camera unless
/// SetTargetCamera names another), at the depth the object already has in front of that camera.
/// </summary>
public class AlignToCamera : MonoBehaviour
{
	[Tooltip("Viewport point to keep the object at: (0,0) bottom left, (1,1) top right")]
	[SerializeField] private Vector2 m_viewportPosition = new Vector2(0.5f, 0.5f);
	[SerializeField] private Camera m_targetCamera;

	private void Start()
	{
		Align();
	}

	private void LateUpdate()
	{
		Align();
	}

	public void SetTargetCamera(Camera targetCamera)
	{
		m_targetCamera = targetCamera;
	}

	public void Align()
	{
		Camera targetCamera = m_targetCamera != null ? m_targetCamera : Camera.main;
		float depth = targetCamera.WorldToViewportPoint(transform.position).z;
		transform.position = targetCamera.ViewportToWorldPoint(new Vector3(m_viewportPosition.x, m_viewportPosition.y, depth));
	}
}
