/*
 * Swaps this object's renderer material to one of four Inspector-assigned challenge materials,
 * with one public method per challenge kind; whichever method was called last decides the shown
 * material.
 */
using UnityEngine;

public class MapChallengeIcon : MonoBehaviour
{

	[SerializeField] 
	private Material m_scoreChallengeMaterial;

	[SerializeField] 
	private Material m_mirrorChallengeMaterial;
	
	[SerializeField] 
	private Material m_treasureboxChallengeMaterial;

	[SerializeField]
	private Material m_heroChallengeMaterial;

	public void SetScore()
	{
		this.renderer.material = m_scoreChallengeMaterial;
	}

	public void SetMirror()
	{
		this.renderer.material = m_mirrorChallengeMaterial;
	}
	
	public void SetTreasurebox()
	{
		this.renderer.material = m_treasureboxChallengeMaterial;
	}

	public void SetHeroChallenge()
	{
		this.renderer.material = m_heroChallengeMaterial;
	}
}
