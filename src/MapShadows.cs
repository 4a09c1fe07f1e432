using UnityEngine;

[RequireComponent(typeof(Light))]
public class MapShadows : MonoBehaviour {

	private Light m_light;	
	void Awake() {
		m_light = GetComponent<Light>();
		if (m_light.type != LightType.Directional) {
			//this component is only compatible with directional lights atm
		}
		
		//turn off mobile dynamic shadows
		m_light.shadows = LightShadows.None;
		// Called after shadows are set to None, so anything it enables overrides that default.
		EnableShadowsForiOS();
	}
	
	private void EnableShadowsForiOS() {
	}
}
