/*
 * Offers one discounted booster for the current level. UpdateModel decides whether the offer
 * applies and fixes the booster, price and product id, and UpdateView shows them. OnBuy hands them
 * to the base class Buy with callbacks for the not-enough-coins, success and error outcomes.
 */
using UnityEngine;
using UnityEngine.UI;

public class PopupExtraBoosterOrTurns : PopupBase
{
    private int m_discountLevelIndex;
    private PuzzleData.BoosterId m_boosterId;
    private int m_price;
    private string m_productId;

    [SerializeField] private Text m_discountValue;
    [SerializeField] private Text m_makeLevelEasierWithBoosters;
    [SerializeField] private Image m_boosterImage;
    [SerializeField] private Text m_priceText;

    public bool UpdateModel(int discountLevelIndex, bool force = false)
    {
        m_discountLevelIndex = discountLevelIndex;
        var inventory = Inventory.Instance;
        // Unless forced, holding both boosters rules out an offer before the level type is even
        // read.
        if (inventory.GetCountOfGoldenHammers() > 0 && inventory.GetCountOfPrismatics() > 0 && !force)
        {
            return false;
        }

        var levelType = GameManager.Instance.m_levels[GameManager.Instance.CurrentLevelIndex].m_type;
        // Treasure box levels get a Prismatic. All other level types get a Golden Hammer.
        m_boosterId = levelType == LevelData.LevelType.Treasurebox ? PuzzleData.BoosterId.Prismatic : PuzzleData.BoosterId.GoldenHammer;

        // Unless forced, no offer is made for a booster the player already holds.
        if (m_boosterId.Equals(PuzzleData.BoosterId.Prismatic) && inventory.GetCountOfPrismatics() > 0 && !force)
        {
            return false;
        }

        if (m_boosterId.Equals(PuzzleData.BoosterId.GoldenHammer) && inventory.GetCountOfGoldenHammers() > 0 && !force)
        {
            return false;
        }

        float fullPrice = GameConfig.Instance.BoosterPrice(m_boosterId);
        float discount = 1.0f - GameConfig.Instance.DiscountValueByDiscountLevelIndex(m_discountLevelIndex);
        // The cast truncates: a full price of 90 at a discount of 0.25 gives 67.5, stored as 67.
        m_price = (int)(fullPrice * discount);

        m_productId = GameConfig.Instance.GetItemProductInfoByBoosterId(m_boosterId).itemProductId;

        // Analytics are sent, and true is returned, only when the booster is allowed on this level
        // and the level has no tutorial.
        bool allowed = GameManager.Instance.IsBoosterAllowed(m_boosterId) && !GameManager.Instance.IsLevelHasTutorial(GameManager.Instance.CurrentLevelIndex);

        if(allowed)
        {
            GameAnalytics.DiscountOffered(m_productId, discountLevelIndex);
        }

        return allowed;
    }

    protected override void UpdateView()
    {
        base.UpdateView();
        // A discount of 0.25 shows as -25%, with the fraction truncated after scaling by 100.
        m_discountValue.text = "-" + ((int)(GameConfig.Instance.DiscountValueByDiscountLevelIndex(m_discountLevelIndex) * 100.0f)).ToString() + "%";
        m_priceText.text = m_price.ToString();
        string description = Localizer.Instance.Resolve("TID_DESCR_MAKE_LEVEL_EASIER_WITH_BOOSTERS").translation;
        m_makeLevelEasierWithBoosters.text = string.Format(description, PopupUtils.GetBoosterNameById(m_boosterId));
        m_boosterImage.sprite = PopupUtils.GetBoosterSpriteById(m_boosterId);
    }

    public void OnBuy()
    {
        Buy(m_price, m_productId, m_discountLevelIndex,
            () =>
        {
            HandleNotEnoughCoins(m_price, () =>
            {
                PopupManager.Instance.GetPopup<PopupBuyBooster>().Open();
            });
        },
        () =>
        {
            // The booster is used from the Close callback, with the stored m_boosterId.
            Close(() =>
            {
                LevelManager.Instance.UseBooster(m_boosterId);
            });
        }, (err) =>
        {
            HandleGenericError(err);
        });
    }
}
