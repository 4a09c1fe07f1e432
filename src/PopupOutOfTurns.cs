/*
 * Offers extra turns or extra time when a level runs out, plus an optional bundle that adds the
 * level's booster. A caller passes the mode, three result callbacks and a discount level to
 * UpdateModel. UpdateModel also rolls whether a discount applies and picks the bundle product, and
 * UpdateView builds the texts and buttons from that state. While the popup is open, Update can
 * drive a countdown that closes it as not purchased when it reaches zero. Any buy button cancels
 * that countdown and hands the purchase to the base Buy flow, whose success path closes the popup
 * and then runs the matching purchased callback.
 */
using Fabric;
using System;
using UnityEngine;
using UnityEngine.UI;

public class PopupOutOfTurns : PopupBase
{
	public enum Mode
	{
		OutOfTurns,
		OutOfTime
	}

	[SerializeField]
	private GameObject m_titleOutOfTurns;

	[SerializeField]
	private GameObject m_titleOutOfTime;

	[SerializeField]
	private Text m_description;

	[SerializeField]
	private Text m_countdown;

	[SerializeField]
	private Text m_priceInCoins;

	[SerializeField]
	private Image m_countdownBack;

	[SerializeField]
	private GameObject m_timer;

	[SerializeField]
	private GameObject m_closeButton;

	[SerializeField]
	private GameObject m_buttonBundle;

	[SerializeField]
	private GameObject m_containerDiscount;

	[SerializeField]
	private Text m_discountValue;

	[SerializeField]
	private Image m_boosterIcon;

	[SerializeField]
	private Text m_bundleDiscountText;

	[SerializeField]
	private Text m_bundlePrice;

	/// <summary>
	/// Mode value 0 is OutOfTurns, so every m_mode != 0 test below means OutOfTime.
	/// </summary>
	private Mode m_mode;

	/// <summary>
	/// Real time at which the popup entered the opened state; UpdateCountdown measures elapsed time
	/// from here.
	/// </summary>
	private float m_timestamp;

	private Action m_onTurnsOrTimePurchased;

	private Action m_onTurnsOrTimeAndBoosterPurchased;

	private Action m_onTurnsOrTimeNotPurchased;

	private int m_discountLevelIndex;

	/// <summary>
	/// Set when a purchase starts, so Update stops calling UpdateCountdown and the expiry path
	/// cannot fire while the purchase is in progress.
	/// </summary>
	private bool m_isCountdownCancelled;

	/// <summary>
	/// Rolled again on each UpdateModel call; it only changes the coin price shown by GetPrice.
	/// </summary>
	private bool m_isDiscountAvailable;

	/// <summary>
	/// Chosen by UpdateBundleProduct from the mode and the level's booster.
	/// </summary>
	private string m_currentBundleProductId;

	private PuzzleData.BoosterId m_currentBoosterType;

	/// <summary>
	/// Stores everything that UpdateView, the buy handlers and the countdown read later, and resets
	/// the countdown cancel flag for a fresh showing.
	/// </summary>
	public void UpdateModel(Mode mode, Action onTurnsOrTimePurchased, Action onTurnsOrTimeAndBoosterPurchased, Action onTurnsOrTimeNotPurchased, int discountLevelIndex)
	{
		m_mode = mode;
		m_onTurnsOrTimePurchased = onTurnsOrTimePurchased;
		m_onTurnsOrTimeAndBoosterPurchased = onTurnsOrTimeAndBoosterPurchased;
		m_onTurnsOrTimeNotPurchased = onTurnsOrTimeNotPurchased;
		m_discountLevelIndex = discountLevelIndex;
		m_isCountdownCancelled = false;
		float value = SingletonMonoBehaviour<GameConfig, SingletonPolicyDontDestroy>.Instance.DiscountTurnsProbabilityByDiscountLevelIndex(m_discountLevelIndex);
		// The roll succeeds with roughly the configured probability. For example, a value of 0.3
		// needs a random number above 0.7. A value at or below float.Epsilon never succeeds,
		// unless the debug panel forces the discount.
		m_isDiscountAvailable = ((value > float.Epsilon && 1f - value < UnityEngine.Random.Range(0f, 1f)) || SingletonMonoBehaviour<PopupManager>.Instance.DebugPanel.AlwaysOfferDiscount);
		UpdateBundleProduct();
	}

	private void UpdateBundleProduct()
	{
		// Without a LevelManager the booster is Unknown. Unknown still maps to a prismatic bundle
		// id below, but UpdateView hides the bundle button for it.
		m_currentBoosterType = ((!(LevelManager.Instance == null)) ? LevelManager.Instance.GetLevelBoosterId() : PuzzleData.BoosterId.Unknown);
		switch (m_currentBoosterType)
		{
		case PuzzleData.BoosterId.GoldenHammer:
			m_currentBundleProductId = ((m_mode != 0) ? "TimeAndGoldenHammer" : "TurnsAndGoldenHammer");
			break;
		case PuzzleData.BoosterId.Prismatic:
		case PuzzleData.BoosterId.MidasTouch:
		// Any booster other than the golden hammer falls through to the prismatic bundle, and so
		// does Unknown.
		default:
			m_currentBundleProductId = ((m_mode != 0) ? "TimeAndPrismatic" : "TurnsAndPrismatic");
			break;
		}
	}

