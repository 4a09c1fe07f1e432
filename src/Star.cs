/*
 * Switches a star's Animator between Idle and Burst, posting a collect sound on burst and playing
 * particles when turned gold.
 */
using UnityEngine;

public class Star : MonoBehaviour {

	public ParticleSystem m_particles;

	public void Reset()
	{
		GetComponent<Animator>().Play("Idle");
	}
	
	public void Burst()
	{
		GetComponent<Animator>().Play("Burst");

		Fabric.EventManager.Instance.PostEvent("Play/UI/Star/Collect");
	}
	
	private void OnStarTurnedGold()
	{
		m_particles.Play();
	}
}
