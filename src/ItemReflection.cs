/*
 * Plays a light bar across a mesh by tweening its material's horizontal texture offset from 0 to
 * -1, then snapping it back to 0.
 */
using UnityEngine;

/** Show item light per frame(bars).
 * 光线的显示只是通过UV偏移实现
 */
public class ItemReflection : MonoBehaviour
{
	private Vector2 m_uvOffset = Vector2.zero;
	
	void Start()
	{
		Material instance = gameObject.renderer.material;
		// The material's own y offset is kept; only x is animated.
		m_uvOffset = gameObject.renderer.sharedMaterial.mainTextureOffset;
	}

	public void Show(float duration = 0.5f, float delay = 0f, System.Action onComplete = null)
	{
		LeanTween.value(gameObject, UpdateUVValue, 0f, -1f, duration)
		    .setDelay(delay)
		    .setOnComplete(()=>{
			// Returning to 0 leaves the texture where it started, ready for the next Show.
			m_uvOffset.x = 0f;
			gameObject.renderer.sharedMaterial.mainTextureOffset = m_uvOffset;
			if (onComplete != null)
				onComplete();
		});
	}
	
	// UV值平移
	private void UpdateUVValue(float xValue)
	{
		m_uvOffset.x = xValue;
		gameObject.renderer.sharedMaterial.mainTextureOffset = m_uvOffset;
	}
}
