using UnityEngine;
using System.Collections;

public class FlyingHeart : MonoBehaviour
{
	[SerializeField] private ParticleSystem m_particleSystem;

	/// <summary>
	/// Plays the specified particle on target.
	/// </summary>
	/// <param name="targetPos">Target position.</param>
	/// <param name="delay">Delay.</param>
	public void PlayEffectOnTarget(Vector3 targetPos, float delay)
	{
		StartCoroutine(StartParticleShow(targetPos, delay));
	}

	/// <summary>
	/// Starts the particle move.
	/// </summary>
	/// <returns>The particle move.</returns>
	/// <param name="targetPos">Target position.</param>
	/// <param name="delayedTime">Delayed time.</param>
	IEnumerator StartParticleShow(Vector3 targetPos, float delayedTime)
	{
		// The wait runs on scaled time, so it stretches or pauses with Time.timeScale.
		yield return new WaitForSeconds(delayedTime);

		// Skipping Play while the system is already playing keeps repeated calls from restarting
		// the running effect.
		if(!m_particleSystem.isPlaying)
		{
			m_particleSystem.Play();
		}
	}

	public void Animate()
	{
		// Spins to 740 degrees about local Z in half a second; from zero that is two full turns
		// plus 20 degrees.
		LeanTween.rotateLocal(gameObject, Vector3.forward * 740f, 0.5f);
	}
}
