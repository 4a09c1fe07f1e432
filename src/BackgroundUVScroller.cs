/*
 * Each ScrollUV call flips the forward flag and raises the scroll flag.
 */
using UnityEngine;

public class BackgroundUVScroller : MonoBehaviour {
	bool m_scrollUV=false;
	bool m_forward=false;
	Vector2 m_uvOffset=new Vector2(0,-0.1f);

	void ScrollUV(){
		m_forward=!m_forward;
		m_scrollUV=true;
	}
}
