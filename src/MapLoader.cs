/*
 * Activates every object listed in the Inspector array when this component wakes.
 */
using UnityEngine;

public class MapLoader : MonoBehaviour 
{
	public GameObject[ ] m_objectToEnable;

	void Awake() 
	{
		m_objectToEnable.ForEach((x) =>
		                         {
									x.SetActive(true);
		});
	} 
}