	/// <summary>
	/// Reports a non-purchase before closing. The close button is only visible when the countdown
	/// is not shown.
	/// </summary>
	public void OnCloseButton()
	{
		if (m_onTurnsOrTimeNotPurchased != null)
		{
			m_onTurnsOrTimeNotPurchased();
		}
		Close();
	}

	public void OnBuyTurns()
	{
		// Plain turns and time are looked up by item type, while the bundle buttons look up
		// m_currentBundleProductId.
		BuyProduct(SingletonMonoBehaviour<GameConfig, SingletonPolicyDontDestroy>.Instance.GetItemProductInfoByItemType(GameConfig.ItemTypes.Turns));
	}

	public void OnBuyTurnsAndBooster()
	{
		BuyProduct(SingletonMonoBehaviour<GameConfig, SingletonPolicyDontDestroy>.Instance.GetItemProductInfoByItemProductId(m_currentBundleProductId), true);
	}

	public void OnBuyTime()
	{
		BuyProduct(SingletonMonoBehaviour<GameConfig, SingletonPolicyDontDestroy>.Instance.GetItemProductInfoByItemType(GameConfig.ItemTypes.Time));
	}

	public void OnBuyTimeAndBooster()
	{
		BuyProduct(SingletonMonoBehaviour<GameConfig, SingletonPolicyDontDestroy>.Instance.GetItemProductInfoByItemProductId(m_currentBundleProductId), true);
	}

	/// <summary>
	/// Ignored unless the popup is opened. It stops the timer sound and cancels the countdown
	/// before starting the purchase, so the timer cannot close the popup underneath it.
	/// </summary>
	private void BuyProduct(GameConfig.ItemProductInfo itemProductInfo, bool isBundlePurchased = false)
	{
		if (IsOpened())
		{
			Fabric.EventManager.Instance.PostEvent("Stop/UI/TurnsDialogTimer", EventAction.StopSound);
			m_isCountdownCancelled = true;
			// Reopens this same popup. It is used as both follow-up actions when coins are short
			// and as the follow-up after a generic error.
			Action openPopupOutOfTurns = delegate
			{
				SingletonMonoBehaviour<PopupManager>.Instance.GetPopup<PopupOutOfTurns>().Open();
			};
			// The three delegates handle, in order, not having enough coins, success, and an error
			// string.
			Buy(itemProductInfo.priceHardCoins, itemProductInfo.itemProductId, m_discountLevelIndex, delegate
			{
				HandleNotEnoughCoins(itemProductInfo.priceHardCoins, openPopupOutOfTurns, openPopupOutOfTurns);
			}, delegate
			{
				Close(delegate
				{
					// If a bundle was bought but no bundle callback was given, the plain purchased
					// callback runs instead.
					if (isBundlePurchased && m_onTurnsOrTimeAndBoosterPurchased != null)
					{
						m_onTurnsOrTimeAndBoosterPurchased();
					}
					else if (m_onTurnsOrTimePurchased != null)
					{
						m_onTurnsOrTimePurchased();
					}
				});
			}, delegate(string err)
			{
				HandleGenericError(err, openPopupOutOfTurns);
			});
		}
	}

	/// <summary>
	/// The discounted price is truncated. For example, 100 coins at a discount value of 0.25 gives
	/// 75, and 99 coins gives 74.25, which becomes 74.
	/// </summary>
	private int GetPrice(GameConfig.ItemTypes itemType)
	{
		GameConfig.ItemProductInfo itemProductInfoByItemType = SingletonMonoBehaviour<GameConfig, SingletonPolicyDontDestroy>.Instance.GetItemProductInfoByItemType(itemType);
		int priceHardCoins = itemProductInfoByItemType.priceHardCoins;
		float discountFactor = 1f - SingletonMonoBehaviour<GameConfig, SingletonPolicyDontDestroy>.Instance.DiscountValueByDiscountLevelIndex(m_discountLevelIndex);
		if (m_isDiscountAvailable)
		{
			return (int)(discountFactor * (float)priceHardCoins);
		}
		return priceHardCoins;
	}

	/// <summary>
	/// Bundle prices are shown without any discount.
	/// </summary>
	private int GetBundlePrice()
	{
		GameConfig.ItemProductInfo itemProductInfoByItemProductId = SingletonMonoBehaviour<GameConfig, SingletonPolicyDontDestroy>.Instance.GetItemProductInfoByItemProductId(m_currentBundleProductId);
		return itemProductInfoByItemProductId.priceHardCoins;
	}

