/*
 * Sets the star particle system's start colour to one of the first two entries of a given list,
 * chosen at random.
 */
using UnityEngine;
using System.Collections.Generic;

public class VisualThemeParticleSystem : MonoBehaviour
{
	private ParticleSystem m_particleSystem;

	private void Awake()
	{
		m_particleSystem = GetComponent<ParticleSystem>();
	}
	
	public void SetStartColors( List<Color> startColors )
	{
		// Random.Range with ints excludes the upper bound, so the index is 0 or 1, and the list
		// needs at least two colours.
		m_particleSystem.startColor = startColors[ Random.Range( 0, 2 ) ];
	}
}
