/*
 * Tracks a challenge to make a set number of linked groups of at least a set length, counting
 * groups reported by the ModifiedItemGroupsProcessor on the same object. OnShowChallengeIcon
 * resets the count and shows the counter; when the level sets no long chains, it marks the
 * challenge complete at once.
 */
using UnityEngine;

[RequireComponent(typeof(ModifiedItemGroupsProcessor))]
public class LongChainChallenge : MonoBehaviour 
{
	[SerializeField]
	private ChallengeCounter m_counter;

	private int m_left;
	private TextMesh m_textLength;
	
	public bool IsCompleted { get; private set; }
	public bool IsChallengeEnabled 
	{ 
		get
		{
			return (LevelManager.Instance.LongChainsCount > 0);
		}
	}

	private void Start()
	{
		m_textLength = m_counter.transform.FindChildRecursively("LengthText").GetComponent<TextMesh>();
		var processor = GetComponent<ModifiedItemGroupsProcessor>();
		processor.OnGroup += HandleItemGroup;

		EventManager.Connect(Events.ShowChallengeIcon, OnShowChallengeIcon);
	}

	private void OnDestroy()
	{
		EventManager.Disconnect(Events.ShowChallengeIcon, OnShowChallengeIcon);
	}

	private void HandleItemGroup(int groupLength)
	{
		if (IsChallengeEnabled)
		{
			// Each qualifying group lowers the count by one until it reaches 0. Completion is
			// flagged only once, and the counter shows complete 0.7 s later.
			if (groupLength >= LevelManager.Instance.LongChainLength && m_left > 0)
			{
				--m_left;
				m_counter.SetText(m_left.ToString());
				m_counter.UpdateValue();
			}

			if (m_left == 0 && !IsCompleted)
			{
				HandleComplete();
				LeanTween.delayedCall(gameObject, 0.7f, () => 
					{
						m_counter.SetComplete();
					});
			}
		}
	}

	private void OnShowChallengeIcon()
	{
		// Cancels a pending complete display left from the previous run.
		LeanTween.cancel(gameObject);
		IsCompleted = true;
		m_left = LevelManager.Instance.LongChainsCount;

		if (IsChallengeEnabled)
		{
			IsCompleted = false;
			m_counter.SetText(m_left.ToString());
			m_counter.Show();
			m_textLength.text = LevelManager.Instance.LongChainLength.ToString();
		}
	}

	private void HandleComplete()
	{
		IsCompleted = true;
	}
}
