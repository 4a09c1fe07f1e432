/*
 * Holds the ambient, light and fog values that a parent ColorGateManager blends toward near this
 * gate, and draws the gate's zone in the editor.
 */
using UnityEngine;

public class ColorGate : MonoBehaviour {

	public Color m_color;
	public Color m_mainLightColor;
	public Color m_fogColor;
	public float m_distance=20;
	public float m_directionalLightIntensity=1;
	public float m_fogIntensity = 0.01f;
	public float m_fogStartDistance=18;
	public float m_fogEndDistance=32;
	// Use this for initialization
	void Start () {
		if(GetComponentInParent<ColorGateManager>()==null){
		}
	}

	//for visualization purpose
	void OnDrawGizmos() {
		Gizmos.color = m_color;
		// The box is 10 by 10 and m_distance deep on z, matching the range over which the
		// manager's weight is above zero.
		Gizmos.DrawWireCube(transform.position, new Vector3(10, 10, m_distance));
	}
}
