using UnityEngine;
using System.Collections;

public class MirrorFragment :  MonoBehaviour
{
	[SerializeField]
	private ParticleSystem m_particleSystem;
	private TrailRenderer m_trailRenderer;
	[SerializeField]
	private float m_trailTime = 0.2f;

	void Awake()
	{
		m_trailRenderer = GetComponent<TrailRenderer>();
		// Connected in Awake rather than OnEnable, so a fragment disabled by a reset stays
		// subscribed.
		EventManager.Connect(Events.LevelReset, OnLevelReset);
	}

	void OnDestroy()
	{
		EventManager.Disconnect(Events.LevelReset, OnLevelReset);
	}

	void OnLevelReset()
	{
		gameObject.SetActive(false);
	}

	void OnEnable()
	{
		// Restores the trail length each time the fragment is enabled.
		m_trailRenderer.time = m_trailTime;
	}

	void OnDisable()
	{
		// OnEnable overwrites this value, so it only lasts while the fragment is disabled.
		m_trailRenderer.time = -1f;
	}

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
		yield return new WaitForSeconds(delayedTime);
		
		// Skipping Play while the system is already playing keeps repeated calls from restarting
		// it.
		if(!m_particleSystem.isPlaying)
		{
			m_particleSystem.Play();
		}
	}

	public void Animate()
	{
		// Spins to 740 degrees about local Z in half a second, two full turns plus 20 from zero.
		LeanTween.rotateLocal(gameObject, Vector3.forward * 740f, 0.5f);
	}
}
