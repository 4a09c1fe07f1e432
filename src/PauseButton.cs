/*
 * Runs a HUD pause button that hides its backing object on level reset and level complete and
 * shows it on level start, subscribing in Awake and unsubscribing in OnDestroy. While shown, a
 * press scales it up, a release pauses the level, and Escape pauses too when no popup is open.
 */
using UnityEngine;

public class PauseButton : MonoBehaviour {
	[SerializeField]
	private GameObject m_back;
	private Vector3 m_initScale;

	private bool m_isHidden;

	private void Awake()
	{
		// Captured before any tween runs so press and release scale relative to the original size.
		m_initScale = transform.localScale;
		// Hidden first so the button stays inactive until a LevelStart event arrives.
		Hide ();
		EventManager.Connect (Events.LevelReset, Hide);
		EventManager.Connect (Events.LevelStart, Show);
		EventManager.Connect (Events.EnterLevelComplete, Hide);
	}

	private void OnDestroy()
	{
		EventManager.Disconnect (Events.LevelReset, Hide);
		EventManager.Disconnect (Events.LevelStart, Show);
		EventManager.Disconnect (Events.EnterLevelComplete, Hide);
	}

	private void OnMouseDown()
	{
		if(!m_isHidden)
		{
			LeanTween.scale(gameObject,m_initScale*1.2f,0.1f);
		}
	}

	private void OnMouseUp()
	{
		if(!m_isHidden)
		{
			LevelManager.Instance.Pause();

			LeanTween.scale(gameObject,m_initScale,0.1f);
			
			Fabric.EventManager.Instance.PostEvent("Play/UI/Button/Click");
		}
	}

	private void Update()
	{
		if (!m_isHidden && Input.GetKeyUp(KeyCode.Escape) && !SingletonMonoBehaviour<PopupManager>.Instance.IsAnyPopupOpen())
		{
			Vector3 p_screenPos = LevelCameras.HudCamera.WorldToScreenPoint(transform.position);
			Ray _ray = LevelCameras.HudCamera.ScreenPointToRay(p_screenPos);
			// Escape pauses only when the first HUD-layer collider on a HUD-camera ray through the
			// button's own screen point is this button.
			if(Physics2D.Raycast(_ray.origin, _ray.direction, 100, LayerMask.GetMask("HUD")).collider == collider2D)
			{
				LevelManager.Instance.Pause();
			}
		}
	}

	private void Show()
	{
		m_isHidden = false;
		m_back.SetActive(true);
	}

	private void Hide()
	{
		m_isHidden = true;
		m_back.SetActive(false);
	}
}
