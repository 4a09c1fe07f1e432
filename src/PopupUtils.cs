using UnityEngine;
using UnityEngine.UI;

public class PopupUtils
{
	/// <summary>
	/// Looks up the level's type and assigns the matching challenge sprite. Any type other than the
	/// three handled ones leaves the image's current sprite untouched. levelIndex must be a valid
	/// index into m_levels.
	/// </summary>
	public static void SetChallengeIcon(Image icon, int levelIndex)
	{
		var levelData = GameManager.Instance.m_levels[levelIndex];

		switch(levelData.m_type)
		{
			case LevelData.LevelType.Score:
				icon.sprite = PuzzleData.Instance.m_challengeScoreIcon;
			break;
			case LevelData.LevelType.Mirror:
				icon.sprite = PuzzleData.Instance.m_challengeMirrorIcon;
			break;
			case LevelData.LevelType.Treasurebox:
				icon.sprite = PuzzleData.Instance.m_challengeTreasureboxIcon;
			break;
		}
	}

	/// <summary>
	/// Sets the challenge description for the level's type, leaving the text unchanged for any
	/// unhandled type.
	/// </summary>
	public static void SetChallengeText(Text text, int levelIndex)
	{
		var levelData = GameManager.Instance.m_levels[levelIndex];

		switch(levelData.m_type)
		{
			case LevelData.LevelType.Score:
				var bronzeScore = GameManager.Instance.GetLevelParams(levelIndex).m_starLimitBronze;
				var str = Localizer.Instance.Resolve("TID_DESCR_CHALLENGE_SCORE").translation;
				// The translated template is filled with the bronze star limit; for example, a
				// limit of 5000 replaces the template's first placeholder with 5000.
				text.text = string.Format(str, bronzeScore);				
			break;
			case LevelData.LevelType.Mirror:
				text.text = Localizer.Instance.Resolve("TID_DESCR_CHALLENGE_MIRRORS").translation;
			break;
			case LevelData.LevelType.Treasurebox:
				text.text = Localizer.Instance.Resolve("TID_DESCR_CHALLENGE_TREASUREBOXES").translation;
			break;
		}
	}


	/// <summary>
	/// Config maps the coin shortfall to a product id, and the first catalog entry with that id is
	/// returned. The result depends on what Catalog.Find yields when no entry matches.
	/// </summary>
	public static PaymentService.Product GetMinimumProductByMissingCoins(int coinsMissing)
	{
		var productId = GameConfig.Instance.GetProductIdForNotEnoughCoins(coinsMissing);

		var productCatalog = PaymentManager.Instance.PaymentService.Catalog;
		return productCatalog.Find(p => p.ProductId == productId);
	}

	/// <summary>
	/// Uses the same catalog lookup as GetMinimumProductByMissingCoins, but with the id of the
	/// product that config marks as most popular.
	/// </summary>
	public static PaymentService.Product GetMostPopularProduct()
	{
		var productId = GameConfig.Instance.GetMostPopularProductInfo().productId;
		
		var productCatalog = PaymentManager.Instance.PaymentService.Catalog;
		return productCatalog.Find(p => p.ProductId == productId);
	}

	public static string GetBoosterNameById(PuzzleData.BoosterId boosterId)
	{
		switch(boosterId)
		{
			case PuzzleData.BoosterId.Prismatic :
				return Localizer.Instance.Resolve("TID_BOOSTER_PRISMATIC_NAME").translation;
			case PuzzleData.BoosterId.MidasTouch :
				return Localizer.Instance.Resolve("TID_BOOSTER_MIDAS_TOUCH_NAME").translation;
			case PuzzleData.BoosterId.GoldenHammer :
				return Localizer.Instance.Resolve("TID_BOOSTER_GOLDEN_HAMMER_NAME").translation;
			// Unknown booster ids get an empty name rather than a missing-key lookup.
			default:
				return string.Empty;
		}	
	}

	public static string GetBoosterDescriptionById(PuzzleData.BoosterId boosterId)
	{
		switch(boosterId)
		{
			case PuzzleData.BoosterId.Prismatic :
				return Localizer.Instance.Resolve("TID_BOOSTER_PRISMATIC_DESCR").translation;
			case PuzzleData.BoosterId.MidasTouch :
				return Localizer.Instance.Resolve("TID_BOOSTER_MIDAS_TOUCH_DESCR").translation;
			case PuzzleData.BoosterId.GoldenHammer :
				return Localizer.Instance.Resolve("TID_BOOSTER_GOLDEN_HAMMER_DESCR").translation;
			default:
				return string.Empty;
		}	
	}

	/// <summary>
	/// The icon indices follow the order Prismatic, GoldenHammer, MidasTouch. Any other id falls
	/// back to index 0, so boosterIcons needs at least three entries.
	/// </summary>
	public static Sprite GetBoosterSpriteById(PuzzleData.BoosterId boosterId)
	{
		switch(boosterId)
		{
			case PuzzleData.BoosterId.Prismatic :
				return PuzzleData.Instance.boosterIcons[0];
			case PuzzleData.BoosterId.GoldenHammer :
				return PuzzleData.Instance.boosterIcons[1];
			case PuzzleData.BoosterId.MidasTouch :
				return PuzzleData.Instance.boosterIcons[2];
		}	

		return PuzzleData.Instance.boosterIcons[0];	
	}
}
