// Stand-in for CFX_SpawnSystem (effects package pool): preloaded inactive instances handed out round-robin.
using System.Collections.Generic;
using UnityEngine;

public class CFX_SpawnSystem : MonoBehaviour
{
	/// <summary>Prefabs to pool, with the number of instances of each at the same index.</summary>
	public List<GameObject> objectsToPreload = new List<GameObject>();
	public List<int> objectsToPreloadTimes = new List<int>();

	static CFX_SpawnSystem s_instance;

	readonly Dictionary<GameObject, List<GameObject>> m_pools = new Dictionary<GameObject, List<GameObject>>();
	readonly Dictionary<GameObject, int> m_next = new Dictionary<GameObject, int>();

	void Awake()
	{
		s_instance = this;
		for (int i = 0; i < objectsToPreload.Count; i++)
		{
			GameObject prefab = objectsToPreload[i];
			List<GameObject> pool;
			if (!m_pools.TryGetValue(prefab, out pool))
			{
				pool = new List<GameObject>();
				m_pools[prefab] = pool;
				m_next[prefab] = 0;
			}
			for (int n = 0; n < objectsToPreloadTimes[i]; n++)
			{
				GameObject obj = (GameObject)Instantiate(prefab);
				obj.SetActive(false);
				obj.transform.parent = transform;
				pool.Add(obj);
			}
		}
	}

	/// <summary>
	/// The next pooled instance of the prefab, cycling through the pool; when activate is true it is
	/// (re)activated so its OnEnable runs again. Null for a prefab that wasn't preloaded.
	/// </summary>
	public static GameObject GetNextObject(GameObject sourceObj, bool activateObject = true)
	{
		List<GameObject> pool;
		if (s_instance == null || sourceObj == null || !s_instance.m_pools.TryGetValue(sourceObj, out pool) || pool.Count == 0)
			return null;
		int index = s_instance.m_next[sourceObj];
		s_instance.m_next[sourceObj] = (index + 1) % pool.Count;
		GameObject obj = pool[index];
		if (activateObject)
		{
			obj.SetActive(false);
			obj.SetActive(true);
		}
		return obj;
	}
}
