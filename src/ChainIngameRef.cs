using UnityEngine;

/// <summary>
/// Reference marker; visible in the editor but hidden at runtime.
/// </summary>
public class ChainIngameRef : MonoBehaviour {

	// Use this for initialization
	void Awake () {
        GetComponent<SpriteRenderer>().enabled = false;
	}

}
