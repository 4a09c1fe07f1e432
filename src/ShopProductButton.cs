using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One coin pack of the shop: the store's price with the config's coins, discount and label.
/// Its Button's onClick calls OnClick, which hands the product to the buy callback.
/// </summary>
public class ShopProductButton : MonoBehaviour
{
	[SerializeField] private Text m_coinsText;
	[SerializeField] private Text m_priceText;
	[SerializeField] private GameObject m_discountBadge;
	[SerializeField] private Text m_discountText;
	[SerializeField] private GameObject m_labelBestValue;
	[SerializeField] private GameObject m_labelMostPopular;
	[SerializeField] private Image m_icon;
	/// <summary>Pack pictures from the smallest pack to the biggest.</summary>
	[SerializeField] private Sprite[] m_icons;

	private PaymentService.Product m_product;
	private Action<PaymentService.Product> m_onBuy;

	public void SetData(PaymentService.Product product, Action<PaymentService.Product> onBuy)
	{
		m_product = product;
		m_onBuy = onBuy;

		GameConfig.IapProductInfo info = SingletonMonoBehaviour<GameConfig, SingletonPolicyDontDestroy>.Instance.GetIapProductInfo(product.ProductId);
		m_coinsText.text = info.coins.ToString();
		m_priceText.text = product.Price;

		// The discount shows only when the config allows it and the pack has one, e.g. 0.25 as "25%".
		bool showDiscount = SingletonMonoBehaviour<GameConfig, SingletonPolicyDontDestroy>.Instance.ShopShowDiscountPercentage && info.discount > 0f;
		m_discountBadge.SetActive(showDiscount);
		m_discountText.text = Mathf.RoundToInt(info.discount * 100f) + "%";

		m_labelBestValue.SetActive(info.label == GameConfig.IapProductLabel.BestValue);
		m_labelMostPopular.SetActive(info.label == GameConfig.IapProductLabel.MostPopular);

		// The picture follows the pack's rank by coins among the shop's packs.
		int index = SingletonMonoBehaviour<GameConfig, SingletonPolicyDontDestroy>.Instance.GetIapProductInfoIndex(product.ProductId);
		m_icon.sprite = m_icons[Mathf.Clamp(index, 0, m_icons.Length - 1)];
	}

	public void OnClick()
	{
		m_onBuy(m_product);
	}
}
