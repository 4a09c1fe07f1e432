using UnityEngine;

/** Determine timer bar fill amount.
 * Lerp from old value to new time left value.
 */
public class RadialFill : MonoBehaviour
{
	private Material m_material;
	[Range(0f, 1f)]
	[SerializeField] private float m_fillAmount;

	private float m_value;
	[SerializeField] private float m_fillSpeed = 10.0f;

	void Awake()
	{
		m_material = renderer.sharedMaterial;
	}

	void SetFill(float amount)
	{
		m_material.SetFloat("_FillAngle", amount * Mathf.PI * 2f);
	}
	
	// Update is called once per frame
	void Update()
	{
		// Fraction of time left, from 1 at the start down to 0; TimeLimitMax must be non-zero.
		float toFill = LevelManager.Instance.TimeLeft / LevelManager.Instance.TimeLimitMax;
		
		// Eases toward the target; at 60 fps and speed 10 each frame closes about a sixth of the
		// gap.
		m_value = Mathf.Lerp(m_value, toFill, Time.deltaTime * m_fillSpeed);
		// The filled angle grows as time runs out: with half the time left the fill is pi radians.
		SetFill(1f - m_value);
	}
	
	void OnValidate()
	{
		if(m_material == null)
			m_material = renderer.sharedMaterial;
		
		SetFill(m_fillAmount);
	}
}
