using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One reward slot of the rank reward popup: an item's picture and count, or coins. It keeps the
/// item reward so the popup can find the slot a reward flies from.
/// </summary>
public class StarTrackRewardItemUI : MonoBehaviour
{
	[SerializeField] private Image m_icon;
	[SerializeField] private Text m_countText;
	[SerializeField] private Sprite m_coinSprite;

	private GameConfig.RankRewardInfo m_rewardInfo;

	/// <summary>Null while the slot shows coins.</summary>
	public GameConfig.RankRewardInfo RewardInfo
	{
		get { return m_rewardInfo; }
	}

	public void SetRankRewardInfo(GameConfig.RankRewardInfo info, Sprite icon)
	{
		m_rewardInfo = info;
		m_icon.sprite = icon;
		m_countText.text = info.count.ToString();
	}

	public void SetCoinReward(int coins)
	{
		m_rewardInfo = null;
		gameObject.SetActive(true);
		m_icon.sprite = m_coinSprite;
		m_countText.text = coins.ToString();
	}
}
