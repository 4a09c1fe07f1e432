using UnityEngine;

/// <summary>
/// The level scene's cameras: the main camera draws the board, the HUD camera the HUD above it.
/// Points move between their spaces through the screen: world to screen in one camera, screen to
/// world in the other. Outside the level there is no instance: MainCamera is then Camera.main and
/// HudCamera null.
/// </summary>
public class LevelCameras : MonoBehaviour
{
	[SerializeField]
	Camera m_mainCamera;
	[SerializeField]
	Camera m_hudCamera;

	public static LevelCameras Instance { get; private set; }

	public static Camera MainCamera
	{
		get { return Instance != null ? Instance.m_mainCamera : Camera.main; }
	}

	public static Camera HudCamera
	{
		get { return Instance != null ? Instance.m_hudCamera : null; }
	}

	void Awake()
	{
		Instance = this;
	}

	void OnDestroy()
	{
		if (Instance == this)
		{
			Instance = null;
		}
	}

	public static Vector3 WorldFromHudToMainPoint(Vector3 point)
	{
		return Convert(HudCamera, MainCamera, point);
	}

	public static Vector3 WorldFromMainToHudPoint(Vector3 point)
	{
		return Convert(MainCamera, HudCamera, point);
	}

	public static Vector3 WorldFromPopupsToMainPoint(Vector3 point)
	{
		return Convert(PopupManager.Instance.PopupCamera, MainCamera, point);
	}

	static Vector3 Convert(Camera from, Camera to, Vector3 point)
	{
		return to.ScreenToWorldPoint(from.WorldToScreenPoint(point));
	}
}
