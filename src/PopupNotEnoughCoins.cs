/*
 * Tells the player how many coins are missing and offers one product button, plus a route to the
 * full shop. UpdateModel stores the count, the product and two callbacks. Buying closes the popup
 * with the buy callback, while the close or back button closes it with the reject callback. The
 * purchase event is listened to only while the popup is in its opened state.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class PopupNotEnoughCoins : PopupBase
{
	int m_coinsMissingCount;
	PaymentService.Product m_product;

	Action m_onBuyCallback;
	Action m_onRejectCallback;

	// outlets
	[SerializeField] Text m_description;
	[SerializeField] Text m_buyCoinsButtonText;
	[SerializeField] RectTransform m_productButtonContainer;

	public void UpdateModel( int coinsMissing, PaymentService.Product product, Action onBuyCallback, Action onRejectCallback )
	{
		m_coinsMissingCount = coinsMissing;
		m_product = product;

		m_onBuyCallback = onBuyCallback;
		m_onRejectCallback = onRejectCallback;
	}

	void OnCoinsPurchased()
	{
		Close( m_onBuyCallback );
	}

	protected override void OnEnterOpened( FSM.State state )
	{
		base.OnEnterOpened( state );

		EventManager.Connect( Events.CoinsPurchased, OnCoinsPurchased );
	}

	protected override void OnExitOpened( FSM.State state )
	{
		EventManager.Disconnect( Events.CoinsPurchased, OnCoinsPurchased );

		base.OnExitOpened( state );
	}

	protected override void UpdateView()
	{
		base.UpdateView();

		// remove old instance of the product button
		if ( m_productButtonContainer.childCount > 0 )
		{
			// Only the first child is removed, so the container is expected to hold at most one
			// button from the previous view.
			GameObject.Destroy( m_productButtonContainer.GetChild( 0 ).gameObject );
		}

		string text = SingletonMonoBehaviour<Localizer>.Instance.Resolve( "TID_DESCR_NOT_ENOUGH_COINS" ).translation;
		m_description.text = string.Format( text, m_coinsMissingCount );

		// product-specific button
		SingletonMonoBehaviour<PopupManager>.Instance.GetPopup<PopupShop>().InstantiateStandaloneProductButton( m_product, m_productButtonContainer );
	}

	/// <summary>
	/// Closes without running either callback and opens the shop with both, so the shop reports the
	/// outcome instead.
	/// </summary>
	public void GoToShop()
	{
		Close( delegate {
			SingletonMonoBehaviour<PopupManager>.Instance.GetPopup<PopupShop>().UpdateModel( m_onBuyCallback, m_onRejectCallback );
			SingletonMonoBehaviour<PopupManager>.Instance.GetPopup<PopupShop>().Open( m_onRejectCallback );
		}, false );
	}

	public void OnClose()
	{
		Close( m_onRejectCallback );
	}

	public override void OnBackButtonPress()
	{
		OnClose();
	}
}
