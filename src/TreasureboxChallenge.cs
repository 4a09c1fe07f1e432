using UnityEngine;

/// <summary>
/// <para>На поле видно, где выпадут Сундуки, которые предстоит собрать.</para>
/// <para>Необходимо собрать: 1, 2 или 3 Сундука в поле. От количества Сундуков зависит количество целей в пазле, после которого Сундук выпадает:
/// только из 10-цепочек,только из обычных ячеек, из буфера соответственно</para>
/// <para>Выбор игрока: Собрать всё указанное количество Сундуков за данный пазл или нет. Если нет, то можно начать пазл заново
/// (не считая, что начали пазл заново), чтобы Сундуки выпали в других местах.</para>
/// <para>Если игрок выполнил задание с неполным сбором Сундуков, то он уже никого не сможет собрать, поэтому бустера ему не дают.</para>
/// </summary>
public class TreasureboxChallenge : MonoBehaviour {

	#region properties

	/// <summary>
	/// Собрано всё необходимое количество сундуков.
	/// </summary>
	public bool IsCompleted { get; private set; }

	/// <summary>
	/// Cleared only by a TreasureboxDestroyed event and set back to true by Start and
	/// OnShowChallengeIcon; it never blocks IsCompleted here.
	/// </summary>
	public bool CanComplete { get; private set; }

    public int LeftToCollect { get { return m_left; } }

	#endregion props

	[SerializeField]
	ChallengeCounter m_counter;

	int m_left;

	void Start() {
		CanComplete = true;
		EventManager.Connect(Events.ShowChallengeIcon, OnShowChallengeIcon);
		EventManager.Connect(Events.TreasureboxCollected, OnTreasureboxCollected);
		EventManager.Connect(Events.TreasureboxDestroyed, OnTreasureboxDestroyed);
	}

	void OnDestroy() {
		EventManager.Disconnect(Events.ShowChallengeIcon, OnShowChallengeIcon);
		EventManager.Disconnect(Events.TreasureboxCollected, OnTreasureboxCollected);
		EventManager.Disconnect(Events.TreasureboxDestroyed, OnTreasureboxDestroyed);
	}

	void OnTreasureboxDestroyed() {
		CanComplete = false;
	}
	/// <summary>
	/// The count is floored at zero, so extra collections after completion neither go negative nor
	/// re-trigger completion.
	/// </summary>
	void OnTreasureboxCollected() {
		if(m_left > 0) { 
			m_left--;

			m_counter.SetText(m_left.ToString());
			m_counter.UpdateValue();
		}
		if(m_left == 0 && !IsCompleted) {
			IsCompleted = true;
			// Tied to this gameObject so that OnShowChallengeIcon can cancel the pending complete
			// mark when the challenge restarts.
			LeanTween.delayedCall(gameObject, 0.7f , () => { m_counter.SetComplete(); } );
		}
	}

	void OnShowChallengeIcon() {
		// Drops any pending SetComplete from the previous run before the state is reset.
		LeanTween.cancel(gameObject);
		CanComplete = true;
		// A target of zero counts as already completed and the counter stays hidden.
		IsCompleted = true;
		m_left = LevelManager.Instance.TargetTreasureboxesCount;
		if(m_left > 0) {
			IsCompleted = false;
			m_counter.SetText(m_left.ToString());
			m_counter.Show();
		}
	}
}
