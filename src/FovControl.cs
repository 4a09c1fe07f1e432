/*
 * Sets the vertical field of view at Start so the horizontal view equals m_refFov at any aspect
 * ratio.
 */
using UnityEngine;

[ExecuteInEditMode]
public class FovControl : MonoBehaviour {
	public float m_refFov = 45.0f;
		// Use this for initialization
	void Start () {
		SetFov();
	}
	void SetFov(){
		Camera cam = GetComponent<Camera>();
		float aspect=(float)cam.pixelWidth/cam.pixelHeight;
		
		float fovInRads = m_refFov * Mathf.Deg2Rad * 0.5f;
		float tanHalfRefAspect = Mathf.Tan(fovInRads) ;
		// For example, m_refFov 90 at aspect 2 gives 2·atan(0.5), about 53.1 degrees.
		float newFov = Mathf.Atan(tanHalfRefAspect/aspect) * Mathf.Rad2Deg * 2 ; 

		cam.fieldOfView=newFov;
	}
}
