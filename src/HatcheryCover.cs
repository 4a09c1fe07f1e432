using UnityEngine;

/// <summary>
/// The floor hatch over the hatchery. Open and Close play the cover's animator and take their
/// serialized time: IsOpened turns true when the opening has finished and stays true until the
/// closing has finished, which the level's OpenHatchery and WaitAfterMoveUpItems states wait on.
/// </summary>
[RequireComponent(typeof(Animator))]
public class HatcheryCover : MonoBehaviour
{
	enum CoverState
	{
		Closed,
		Opening,
		Opened,
		Closing
	}

	[SerializeField] private float m_openTime = 0.5f;
	[SerializeField] private float m_closeTime = 0.5f;

	private Animator m_animator;
	private CoverState m_state = CoverState.Closed;

	public bool IsOpened
	{
		get
		{
			return m_state == CoverState.Opened || m_state == CoverState.Closing;
		}
	}

	private void Awake()
	{
		m_animator = GetComponent<Animator>();
	}

	public void Open()
	{
		if (m_state == CoverState.Opened || m_state == CoverState.Opening)
			return;

		LeanTween.cancel(gameObject);
		m_state = CoverState.Opening;
		m_animator.SetTrigger("Open");
		LeanTween.delayedCall(gameObject, m_openTime, () => { m_state = CoverState.Opened; });
	}

	/// <summary>
	/// Closing a cover that is closed does nothing; the level closes it after every move up, opened
	/// or not.
	/// </summary>
	public void Close()
	{
		if (m_state == CoverState.Closed || m_state == CoverState.Closing)
			return;

		LeanTween.cancel(gameObject);
		// Closing straight from Opening still reads as opened until the cover is shut.
		m_state = CoverState.Closing;
		m_animator.SetTrigger("Close");
		LeanTween.delayedCall(gameObject, m_closeTime, () => { m_state = CoverState.Closed; });
	}

	/// <summary>
	/// Closed at once, for a level restart.
	/// </summary>
	public void Reset()
	{
		LeanTween.cancel(gameObject);
		m_state = CoverState.Closed;
		m_animator.Play("Closed");
	}
}
