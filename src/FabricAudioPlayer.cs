/*
 * On Start, posts the configured Fabric event as PlaySound, with this game object as its source.
 */
using UnityEngine;
using Fabric;

public class FabricAudioPlayer : MonoBehaviour
{
    [SerializeField]
    private string m_FabricEventName ;

	// Use this for initialization
	void Start ()
	{
        Fabric.EventManager.Instance.PostEvent(m_FabricEventName, EventAction.PlaySound , gameObject);
	}
	
}
