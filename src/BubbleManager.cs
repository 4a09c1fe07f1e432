/*
 * Gathers the Bubble on each direct child in Awake and gives all of them the shared reset level
 * before any bubble's Start reads it.
 */
using UnityEngine;
using System.Collections.Generic;

public class BubbleManager : MonoBehaviour
{
	[SerializeField]
	private List<Bubble> m_bubbles;
	
	[SerializeField]
	private Transform m_resetLevelForBubbles;
	
	void Awake()
	{
		// Clearing drops inspector entries so the list matches the children exactly.
		m_bubbles.Clear();
		foreach (Transform child in transform)
		{
			m_bubbles.Add(child.GetComponent<Bubble>());
		}
		
		for (int i = 0; i < m_bubbles.Count; i++)
		{
			m_bubbles[i].SetResetLevel(m_resetLevelForBubbles);
		}
	}
	
	void Update()
	{
	}
}
