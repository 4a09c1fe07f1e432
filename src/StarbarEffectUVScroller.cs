/*
 * Scrolls the texture offset of this renderer's material every frame along x and/or y at the set
 * speeds. Start replaces the serialized material with the renderer's own instance and continues
 * from its current offset.
 */
using UnityEngine;

public class StarbarEffectUVScroller : MonoBehaviour 
{
	[SerializeField] Material m_starbarFillMaterialMain;
	[SerializeField] float m_animSpeedX = 1f;
 	[SerializeField] float m_animSpeedY = 1f;
	[SerializeField] bool m_scrollX = true;
	[SerializeField] bool m_scrollY = true;
	
	Vector2 m_uvOffset = Vector2.zero;
	// Use this for initialization
	void Start () 
	{
		m_starbarFillMaterialMain = gameObject.renderer.material;
        m_uvOffset = m_starbarFillMaterialMain.mainTextureOffset;
	}
	
	// Update is called once per frame
	void Update () 
	{
		
		if(m_scrollX)
		{
			m_uvOffset.x += Time.deltaTime * m_animSpeedX;
			// When an axis reaches ±1 it jumps back to 0, which looks seamless on a repeating
			// texture because offsets 0 and 1 sample the same texels.
			if(m_uvOffset.x <= -1 || m_uvOffset.x >= 1)
			{
				m_uvOffset.x = 0f; 
			}
		}
		if(m_scrollY)
		{
			m_uvOffset.y += Time.deltaTime * m_animSpeedY;
			if(m_uvOffset.y <= -1 || m_uvOffset.y >= 1)
			{
				m_uvOffset.y = 0f; 
			}
		}

		m_starbarFillMaterialMain.mainTextureOffset = m_uvOffset;
	}
}
