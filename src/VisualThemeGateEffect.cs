/*
 * On wake, sets the material's tint colour to the serialized gate colour.
 */
using UnityEngine;

public class VisualThemeGateEffect : MonoBehaviour
{
	[SerializeField] private Color m_gateEffectTintColor;

	void Awake ()
	{
		renderer.material.SetColor( "_TintColor", m_gateEffectTintColor );
	}
}
