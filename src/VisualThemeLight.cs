/*
 * Fades the attached light from its colour at call time to a new colour over a quarter second, in
 * a coroutine.
 */
using UnityEngine;
using System.Collections;

public class VisualThemeLight : MonoBehaviour
{	
	private Color m_color;

	public void BlendColor(Color newColor)
	{
		m_color = GetComponent<Light>().color;
		StartCoroutine( UpdateColor ( 0.25f, newColor ) ); 
	}
	
	private IEnumerator UpdateColor( float duration, Color colorTo)
	{
		Light light = GetComponent<Light>();
		
		float t = 0;
		
		while ( t < 1 ) 
		{
			Color temp = Color.Lerp( m_color, colorTo, t ); 
			light.color = temp;
			
			yield return null;
			
			// t grows by frame time divided by duration; at 0.25 s and 60 fps that is about 0.067
			// per frame, so the loop ends after roughly 15 frames.
			t += Time.deltaTime / duration; 
		}
	}
}
