using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Coin shop: one button per store product that the config describes, ordered by coins. A
/// purchase runs under the processing overlay; the payment service ends it with CoinsPurchased,
/// which closes the shop and runs the buy callback.
/// </summary>
public class PopupShop : PopupBase
{
	Action m_onBuyCallback;
	Action m_onRejectCallback;

	List<ShopProductButton> m_productButtons = new List<ShopProductButton>();

	// outlets
	[SerializeField] ShopProductButton m_productButtonPrefab;
	[SerializeField] RectTransform m_productsContainer;

	/// <summary>
	/// Both callbacks are optional; a plain UpdateModel() clears those of an earlier caller.
	/// </summary>
	public void UpdateModel( Action onBuy = null, Action onReject = null )
	{
		m_onBuyCallback = onBuy;
		m_onRejectCallback = onReject;
	}

	/// <summary>
	/// A button for one product outside the shop (PopupNotEnoughCoins); it buys the same way.
	/// </summary>
	public void InstantiateStandaloneProductButton( PaymentService.Product product, RectTransform container )
	{
		CreateProductButton( product, container );
	}

	/// <summary>
	/// A purchase the service refuses at once shows the error popup; otherwise the service hides
	/// the overlay when the store answers.
	/// </summary>
	public void BuyProduct( PaymentService.Product product )
	{
		SingletonMonoBehaviour<PopupManager>.Instance.ShowProcessingPurchaseOverlay();

		if ( !SingletonMonoBehaviour<PaymentManager>.Instance.PaymentService.PurchaseProduct( product.ProductId ) )
		{
			SingletonMonoBehaviour<PopupManager>.Instance.HideProcessingPurchaseOverlay();
			SingletonMonoBehaviour<PopupManager>.Instance.GetPopup<PopupGenericError>().UpdateModel( PopupGenericError.Mode.OtherError );
			SingletonMonoBehaviour<PopupManager>.Instance.GetPopup<PopupGenericError>().Open();
		}
	}

	public void OnClose()
	{
		Close( m_onRejectCallback );
	}

	public override void OnBackButtonPress()
	{
		OnClose();
	}

	protected override void UpdateView()
	{
		base.UpdateView();

		foreach ( ShopProductButton button in m_productButtons )
		{
			GameObject.Destroy( button.gameObject );
		}
		m_productButtons.Clear();

		// Products the config does not describe are left out: their coins are unknown.
		GameConfig config = SingletonMonoBehaviour<GameConfig, SingletonPolicyDontDestroy>.Instance;
		List<PaymentService.Product> products = SingletonMonoBehaviour<PaymentManager>.Instance.PaymentService.Catalog.FindAll( p => config.GetIapProductInfo( p.ProductId ) != null );
		products.Sort( ( a, b ) => config.GetIapProductInfoIndex( a.ProductId ).CompareTo( config.GetIapProductInfoIndex( b.ProductId ) ) );

		foreach ( PaymentService.Product product in products )
		{
			m_productButtons.Add( CreateProductButton( product, m_productsContainer ) );
		}
	}

	ShopProductButton CreateProductButton( PaymentService.Product product, RectTransform container )
	{
		ShopProductButton button = (ShopProductButton)GameObject.Instantiate( m_productButtonPrefab, Vector3.zero, Quaternion.identity );
		RectTransform rectTransform = button.GetComponent<RectTransform>();
		rectTransform.SetParent( container );
		rectTransform.localScale = Vector3.one;
		rectTransform.localPosition = Vector3.zero;
		button.SetData( product, BuyProduct );
		return button;
	}

	void OnCoinsPurchased()
	{
		Close( m_onBuyCallback );
	}

	/// <summary>
	/// A catalogue that arrives while the shop is open fills the list.
	/// </summary>
	void OnCatalogRefreshed()
	{
		UpdateView();
	}

	protected override void OnEnterOpened( FSM.State state )
	{
		base.OnEnterOpened( state );

		EventManager.Connect( Events.CoinsPurchased, OnCoinsPurchased );
		SingletonMonoBehaviour<PaymentManager>.Instance.PaymentService.CatalogRefreshed += OnCatalogRefreshed;
	}

	protected override void OnExitOpened( FSM.State state )
	{
		EventManager.Disconnect( Events.CoinsPurchased, OnCoinsPurchased );
		SingletonMonoBehaviour<PaymentManager>.Instance.PaymentService.CatalogRefreshed -= OnCatalogRefreshed;

		base.OnExitOpened( state );
	}
}
