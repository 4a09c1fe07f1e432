/*
 * Builds a physics chain from this object to m_connectedBody. Init spawns m_segmentsCount - 1
 * prefab copies evenly along the straight line, adds to this object a joint of the same type as
 * the prefab's, then links each segment to the next and the last to the connected body, with rest
 * lengths taken from the spawn spacing. Awake builds only when m_isEnabled is set, and other code
 * may call Init directly. OnDrawGizmos previews the same segment positions in the editor.
 */
using UnityEngine;

public class ChainJoint : MonoBehaviour {
	public bool m_isEnabled;

	public AnchoredJoint2D StartJoint {
		get {
			return m_startJoint;
		}
	}

	public Rigidbody2D m_connectedBody;
	
	public GameObject m_segmentPrefab;
	
	public Vector2 m_anchor;
	public Vector2 m_connectedAnchor;
	
	public int m_segmentsCount = 3;

	public Transform m_root;
	
	public GameObject[] m_segments;
	
	private AnchoredJoint2D m_startJoint;
	
	private void Awake() {
		if (!m_isEnabled) {
			return;
		}
		
		Init();
	}
	
	public void Init() {
		// A non-empty array marks the chain as built, so calling Init again does nothing.
		if (m_segments != null && m_segments.Length > 0) {
			// Initialized.
			return;
		}

		Vector3 start = m_connectedBody.transform.position;
		Vector3 startPos = transform.position;
		Vector3 toEnd = start - startPos;
		
		m_segments = new GameObject[m_segmentsCount];
		// This object is segment 0, so a count of 3 spawns two copies and makes three joints.
		m_segments[0] = gameObject;
		
		// Marks a chain built by a direct Init call as enabled too.
		m_isEnabled = true;
		// Adding by runtime type lets the chain use whichever AnchoredJoint2D subtype the prefab
		// carries.
		System.Type anchoredJointType = m_segmentPrefab.GetComponent<AnchoredJoint2D>().GetType();
		m_startJoint = (AnchoredJoint2D)gameObject.AddComponent(anchoredJointType);
		m_startJoint.collideConnected = m_segmentPrefab.GetComponent<AnchoredJoint2D>().collideConnected;
		
		for (int i = 1; i < m_segmentsCount; ++i) {
			// Segment i sits at i/count along the line; from (0,0) to (3,0) with count 3, copies
			// land at (1,0) and (2,0).
			GameObject segment = (GameObject)Instantiate(m_segmentPrefab, startPos + (toEnd * (((float)i)/(float)m_segmentsCount)), Quaternion.identity);
			segment.name = gameObject.name + "Segment" + i;
			if (m_root != null) {
				segment.transform.parent = m_root;
			}
			m_segments[i] = segment;
		}
		
		for (int i = 0; i < m_segmentsCount; ++i) {
			GameObject current = m_segments[i];
			
			// Segment 0 uses the joint added above; spawned segments use the joint they got from
			// the prefab.
			AnchoredJoint2D joint = i == 0 ? m_startJoint : current.GetComponent<AnchoredJoint2D>();
			joint.anchor = m_anchor;
			joint.connectedAnchor = m_connectedAnchor;
			
			// The last segment links to the connected body, closing the chain.
			GameObject nextSegment = (i + 1) >= m_segmentsCount ? m_connectedBody.gameObject : m_segments[i + 1];
			
			// Rest length equals the spawn spacing, so the chain starts unstretched.
			SetDistance(joint, Vector3.Distance(current.transform.position, nextSegment.transform.position));
			// Frequency is copied from the prefab; for non-spring joints it reads 0 and
			// SetFrequency ignores it.
			SetFrequency(joint, GetFrequency(m_segmentPrefab.GetComponent<AnchoredJoint2D>()));
			joint.connectedBody = nextSegment.GetComponent<Rigidbody2D>();
		}
	}

	/// <summary>
	/// Only distance and spring joints have a distance, so other joint types are left untouched.
	/// </summary>
	private void SetDistance(Component joint, float distance) {
		DistanceJoint2D distanceJoint = joint as DistanceJoint2D;
		if(distanceJoint) {
			distanceJoint.distance = distance;
		}
		
		SpringJoint2D springJoint = joint as SpringJoint2D;
		if(springJoint) {
			springJoint.distance = distance;
		}
	}
	
	private float GetFrequency(Component joint) {
		SpringJoint2D springJoint = joint as SpringJoint2D;
		return springJoint ? springJoint.frequency : 0;
	}
	
	private void SetFrequency(Component joint, float freq) {
		SpringJoint2D springJoint = joint as SpringJoint2D;
		if(springJoint) {
			springJoint.frequency = freq;
		}
	}
	
	private void OnDrawGizmos() {
		if (m_connectedBody != null) {
			Gizmos.color = Color.yellow;
			Gizmos.DrawLine(transform.position, m_connectedBody.transform.position);
			
			Vector3 toEnd = m_connectedBody.transform.position - transform.position;
			Gizmos.color = Color.yellow;
			for (int i = 1; i < m_segmentsCount; ++i) {
				// Uses the same i/count spacing as Init, so the spheres show where segments will
				// spawn.
				Vector3 pos = transform.position + (toEnd * ((float)i)/(float)m_segmentsCount);
				Gizmos.DrawSphere(pos, 0.025f);
			}
			
			Gizmos.color = Color.green;
			Gizmos.DrawSphere(transform.position, 0.04f);
			
			Gizmos.color = Color.red;
			Gizmos.DrawSphere(m_connectedBody.transform.position, 0.025f);
		}
	}
}
