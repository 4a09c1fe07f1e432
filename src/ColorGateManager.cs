/*
 * Blends ambient light, main light colour and intensity, and fog settings toward the ColorGate
 * children nearest the main camera along z. Setup, run from Start, caches the gates, their
 * transforms, a weight array and the main camera. Update also runs in the editor because of
 * ExecuteInEditMode.
 */
using UnityEngine;
using UnityEngine.Rendering;

[ExecuteInEditMode]
public class ColorGateManager : MonoBehaviour {
	ColorGate[] m_colorGateChildren;
	Transform[] m_colorGateChildrenTransforms;
	float[] m_weights;
	[SerializeField] Light m_mainLight;
	Transform m_mainCamera;
	// Use this for initialization
	void Start () {
		Setup ();
	}
	
	void Setup(){
		m_colorGateChildren = GetComponentsInChildren<ColorGate>();
		m_colorGateChildrenTransforms=new Transform[m_colorGateChildren.Length];
		for(int i=0; i<m_colorGateChildren.Length;i++){
			m_colorGateChildrenTransforms[i]=m_colorGateChildren[i].transform;
		}
		m_weights=new float[m_colorGateChildren.Length];

		m_mainCamera = Camera.main.transform;
	}
	// Update is called once per frame
	void Update () {
		// Nothing runs until Setup has filled the arrays.
		if(m_colorGateChildren!=null) {
			for(int i=0; i<m_colorGateChildren.Length;i++){
			float distance = Mathf.Abs(m_mainCamera.position.z - m_colorGateChildrenTransforms[i].position.z);
			// The weight is 1 at the gate and falls linearly to 0 at half the gate's m_distance.
			// For example, with m_distance 20 and the camera 5 units away, the weight is 1 - 5/10
			// = 0.5.
			float clampedDistance=Mathf.Clamp01(1-(distance/(m_colorGateChildren[i].m_distance*0.5f)));
			m_weights[i]= clampedDistance;
			}
			
			
			// Each gate lerps from the current settings, so the effect builds up frame by frame
			// and later gates in the array pull last. A weight of 0 leaves a setting unchanged.
			for(int i=0; i<m_colorGateChildren.Length;i++){
				RenderSettings.ambientLight=Vector4.Lerp(RenderSettings.ambientLight,m_colorGateChildren[i].m_color,m_weights[i]);
				m_mainLight.color=Vector4.Lerp(m_mainLight.color,m_colorGateChildren[i].m_mainLightColor,m_weights[i]);
				m_mainLight.intensity=Mathf.Lerp(m_mainLight.intensity,m_colorGateChildren[i].m_directionalLightIntensity,m_weights[i]);
				RenderSettings.fogDensity = Mathf.Lerp(RenderSettings.fogDensity,m_colorGateChildren[i].m_fogIntensity,m_weights[i]);
				RenderSettings.fogColor=Vector4.Lerp(RenderSettings.fogColor,m_colorGateChildren[i].m_fogColor,m_weights[i]);
				RenderSettings.fogStartDistance = Mathf.Lerp(RenderSettings.fogStartDistance, m_colorGateChildren[i].m_fogStartDistance,m_weights[i]);
				RenderSettings.fogEndDistance = Mathf.Lerp(RenderSettings.fogEndDistance, m_colorGateChildren[i].m_fogEndDistance,m_weights[i]);
				// Fog stays on only while the blended density is above zero.
				RenderSettings.fog = (RenderSettings.fogDensity > 0.0f);
			}
		}
	}
}
