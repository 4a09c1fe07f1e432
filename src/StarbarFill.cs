/*
 * Places random star-bar items on the child transforms of m_itemPositionsParent. The slots are
 * gathered and jittered on Awake, and again whenever LevelReset is sent. FillItemsByRandom then
 * replaces each slot's children with one randomly chosen, randomly scaled prefab.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class StarbarFill : MonoBehaviour
{
	[SerializeField] private GameObject m_b1;
	[SerializeField] private GameObject m_b2;
	[SerializeField] private GameObject m_b3;
	[SerializeField] private GameObject m_b4;
	[SerializeField] private GameObject m_b5;

	/*STARBAR */
	[SerializeField] private List<GameObject> m_items;
	[SerializeField] private Transform m_itemPositionsParent;

	private List<Transform> m_itemPositions = new List<Transform>();
	private List<GameObject> m_itemsGenerated = new List<GameObject>();
	/*END STARBAR */

	private void Awake()
	{
		CollectPositions();
		RandomizePositions();
	}

	private void Start()
	{
		// Paired with the Disconnect in OnDestroy so the static event registry stops holding this
		// component.
		EventManager.Connect(Events.LevelReset, ResetStarbarFill);
	}

	private void OnDestroy()
	{
		EventManager.Disconnect(Events.LevelReset, ResetStarbarFill);
	}

	//STARBAR BELOW 

	public void ResetStarbarFill()
	{
		CollectPositions();
		RandomizePositions();
	}

	private void CollectPositions()
	{
		m_itemPositions.Clear();

		// Iterating a Transform yields its direct children only; every child must carry a
		// StarbarFillItem for RandomizePositions to succeed.
		foreach (Transform transform in m_itemPositionsParent)
		{
			m_itemPositions.Add(transform);
		}
	}

	private void RandomizePositions()
	{
		for (int index = 0; index < m_itemPositions.Count; index++)
		{
			m_itemPositions[index].GetComponent<StarbarFillItem>().RandomizePosition();
		}
	}

	public void FillItemsByRandom()
	{
		m_itemsGenerated.Clear();
		GameObject go;

		for (int index = 0; index < m_itemPositions.Count; index++)
		{
			foreach (Transform childTransform in m_itemPositions[index])
			{
				// Destroy is deferred to the end of the frame, so the old children still exist
				// while the new item is added.
				Destroy(childTransform.gameObject);
			}

			// Integer Random.Range excludes its upper bound, so the index stays within 0 to
			// Count-1; an empty m_items throws.
			go = Instantiate(m_items[UnityEngine.Random.Range(0, m_items.Count)], m_itemPositions[index].position, Quaternion.identity) as GameObject;
			// The same factor on all axes keeps the item's proportions, between 40% and 100% of
			// the prefab size.
			float scale = UnityEngine.Random.Range(0.4f, 1.0f);
			go.transform.localScale = new Vector3(scale, scale, scale);
			go.transform.parent = m_itemPositions[index];
			m_itemsGenerated.Add(go);
		}
	}
	//STARBAR ABOVE
}
