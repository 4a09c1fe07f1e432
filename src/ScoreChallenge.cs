/*
 * Shows a star-score challenge on levels without special goals. The counter displays the next star
 * limit, starting at bronze, and its back sprite moves to silver and then gold as
 * HandleScoreUpdated sees the score cross each limit. The challenge completes when gold is
 * crossed, or when bronze is crossed and neither a silver nor a gold sprite is set.
 */
using UnityEngine;

/// <summary>
/// Display star goals on level start for no stars goals level
/// </summary>
public class ScoreChallenge : MonoBehaviour
{
	#region Fields

	public bool IsCompleted { get; private set; }

	public bool IsChallengeEnabled {
		get {
			return !LevelManager.Instance.HasSpecialGoals();
		}
	}

	[SerializeField]
	private ChallengeCounter m_counter;
	[SerializeField]
	private Sprite m_backBronze;
	[SerializeField]
	private Sprite m_backSilver;
	[SerializeField]
	private Sprite m_backGold;

	private SpriteRenderer m_backRenderer;
	private int m_lastScore;

	#endregion

	# region MonoBehaviour Methods

	private void Start()
	{
		m_backRenderer = m_counter.transform.FindChildRecursively("Back").GetComponent<SpriteRenderer>();
		EventManager.Connect(Events.ShowChallengeIcon, OnShowChallengeIcon);
	}

	private void OnDestroy()
	{
		EventManager.Disconnect(Events.ShowChallengeIcon, OnShowChallengeIcon);
	}

	#endregion

	#region Methods

	private void OnShowChallengeIcon()
	{
		LeanTween.cancel(gameObject);

		IsCompleted = true;

		// The score at show time is the baseline for the crossing checks.
		m_lastScore = LevelManager.Instance.Score;
		m_backRenderer.sprite = m_backBronze;

		if (IsChallengeEnabled) {
			IsCompleted = false;
			m_counter.SetText(LevelManager.Instance.StarLimitBronze.ToString());
			m_counter.Show();
		}
	}

	public void HandleScoreUpdated()
	{
		int score = LevelManager.Instance.Score;
		// Each flag is true only on the update that crosses its limit. With bronze 100, silver 200
		// and gold 300, a jump from 90 to 250 sets bronze and silver, so the counter ends showing
		// 300 on the gold back.
		bool bronzeReached = score >= LevelManager.Instance.StarLimitBronze && m_lastScore < LevelManager.Instance.StarLimitBronze;
		bool silverReached = score >= LevelManager.Instance.StarLimitSilver && m_lastScore < LevelManager.Instance.StarLimitSilver;
		bool goldReached = score >= LevelManager.Instance.StarLimitGold && m_lastScore < LevelManager.Instance.StarLimitGold;

		if (m_backSilver && bronzeReached) {
			m_backRenderer.sprite = m_backSilver;
			m_counter.SetText(LevelManager.Instance.StarLimitSilver.ToString());
			m_counter.UpdateValue();
		}

		if (m_backGold && silverReached) {
			m_backRenderer.sprite = m_backGold;
			m_counter.SetText(LevelManager.Instance.StarLimitGold.ToString());
			m_counter.UpdateValue();
		}

		// && binds tighter than ||, so this reads as (no silver sprite and no gold sprite and
		// bronze crossed) or gold crossed.
		if (m_backSilver == null && m_backGold == null && bronzeReached || goldReached) {
			if (!IsCompleted) {
				m_counter.SetComplete();
				IsCompleted = true;
			}
		}

		m_lastScore = score;
	}

	#endregion
}
