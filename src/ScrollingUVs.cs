/*
 * Scrolls a material's texture offset in a loop, sampling a curve over m_curveTime seconds and
 * scaling the result by uvAnimationRate.
 */
using UnityEngine;

public class ScrollingUVs : MonoBehaviour {

	// "public" property of the class (shown in the Inspector)
	public Vector2 uvAnimationRate = new Vector2( 1.0f, 0.0f );
	public string textureName = "_MainTex";
	public int materialIndex = 0;
	public AnimationCurve m_animCurve = new AnimationCurve();

	float m_elapsed = 0;
	public float m_curveTime = 1;
	Vector2 uvOffset = Vector2.zero;

	void Start()
	{
		m_elapsed = 0.0f;
	}

	void LateUpdate() 
	{
		if (m_curveTime <= 0.0f)
		{
			// Keeps the period positive so the modulo and division below never use zero.
			m_curveTime = 0.001f;
		}

		m_elapsed += Time.deltaTime;
		// With a period of 2 and 2.5 seconds elapsed, this gives 0.5, and the curve is sampled at
		// 0.25.
		m_elapsed = m_elapsed % (m_curveTime);

		uvOffset = m_animCurve.Evaluate(m_elapsed / m_curveTime) * uvAnimationRate;

		if(renderer.enabled)
			renderer.materials[materialIndex].SetTextureOffset(textureName, uvOffset);
	}
}
