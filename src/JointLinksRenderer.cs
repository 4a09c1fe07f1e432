/*
 * Draws one sprite per 2D joint and turns it each frame so its local x axis points at the joint's
 * connected body. Start takes m_joints from the inspector or else this object's own Joint2D
 * components, and creates a child SpriteRenderer per joint at m_localOffsetZ, using
 * m_linkSprites[i] where present and m_linkSprite otherwise.
 */
using UnityEngine;

public class JointLinksRenderer : MonoBehaviour {
	public Sprite m_linkSprite;
	public Sprite[] m_linkSprites;

	public Joint2D[] m_joints;
	private SpriteRenderer[] m_jointSprites;
	private const string linkName = "JointSprite";
	public float m_localOffsetZ = -0.1f;
	
	void Start () {
		if (m_joints == null || m_joints.Length == 0) {
			m_joints = GetComponents<Joint2D>();
		}
		
		m_jointSprites = new SpriteRenderer[m_joints.Length];
		for (int i = 0; i < m_jointSprites.Length; ++i) {
			// Index i in the name keeps the children distinguishable.
			m_jointSprites[i] = new GameObject(linkName + i, new System.Type[]{typeof(SpriteRenderer)}).GetComponent<SpriteRenderer>();
			m_jointSprites[i].transform.parent = transform;
			m_jointSprites[i].transform.localPosition = Vector3.forward * m_localOffsetZ;
			m_jointSprites[i].transform.localRotation = Quaternion.identity;
			if (m_linkSprites != null && i < m_linkSprites.Length) {
				m_jointSprites[i].sprite = m_linkSprites[i];
			}
			else {
				m_jointSprites[i].sprite = m_linkSprite;
			}

			if ( m_joints[i].connectedBody)
			{
				Vector3 wsEnd = m_joints[i].connectedBody.transform.position;
				Vector3 toEnd = wsEnd - m_joints[i].transform.position;
				// The sprite is assumed to point along +x, so rotating right onto the direction
				// aims it at the connected body.
				m_jointSprites[i].transform.rotation = Quaternion.FromToRotation(Vector3.right, toEnd.normalized);
			}
		}
	}
	
	void Update(){
		Vector3 position = transform.position;
		for (int i = 0; i < m_joints.Length; ++i) {
			Joint2D joint = m_joints[i];
			// A joint without a connected body keeps its sprite's last rotation.
			if (joint.connectedBody) {
				Vector3 wsEnd = joint.connectedBody.transform.position;
				// Update measures from this object while Start measured from the joint's own
				// object; these agree when the joints sit on this object.
				Vector3 toEnd = wsEnd - position;
				m_jointSprites[i].transform.rotation = Quaternion.FromToRotation(Vector3.right, toEnd.normalized);
			}
		}
	}
}
