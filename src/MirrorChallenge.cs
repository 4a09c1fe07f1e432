/*
 * Tracks a mirror-clearing challenge. Each ShowChallengeIcon event counts the mirrors on the grid
 * and shows the counter only when there are some and the level requires clearing them; otherwise
 * it marks the challenge complete. Each MirrorCollected event counts down, and on reaching zero
 * marks the challenge complete and shows the completed counter 0.7 seconds later.
 */
using UnityEngine;
using LevelState = PuzzleData.LevelState;

/// <summary>
/// Display number of mirrors on-field for challenge
/// </summary>
public class MirrorChallenge : MonoBehaviour
{
	#region Fields

	public bool IsCompleted { get; private set; }

	[SerializeField]
	private ChallengeCounter m_counter;

	private int m_left;

	#endregion

	#region MonoBehaviour Methods

	private void Start()
	{
		EventManager.Connect(Events.ShowChallengeIcon, OnShowChallengeIcon);
		EventManager.Connect(Events.MirrorCollected, OnMirrorCollected);
	}

	private void OnDestroy()
	{
		EventManager.Disconnect(Events.ShowChallengeIcon, OnShowChallengeIcon);
		EventManager.Disconnect(Events.MirrorCollected, OnMirrorCollected);
	}

	# endregion

	#region Methods

	private void OnMirrorCollected()
	{
		// Collections after the count reaches zero change nothing.
		if (m_left > 0) {
			m_left--;
			m_counter.SetText(m_left.ToString());
			m_counter.UpdateValue();
		}

		if (m_left == 0 && !IsCompleted) {
			IsCompleted = true;
			LeanTween.delayedCall(gameObject, 0.7f, () => m_counter.SetComplete());
		}
	}

	private void OnShowChallengeIcon()
	{
		// Cancels a completion display that is still pending.
		LeanTween.cancel(gameObject);

		IsCompleted = true;

		m_left = LevelManager.Instance.Grid.CountCellItems<MirrorItem>();
		if (m_left > 0 && LevelManager.Instance.ClearAllMirrors) {
			IsCompleted = false;
			m_counter.SetText(m_left.ToString());
			m_counter.Show();
		}
	}

	#endregion
}
