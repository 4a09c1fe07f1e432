/*
 * Moves this object each frame to FollowTransform's position offset 0.1 along z, and deactivates
 * it on level reset; it subscribes in Awake and unsubscribes in OnDestroy so the event keeps no
 * destroyed listener.
 */
using UnityEngine;

public class BurnItemParticleHandler : MonoBehaviour {

    public Transform FollowTransform { get; set; }

	void Awake () {
        EventManager.Connect(Events.LevelReset, OnLevelReset);
	}

    void OnLevelReset()
    {
        // Deactivation stops Update, but the subscription stays until the object is destroyed.
        gameObject.SetActive(false);
    }

    void OnDestroy()
    {
        EventManager.Disconnect(Events.LevelReset, OnLevelReset);
    }

    void Update()
    {
        if (FollowTransform!= null)
        {
            transform.position = FollowTransform.position + Vector3.forward * 0.1f;
        }
    }
}
