/*
 * Shows the rewards for a newly reached rank and plays them out when the player claims them.
 * UpdateModel stores the rank, its index and a connection flag, and UpdateView fills the reward
 * item widgets from that rank. ClaimReward grants the non-life items at once, then takes one of
 * four paths: booster flights after a background animation, flights for every reward when lives
 * are included and the flag is set, one flight per coin for coin-only ranks, or an immediate
 * close. Each flight instantiates an effect prefab and tweens it to a booster target or a HUD
 * counter. The flight marked last schedules Close one second after it lands.
 */
using Fabric;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PopupRankReward : PopupBase
{
	[SerializeField]
	private GameObject m_rewardInfoContent;

	[SerializeField]
	private RectTransform m_buttonClaim;

	[SerializeField]
	private Text m_rankReachedText;

	/// <summary>
	/// Reward widgets; the coin-only branch of UpdateRewardVisuals addresses indices 0 to 2
	/// directly.
	/// </summary>
	[SerializeField]
	private List<StarTrackRewardItemUI> m_rankRewardItems;

	/// <summary>
	/// Indexed 0 prismatic, 1 golden hammer, 2 midas touch, 3 extra life; filled in Awake.
	/// </summary>
	private Sprite[] m_rewardImages;

	/// <summary>
	/// Same order as m_rewardImages for indices 0 to 3, and index 4 is the coin flight prefab.
	/// </summary>
	private GameObject[] m_rewardEffectPrefabs;

	[SerializeField]
	private RectTransform m_rewardsBackground;

	[SerializeField]
	private RankRewardBoosterImage m_boosterFlyTargetPrismatic;

	[SerializeField]
	private RankRewardBoosterImage m_boosterFlyTargetGoldenHammer;

	[SerializeField]
	private RankRewardBoosterImage m_boosterFlyTargetMidasTouch;

	/// <summary>
	/// Added along Vector3.forward to each fragment's start position, so the default of -0.1 lowers
	/// z by 0.1.
	/// </summary>
	[SerializeField]
	private float m_fragmentOffsetZ = -0.1f;

	private GameConfig.Rank m_rankInfo;

	private int m_rankIndex;

	/// <summary>
	/// Gates the life and coin flight paths in ClaimReward; when it is false those cases just
	/// close.
	/// </summary>
	private bool m_isConnected;

	protected override void Awake()
	{
		base.Awake();
		// Both arrays are taken from PuzzleData, and the switches below index into them by item
		// type.
		m_rewardImages = PuzzleData.Instance.m_rankRewardImages;
		m_rewardEffectPrefabs = PuzzleData.Instance.m_flyingRewards;
	}

	private Sprite GetSpriteForRewardItemType(GameConfig.ItemTypes itemType)
	{
		switch (itemType)
		{
		case GameConfig.ItemTypes.Prismatic:
			return m_rewardImages[0];
		case GameConfig.ItemTypes.GoldenHammer:
			return m_rewardImages[1];
		case GameConfig.ItemTypes.MidasTouch:
			return m_rewardImages[2];
		case GameConfig.ItemTypes.ExtraLife:
			return m_rewardImages[3];
		// Any item type outside the four rewards gets no sprite.
		default:
			return null;
		}
	}

	private GameObject GetEffektPrefabFOrRewardItemType(GameConfig.ItemTypes itemType)
	{
		switch (itemType)
		{
		case GameConfig.ItemTypes.Prismatic:
			return m_rewardEffectPrefabs[0];
		case GameConfig.ItemTypes.GoldenHammer:
			return m_rewardEffectPrefabs[1];
		case GameConfig.ItemTypes.MidasTouch:
			return m_rewardEffectPrefabs[2];
		case GameConfig.ItemTypes.ExtraLife:
			return m_rewardEffectPrefabs[3];
		default:
			return null;
		}
	}

	private void UpdateRewardVisuals()
	{
		// Re-enables claiming each time the view is built, because ClaimReward disables the
		// button.
		m_buttonClaim.GetComponent<Button>().interactable = true;
		// The index is zero-based but shown one-based, so rank index 4 reads as rank 5.
		m_rankReachedText.text = string.Format(SingletonMonoBehaviour<Localizer>.Instance.Resolve("TID_RANK_REWARD_HEADLINE").translation, m_rankIndex + 1);
		if (m_rankInfo.rewards != null && m_rankInfo.rewards.Count > 0)
		{
			for (int i = 0; i < m_rankRewardItems.Count; i++)
			{
				// Widget i shows reward i and unused widgets are hidden. If there are more rewards
				// than widgets, the extra rewards are not displayed.
				if (m_rankInfo.rewards.Count > i)
				{
					m_rankRewardItems[i].gameObject.SetActive(true);
					m_rankRewardItems[i].SetRankRewardInfo(m_rankInfo.rewards[i], GetSpriteForRewardItemType(m_rankInfo.rewards[i].itemType));
				}
				else
				{
					m_rankRewardItems[i].gameObject.SetActive(false);
				}
			}
		}
		else if (m_rankInfo.coins > 0)
		{
			// The coin-only case uses the first widget for the amount and hides the next two, so
			// it needs at least three widgets.
			m_rankRewardItems[0].SetCoinReward(m_rankInfo.coins);
			m_rankRewardItems[1].gameObject.SetActive(false);
			m_rankRewardItems[2].gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Returns the first widget whose reward type matches, or null if none does. Powerup flights
	/// start from this position.
	/// </summary>
	public Transform GetTransformForItemType(GameConfig.ItemTypes itemType)
	{
		for (int i = 0; i < m_rankRewardItems.Count; i++)
		{
			if (m_rankRewardItems[i].RewardInfo.itemType == itemType)
			{
				return m_rankRewardItems[i].transform;
			}
		}
		return null;
	}

	public void UpdateModel(GameConfig.Rank rank, int rankIndex, bool isConnected)
	{
		m_rankInfo = rank;
		m_rankIndex = rankIndex;
		m_isConnected = isConnected;
	}

	protected override void UpdateView()
	{
		base.UpdateView();
		UpdateRewardVisuals();
	}

	/// <summary>
	/// Runs on every close, whichever path led to it.
	/// </summary>
	protected override void OnEnterClosed(FSM.State state)
	{
		base.OnEnterClosed(state);
		Fabric.EventManager.Instance.PostEvent("Play/UI/Reward/Claim", EventAction.PlaySound);
		EventManager.SendSimpleEvent(Events.StarTrackRankRewardPopupClosed);
	}

	private void ClaimRewardInternalBoosters()
	{
		// Rewards start one second apart: the first at 1 second, the second at 2 seconds, and so
		// on.
		float delay = 0f;
		if (m_rankInfo.rewards != null && m_rankInfo.rewards.Count > 0)
		{
			for (int i = 0; i < m_rankInfo.rewards.Count; i++)
			{
				delay += 1f;
				// Only the last reward is flagged as last, and booster flights also play the
				// background close animation.
				CreateFlyingEffectPowerup(m_rankInfo.rewards[i].itemType, m_rankInfo.rewards[i].count, delay, m_rankInfo.rewards.Count - 1 == i, true);
			}
		}
	}

	private void ClaimRewardInternalLifes()
	{
		float delay = 0f;
		if (m_rankInfo.rewards != null && m_rankInfo.rewards.Count > 0)
		{
			for (int i = 0; i < m_rankInfo.rewards.Count; i++)
			{
				delay += 1f;
				// Same timing as the booster path but without the background close animation.
				// Every reward gets flights here, not only lives.
				CreateFlyingEffectPowerup(m_rankInfo.rewards[i].itemType, m_rankInfo.rewards[i].count, delay, m_rankInfo.rewards.Count - 1 == i);
			}
		}
	}

	private void ClaimRewardInternalCoins()
	{
		// One flight per coin, 0.05 seconds apart, so 40 coins start their last flight at 2.0
		// seconds.
		float delay = 0f;
		if (m_rankInfo.coins > 0)
		{
			for (int i = 0; i < m_rankInfo.coins; i++)
			{
				delay += 0.05f;
				// With a count of 1, the per-call stagger is zero and the i == 1 branch in
				// CreateFlyingEffectCoins is never taken.
				CreateFlyingEffectCoins(1, delay, m_rankInfo.coins - 1 == i);
			}
		}
	}

	/// <summary>
	/// Launches count copies of the reward's effect, staggered 0.25 seconds apart after delayTime.
	/// Only the final copy of a call flagged lastFlightIndex can end the popup.
	/// </summary>
	private void CreateFlyingEffectPowerup(GameConfig.ItemTypes itemType, int count, float delayTime, bool lastFlightIndex = false, bool showCloseAnimation = false)
	{
		for (int i = 0; i < count; i++)
		{
			Vector3 position = GetTransformForItemType(itemType).position;
			string newName = "FlyingPowerup";
			Vector3 target = Vector3.zero;
			GameObject fragment = UnityEngine.Object.Instantiate(GetEffektPrefabFOrRewardItemType(itemType), position, Quaternion.identity) as GameObject;
			fragment.GetComponent<FlyingReward>().SetItemType(itemType);
			// Item types outside these four keep Vector3.zero as their target.
			switch (itemType)
			{
			case GameConfig.ItemTypes.Prismatic:
				target = m_boosterFlyTargetPrismatic.transform.position;
				break;
			case GameConfig.ItemTypes.GoldenHammer:
				target = m_boosterFlyTargetGoldenHammer.transform.position;
				break;
			case GameConfig.ItemTypes.MidasTouch:
				target = m_boosterFlyTargetMidasTouch.transform.position;
				break;
			case GameConfig.ItemTypes.ExtraLife:
				target = SingletonMonoBehaviour<PopupManager>.Instance.HudTop.GetLifesCounterPosition();
				break;
			}
			// Marks only the final copy, and only in the call for the last reward.
			if (i == count - 1 && lastFlightIndex)
			{
				fragment.GetComponent<FlyingReward>().SetLastFlying();
			}
			fragment.SetActive(true);
			fragment.name = newName;
			fragment.transform.position = position + Vector3.forward * m_fragmentOffsetZ;
			Vector3 direction = target - fragment.transform.position;
			// The tween follows a four-point path from start to target. Both middle points are
			// pushed right by the horizontal distance, one of them scaled by a random 0.25 to 1
			// and the other also raised by half the vertical distance. For example, a distance of
			// (-4, 6) gives a raised offset of (4, 3).
			Vector3 controlOffsetLow = Vector3.right * Mathf.Abs(direction.x) * UnityEngine.Random.Range(0.25f, 1f);
			Vector3 controlOffsetHigh = Vector3.right * Mathf.Abs(direction.x) + Vector3.up * (Mathf.Abs(direction.y) * 0.5f);
			Vector3[] to = new Vector3[4]
			{
				fragment.transform.position,
				fragment.transform.position + controlOffsetHigh,
				fragment.transform.position + controlOffsetLow,
				target
			};
			float duration = 0.5f;
			// For example, three copies with a delay of 2 start at 2.0, 2.25 and 2.5 seconds.
			float stagger = 0.25f * (float)i;
			// Only the second copy triggers the target effect, and it does so at half the flight
			// duration.
			if (i == 1)
			{
				fragment.GetComponent<FlyingReward>().PlayEffectOnTarget(target, duration * 0.5f);
			}
			LeanTween.delayedCall(delayTime + stagger, (Action)delegate
			{
				Fabric.EventManager.Instance.PostEvent("Play/Game/Item/Group/StartFlyingToScore", EventAction.PlaySound);
			});
			LeanTween.move(fragment, to, duration).setEase(LeanTweenType.linear).setDelay(delayTime + stagger)
				.setOnComplete((Action)delegate
				{
					// The type is read back from the fragment because SetItemType stored it there
					// at creation. It then plays the matching booster target effect and counter
					// increase, or the life effect.
					switch (fragment.GetComponent<FlyingReward>().GetItemType())
					{
					case GameConfig.ItemTypes.Prismatic:
						m_boosterFlyTargetPrismatic.PlayEffect();
						m_boosterFlyTargetPrismatic.IncreaseCounter();
						break;
					case GameConfig.ItemTypes.GoldenHammer:
						m_boosterFlyTargetGoldenHammer.PlayEffect();
						m_boosterFlyTargetGoldenHammer.IncreaseCounter();
						break;
					case GameConfig.ItemTypes.MidasTouch:
						m_boosterFlyTargetMidasTouch.PlayEffect();
						m_boosterFlyTargetMidasTouch.IncreaseCounter();
						break;
					case GameConfig.ItemTypes.ExtraLife:
						SingletonMonoBehaviour<PopupManager>.Instance.HudTop.PlayEffectsLife();
						break;
					}
					// The flight flagged last closes the popup one second after landing, after
					// first playing the background close animation when requested.
					if (fragment.GetComponent<FlyingReward>().GetLastFlying())
					{
						if (showCloseAnimation)
						{
							m_rewardsBackground.GetComponent<Animator>().Play("RankRewardPowerupBackgroundClose");
						}
						SingletonMonoBehaviour<GameManager>.Instance.DelayedCall(1f, Close);
					}
					UnityEngine.Object.Destroy(fragment);
				});
		}
	}

	private void CreateFlyingEffectCoins(int count, float delayTime, bool lastFlightIndex = false)
	{
		for (int i = 0; i < count; i++)
		{
			Vector3 position = m_rankRewardItems[0].transform.position;
			string newName = "FlyingCoin";
			// Prefab index 4 is the coin flight.
			GameObject fragment = UnityEngine.Object.Instantiate(m_rewardEffectPrefabs[4], position, Quaternion.identity) as GameObject;
			fragment.GetComponent<FlyingReward>().SetShowSecondaryEffect(false);
			if (i == count - 1 && lastFlightIndex)
			{
				fragment.GetComponent<FlyingReward>().SetLastFlying();
			}
			fragment.SetActive(true);
			fragment.name = newName;
			fragment.transform.position = position + Vector3.forward * m_fragmentOffsetZ;
			Vector3 coinsCounterPosition = SingletonMonoBehaviour<PopupManager>.Instance.HudTop.GetCoinsCounterPosition();
			Vector3 direction = coinsCounterPosition - fragment.transform.position;
			// The random factor runs from -0.5 to 1, so this middle point can fall left of the
			// start.
			Vector3 controlOffsetLow = Vector3.right * Mathf.Abs(direction.x) * UnityEngine.Random.Range(-0.5f, 1f);
			Vector3 controlOffsetHigh = Vector3.right * Mathf.Abs(direction.x) + Vector3.up * (Mathf.Abs(direction.y) * 0.5f);
			Vector3[] to = new Vector3[4]
			{
				fragment.transform.position,
				fragment.transform.position + controlOffsetHigh,
				fragment.transform.position + controlOffsetLow,
				coinsCounterPosition
			};
			float duration = 0.5f;
			float stagger = 0.1f * (float)i;
			if (i == 1)
			{
				fragment.GetComponent<FlyingReward>().PlayEffectOnTarget(coinsCounterPosition, duration * 0.5f);
			}
			LeanTween.delayedCall(delayTime + stagger, (Action)delegate
			{
				Fabric.EventManager.Instance.PostEvent("Play/Game/Item/Group/StartFlyingToScore", EventAction.PlaySound);
			});
			LeanTween.move(fragment, to, duration).setEase(LeanTweenType.linear).setDelay(delayTime + stagger)
				.setOnComplete((Action)delegate
				{
					SingletonMonoBehaviour<PopupManager>.Instance.HudTop.PlayEffectsCoin();
					if (fragment.GetComponent<FlyingReward>().GetLastFlying())
					{
						SingletonMonoBehaviour<GameManager>.Instance.DelayedCall(1f, Close);
					}
					UnityEngine.Object.Destroy(fragment);
				});
		}
	}

	/// <summary>
	/// Only non-life item rewards are granted in this method, each logged as an inventory gain.
	/// Life and coin rewards only get their flights here.
	/// </summary>
	public void ClaimReward()
	{
		GameAnalytics.StarTrackRankAchieved(m_rankInfo, m_rankIndex);
		Fabric.EventManager.Instance.PostEvent("Play/UI/Reward/Claim", EventAction.PlaySound);
		// Disabling the button prevents a second claim, including one through OnBackButtonPress,
		// which checks this flag.
		m_buttonClaim.GetComponent<Button>().interactable = false;
		ButtonClickSound();
		if (m_rankInfo.rewards != null && m_rankInfo.rewards.Count > 0)
		{
			int lifeRewardCount = 0;
			for (int i = 0; i < m_rankInfo.rewards.Count; i++)
			{
				if (m_rankInfo.rewards[i].itemType == GameConfig.ItemTypes.ExtraLife)
				{
					// Life rewards are only counted and not granted here; the count decides which
					// path follows.
					lifeRewardCount++;
					continue;
				}
				SingletonMonoBehaviour<GameManager>.Instance.ProsessGiveItem(m_rankInfo.rewards[i].itemType, m_rankInfo.rewards[i].count);
				GameAnalytics.InventoryGain(m_rankInfo.rewards[i].itemType.ToString(), string.Empty, 0, m_rankInfo.rewards[i].count, 0, "rank");
			}
			// Without lives, booster flights follow a background animation. With lives, flights
			// play only when the flag is set, and otherwise the popup closes at once.
			if (lifeRewardCount == 0)
			{
				StartCoroutine(ClaimRewardWithAnimation());
			}
			else if (m_isConnected)
			{
				ClaimRewardInternalLifes();
			}
			else
			{
				Close();
			}
		}
		else if (m_isConnected && m_rankInfo.coins > 0)
		{
			ClaimRewardInternalCoins();
		}
		else
		{
			Close();
		}
	}

	private IEnumerator ClaimRewardWithAnimation()
	{
		m_rewardsBackground.GetComponent<Animator>().Play("RankRewardPowerupBackground");
		// WaitForSeconds uses scaled time, so the background animation gets one second of game
		// time before the flights start.
		yield return new WaitForSeconds(1f);
		ClaimRewardInternalBoosters();
	}

	public override void OnBackButtonPress()
	{
		// Back only claims while the claim button is still enabled, so after a claim it does
		// nothing.
		if (m_buttonClaim.GetComponent<Button>().interactable)
		{
			ClaimReward();
		}
	}
}
