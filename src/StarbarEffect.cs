/*
 * Scrolls the renderer's material texture offset every frame at separate X and Y speeds, and snaps
 * each axis back to 0 once it reaches ±1.
 */
using UnityEngine;

public class StarbarEffect : MonoBehaviour
{
	[SerializeField] private Material m_starbarFillMaterialMain;
	[SerializeField] private float m_animSpeedX = 1.0f;
	[SerializeField] private float m_animSpeedY = 1.0f;
	[SerializeField] private bool m_scrollX = true;
	[SerializeField] private bool m_scrollY = true;

	private Vector2 m_uvOffset = Vector2.zero;

	private void Start()
	{
		m_starbarFillMaterialMain = gameObject.renderer.material;
		m_uvOffset = m_starbarFillMaterialMain.mainTextureOffset;
	}

	private void Update()
	{
		if (m_scrollX == true)
		{
			m_uvOffset.x += Time.deltaTime * m_animSpeedX;

			// Example: speed 1 and offset 0.98 with a 0.03 s frame gives 1.01, so x resets to 0
			// rather than wrapping to 0.01.
			if (m_uvOffset.x <= -1.0f || m_uvOffset.x >= 1.0f)
			{
				m_uvOffset.x = 0.0f;
			}
		}

		if (m_scrollY == true)
		{
			m_uvOffset.y += Time.deltaTime * m_animSpeedY;

			if (m_uvOffset.y <= -1.0f || m_uvOffset.y >= 1.0f)
			{
				m_uvOffset.y = 0.0f;
			}
		}

		m_starbarFillMaterialMain.mainTextureOffset = m_uvOffset;
	}
}
