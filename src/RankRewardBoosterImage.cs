using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A booster picture of the rank reward popup that flying booster fragments land on: each landing
/// plays its hit effect and counts one more. The boosters are granted before they fly, so the
/// counter only shows the landings since the picture was last shown.
/// </summary>
public class RankRewardBoosterImage : MonoBehaviour
{
	[SerializeField] private ParticleSystem m_effect;
	[SerializeField] private Text m_counterText;

	private int m_counter;

	private void OnEnable()
	{
		m_counter = 0;
		m_counterText.text = m_counter.ToString();
	}

	public void PlayEffect()
	{
		m_effect.Play();
	}

	public void IncreaseCounter()
	{
		m_counter++;
		m_counterText.text = m_counter.ToString();
	}
}
