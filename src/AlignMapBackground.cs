/*
 * Stacks background sprites vertically by the index parsed from the object's name, shifted down by
 * the camera's orthographicSize.
 */
using UnityEngine;

using Utils;

public class AlignMapBackground : MonoBehaviour
{
	
	void Awake ()
	{
		int index = System.Int32.Parse(this.gameObject.name.Remove(0,10));
		float y = index * GetComponent<SpriteRenderer> ().bounds.size.y;

        transform.localPosition = new Vector3(0, y - Camera.main.orthographicSize * 2.0f / 2.0f, 0.0f);
	}
}
