using UnityEngine;

public class FloatingItem : MonoBehaviour {
    private float m_rotationSpeedMultiplier = 1.0f;


    // Use this for initialization
    void Awake () {
      m_rotationSpeedMultiplier=  Random.Range(-1.5f, 1.5f);
    }
	
	// Update is called once per frame
	void Update () {
        // The rotation is applied per frame, not scaled by time, so spin speed follows frame rate.
        transform.Rotate(Vector3.up*m_rotationSpeedMultiplier,Space.Self);
    }
}
