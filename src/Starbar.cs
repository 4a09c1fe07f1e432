using UnityEngine;

/// <summary>
/// The level's score bar. Its fill grows along the bar's x axis towards Score / StarLimitGold, and
/// the star marks (bronze, silver, gold) sit at their limits and burst when the fill passes them.
/// LevelManager plays the "StarbarHitTheRoofShake" clip on this object's Animation.
/// </summary>
[RequireComponent(typeof(Animation))]
public class Starbar : MonoBehaviour
{
	[SerializeField] private Transform m_fill;
	[Tooltip("Length of the full fill, in this object's local units; the fill's origin is the empty end")]
	[SerializeField] private float m_length = 4.0f;
	[SerializeField] private StarbarFill m_fillItems;
	[SerializeField] private Star[] m_stars = new Star[0];
	[Tooltip("Fill change per second (1 = the whole bar)")]
	[SerializeField] private float m_fillSpeed = 1.0f;
	[SerializeField] private float m_scaleUp = 1.05f;
	[SerializeField] private float m_scaleUpTime = 0.1f;

	private float m_progress;
	private float m_shownProgress;
	private int m_starsReached;
	private int m_layoutGold = -1;
	private Vector3 m_baseScale;
	private float m_fillBaseScaleX;

	/// <summary>
	/// The fill's leading edge, where collected diamonds fly to.
	/// </summary>
	public Vector3 BurnedDiamondsTargetPosition
	{
		get
		{
			return transform.TransformPoint(m_fill.localPosition + Vector3.right * (m_length * m_shownProgress));
		}
	}

	private void Awake()
	{
		m_baseScale = transform.localScale;
		m_fillBaseScaleX = m_fill.localScale.x;
		SetFill(0);
	}

	private void Start()
	{
		EventManager.Connect(Events.StarbarScoreUpdated, OnScoreUpdated);
		EventManager.Connect(Events.StarbarGotItem, OnGotItem);
		EventManager.Connect(Events.StarbarScaleUp, OnScaleUp);
		EventManager.Connect(Events.LevelReset, OnLevelReset);
		OnScoreUpdated();
	}

	private void OnDestroy()
	{
		EventManager.Disconnect(Events.StarbarScoreUpdated, OnScoreUpdated);
		EventManager.Disconnect(Events.StarbarGotItem, OnGotItem);
		EventManager.Disconnect(Events.StarbarScaleUp, OnScaleUp);
		EventManager.Disconnect(Events.LevelReset, OnLevelReset);
	}

	private void Update()
	{
		// The limits are known once the level data is loaded, which may be after this Start.
		if (m_layoutGold != LevelManager.Instance.StarLimitGold)
		{
			LayoutStars();
		}

		if (m_shownProgress != m_progress)
		{
			SetFill(Mathf.MoveTowards(m_shownProgress, m_progress, m_fillSpeed * Time.deltaTime));
		}

		// Stars burst in order as the shown fill reaches their marks.
		while (m_starsReached < m_stars.Length && StarLimit(m_starsReached) > 0 &&
			m_shownProgress >= StarFraction(m_starsReached))
		{
			m_stars[m_starsReached].Burst();
			m_starsReached++;
		}
	}

	private void OnScoreUpdated()
	{
		int gold = LevelManager.Instance.StarLimitGold;
		m_progress = gold > 0 ? Mathf.Clamp01((float)LevelManager.Instance.Score / gold) : 0;
	}

	private void OnGotItem()
	{
		OnScoreUpdated();
		if (m_fillItems != null)
		{
			m_fillItems.FillItemsByRandom();
		}
	}

	/// <summary>
	/// A short pulse of the whole bar; a new pulse restarts from the rest scale.
	/// </summary>
	private void OnScaleUp()
	{
		LeanTween.cancel(gameObject);
		transform.localScale = m_baseScale;
		LeanTween.scale(gameObject, m_baseScale * m_scaleUp, m_scaleUpTime).setEase(LeanTweenType.easeOutQuad).setOnComplete(() =>
		{
			LeanTween.scale(gameObject, m_baseScale, m_scaleUpTime).setEase(LeanTweenType.easeInSine);
		});
	}

	private void OnLevelReset()
	{
		LeanTween.cancel(gameObject);
		transform.localScale = m_baseScale;
		m_progress = 0;
		m_starsReached = 0;
		SetFill(0);
		for (int i = 0; i < m_stars.Length; i++)
		{
			m_stars[i].Reset();
		}
		LayoutStars();
	}

	private void SetFill(float progress)
	{
		m_shownProgress = progress;
		Vector3 scale = m_fill.localScale;
		scale.x = m_fillBaseScaleX * progress;
		m_fill.localScale = scale;
	}

	/// <summary>
	/// Places each star mark along the bar at its limit's share of the gold limit.
	/// </summary>
	private void LayoutStars()
	{
		m_layoutGold = LevelManager.Instance.StarLimitGold;
		for (int i = 0; i < m_stars.Length; i++)
		{
			Vector3 position = m_stars[i].transform.localPosition;
			position.x = m_fill.localPosition.x + m_length * StarFraction(i);
			m_stars[i].transform.localPosition = position;
		}
	}

	private int StarLimit(int index)
	{
		switch (index)
		{
			case 0:
				return LevelManager.Instance.StarLimitBronze;
			case 1:
				return LevelManager.Instance.StarLimitSilver;
			default:
				return LevelManager.Instance.StarLimitGold;
		}
	}

	private float StarFraction(int index)
	{
		int gold = LevelManager.Instance.StarLimitGold;
		return gold > 0 ? Mathf.Clamp01((float)StarLimit(index) / gold) : 0;
	}
}
