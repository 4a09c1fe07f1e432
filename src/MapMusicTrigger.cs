/*
 * Posts the named Fabric play event when an object tagged MainCamera enters this trigger collider,
 * and, when m_stopOnExit is set, a stop event for that name when it leaves.
 */
using UnityEngine;
using Fabric;

public class MapMusicTrigger : MonoBehaviour 
{
	[SerializeField] private string m_fabricEventName;
	[SerializeField] private bool m_stopOnExit;

	void OnTriggerEnter(Collider other)
	{
		if (other.gameObject.CompareTag("MainCamera"))
		{
			Fabric.EventManager.Instance.PostEvent(m_fabricEventName, EventAction.PlaySound);
		}
	}
	
	void OnTriggerExit(Collider other)
	{
		if (m_stopOnExit && other.gameObject.CompareTag("MainCamera"))
		{
			Fabric.EventManager.Instance.PostEvent(m_fabricEventName, EventAction.StopSound);
		}
	}
}