	protected override void UpdateView()
	{
		base.UpdateView();
		m_titleOutOfTurns.SetActive(m_mode == Mode.OutOfTurns);
		m_titleOutOfTime.SetActive(m_mode == Mode.OutOfTime);
		string key = (m_mode != 0) ? "TID_DESCR_OUT_OF_TIME" : "TID_DESCR_OUT_OF_TURNS";
		// Turns mode shows one less than ExtraTurnsCount (5 shows 4), while time mode shows
		// ExtraTime unchanged.
		int extraAmount = (m_mode != 0) ? SingletonMonoBehaviour<GameConfig, SingletonPolicyDontDestroy>.Instance.ExtraTime : (SingletonMonoBehaviour<GameConfig, SingletonPolicyDontDestroy>.Instance.ExtraTurnsCount - 1);
		string translation = SingletonMonoBehaviour<Localizer>.Instance.Resolve(key).translation;
		m_description.text = string.Format(translation, extraAmount);
		int price = GetPrice((m_mode != 0) ? GameConfig.ItemTypes.Time : GameConfig.ItemTypes.Turns);
		m_priceInCoins.text = price.ToString();
		m_countdown.text = SingletonMonoBehaviour<GameConfig, SingletonPolicyDontDestroy>.Instance.TimerOutOfTurns.ToString();
		// The timer and the close button are mutually exclusive, so with the timer running the
		// only exits are buying or waiting for it to expire.
		bool isTimerShown = SingletonMonoBehaviour<GameConfig, SingletonPolicyDontDestroy>.Instance.ExtraTurnsDialogTimer && !m_isCountdownCancelled;
		m_timer.SetActive(isTimerShown);
		m_closeButton.SetActive(!isTimerShown);
		// This last assignment is the text that stays: TimerOutOfTurns minus one, so 10 shows 9.
		// That matches the truncated value UpdateCountdown writes once any time has passed. The
		// fill starts full.
		m_countdown.text = (SingletonMonoBehaviour<GameConfig, SingletonPolicyDontDestroy>.Instance.TimerOutOfTurns - 1).ToString();
		m_countdownBack.fillAmount = 1f;
		// The bundle button needs both the config flag and a known booster.
		bool isBundleShown = SingletonMonoBehaviour<GameConfig, SingletonPolicyDontDestroy>.Instance.ExtraTurnsDialogBundle && m_currentBoosterType != PuzzleData.BoosterId.Unknown;
		m_buttonBundle.SetActive(isBundleShown);
		if (isBundleShown)
		{
			m_boosterIcon.sprite = PopupUtils.GetBoosterSpriteById(m_currentBoosterType);
			int bundlePrice = GetBundlePrice();
			m_bundlePrice.text = bundlePrice.ToString();
		}
		// UpdateDiscountLabel always hides the discount container, whatever m_isDiscountAvailable
		// is.
		UpdateDiscountLabel();
	}

	protected override void Update()
	{
		base.Update();
		if (SingletonMonoBehaviour<GameConfig, SingletonPolicyDontDestroy>.Instance.ExtraTurnsDialogTimer && !m_isCountdownCancelled)
		{
			UpdateCountdown();
		}
	}

	protected override void OnEnterOpened(FSM.State state)
	{
		base.OnEnterOpened(state);
		// realtimeSinceStartup ignores Time.timeScale, so the countdown keeps running even if game
		// time is paused.
		m_timestamp = Time.realtimeSinceStartup;
		if (SingletonMonoBehaviour<GameConfig, SingletonPolicyDontDestroy>.Instance.ExtraTurnsDialogTimer)
		{
			Fabric.EventManager.Instance.PostEvent("Play/UI/TurnsDialogTimer", EventAction.PlaySound);
		}
	}

	private void UpdateCountdown()
	{
		if (IsOpened())
		{
			float elapsed = Time.realtimeSinceStartup - m_timestamp;
			// For example, with a 10 second timer and 3.4 seconds elapsed, remaining is 6.6, so
			// the text shows 6 and the fill is 0.66.
			float remaining = (float)SingletonMonoBehaviour<GameConfig, SingletonPolicyDontDestroy>.Instance.TimerOutOfTurns - elapsed;
			if (remaining > 0f)
			{
				m_countdown.text = ((int)Mathf.Max(0f, remaining)).ToString();
				m_countdownBack.fillAmount = remaining / (float)SingletonMonoBehaviour<GameConfig, SingletonPolicyDontDestroy>.Instance.TimerOutOfTurns;
			}
			else
			{
				// On expiry it reports a non-purchase, stops the timer sound and closes the popup.
				m_countdown.text = 0.ToString();
				if (m_onTurnsOrTimeNotPurchased != null)
				{
					m_onTurnsOrTimeNotPurchased();
				}
				Fabric.EventManager.Instance.PostEvent("Stop/UI/TurnsDialogTimer", EventAction.StopSound);
				Close();
			}
		}
	}

	private void UpdateDiscountLabel()
	{
		m_containerDiscount.SetActive(false);
	}

	/// <summary>
	/// The empty override means the back key has no effect on this popup.
	/// </summary>
	public override void OnBackButtonPress()
	{
	}
}
