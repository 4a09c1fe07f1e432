using UnityEngine;
using System.Collections;

/// <summary>
/// Same delayed particle start and spin as FlyingHeart, plus a flag, a secondary effect toggle and
/// an item type that callers set and read back.
/// </summary>
public class FlyingReward : MonoBehaviour
{
	[SerializeField] private ParticleSystem m_particleSystem;
	[SerializeField] private ParticleSystem m_secondaryEffect;
	/// <summary>
	/// Once set, this stays true for the life of the instance; nothing here clears it.
	/// </summary>
	private bool m_lastFlyingEffect;

	private GameConfig.ItemTypes m_itemType;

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

		if(!m_particleSystem.isPlaying)
		{
			m_particleSystem.Play();
		}
	}

	public void Animate()
	{
		LeanTween.rotateLocal(gameObject, Vector3.forward * 740f, 0.5f);
	}

	public void SetLastFlying()
	{
		m_lastFlyingEffect = true;
	}

	public bool GetLastFlying()
	{
		return m_lastFlyingEffect;
	}

	public void SetShowSecondaryEffect(bool showEffect)
	{
		// Toggles the secondary effect's whole GameObject, not just its emission.
		m_secondaryEffect.gameObject.SetActive(showEffect);
	}

	public void SetItemType(GameConfig.ItemTypes itemType)
	{
		m_itemType = itemType;
	}

	public GameConfig.ItemTypes GetItemType()
	{
		return m_itemType;
	}
}
