/*
 * Connects the Hatch payment service to the PaymentService base. Init passes three callbacks to
 * Initialize. On success the store catalog is copied into Catalog and CatalogRefreshed fires. On
 * error, Initialize is tried again after five seconds through GameManager.DelayedCall.
 * PurchaseProduct finds the id in the store catalog and starts the purchase. Success grants the
 * bundle items listed in GameConfig, then runs a wallet check through GameClient and reports the
 * result to analytics and popups. Errors and pending progress hide the processing overlay.
 */
using UnityEngine;
using System.Collections.Generic;
using Ralriro;

public class MilenorPaymentService : PaymentService
{
    private ServicePayment m_payment;

	public override void Init()
	{
		m_payment = Hatch.ServicePayment;
		if( m_payment.Initialize( OnInitializeSuccess, OnInitializeError, OnPurchaseProgress ) != ServicePayment.ErrorStatus.Success )
		{
		}
	}
	
	public override void Shutdown()
	{
		
	}
	
	public override bool PurchaseProduct( string id )
	{
		// Searches the store's own catalog, not the Catalog copy; an unknown id returns false
		// without starting anything.
		CatalogProducts catalog = m_payment.GetCatalog();
		
		for( int i = 0; i < catalog.Count; i++ )
		{
			if( id == catalog[ i ].GetId() )
			{
				Payment.ErrorStatus status = m_payment.PurchaseProduct( catalog[ i ], OnPurchaseSuccess, OnPurchaseError );        				
				// True only means the purchase started; the result arrives later in
				// OnPurchaseSuccess or OnPurchaseError.
				return status == Payment.ErrorStatus.Success;
			}
		}
		
		return false;
	}

	private void OnInitializeSuccess( string provider )
	{
		// A new list replaces Catalog, so each successful initialization rebuilds it instead of
		// adding duplicates.
		Catalog = new List<Product>();
		
		
		CatalogProducts hatchProductCatalog = m_payment.GetCatalog();
		
		for( int i = 0; i < hatchProductCatalog.Count; i++ )
		{
			Product p = ToProduct( hatchProductCatalog[ i ] );
			Catalog.Add( p );
		}

		TriggerCatalogRefreshed();
	}

	private void OnInitializeError( int error, string description )
	{
	    SingletonMonoBehaviour<GameManager>.Instance.DelayedCall(5.0f, ()=>{
			if( m_payment.Initialize( OnInitializeSuccess, OnInitializeError, OnPurchaseProgress ) != ServicePayment.ErrorStatus.Success )
			{
			}
	    	}
	    );
	}

	private void OnPurchaseSuccess( Payment.Info purchase )
	{
		var iapInfo = SingletonMonoBehaviour<GameConfig, SingletonPolicyDontDestroy>.Instance.GetIapProductInfo( purchase.GetProductId() );
        if (iapInfo == null)
        {
        }

        if (iapInfo.bundleItems != null)
        {
            // Bundle items are granted locally before the wallet check replies.
            foreach (var item in iapInfo.bundleItems)
            {
                SingletonMonoBehaviour<GameManager>.Instance.ProsessGiveItem(item.itemType, item.count);
            }
        }
        
        // Copied into locals so the wallet callback can still log them after this method has
        // returned.
        string productId = purchase.GetProductId();
        string receiptId = purchase.GetReceiptId();

        GameClient.Instance.CheckWallet(
            (err, response) => {
            	// The overlay is hidden whatever the wallet result. Success sends CoinsPurchased;
            	// failure opens the generic error popup with the error text.
            	SingletonMonoBehaviour<PopupManager>.Instance.HideProcessingPurchaseOverlay();
                if (err.Equals(GameRequestError.NoError))
                {
                    GameAnalytics.IapEvent(productId, receiptId, "ok", iapInfo.coins);
                    EventManager.SendSimpleEvent(Events.CoinsPurchased);
                }
                else
                {
                    GameAnalytics.IapEvent(productId, receiptId, "error_wallet", iapInfo.coins);
                    SingletonMonoBehaviour<PopupManager>.Instance.GetPopup<PopupGenericError>().UpdateModel(PopupGenericError.Mode.OtherError, err.ToString());
                    SingletonMonoBehaviour<PopupManager>.Instance.GetPopup<PopupGenericError>().Open();
                }
            });
        
	}
	
	private void OnPurchaseProgress( Payment.Info purchase )
	{
		// Only the pending state hides the overlay here; other progress states leave it showing.
		if( purchase.GetStatus() == Payment.Info.PurchaseStatus.PurchasePending )
		{
		    SingletonMonoBehaviour<PopupManager>.Instance.HideProcessingPurchaseOverlay();
		}
	}

	private void OnPurchaseError( int error, Payment.Info purchase )
	{
		// A failed purchase is logged with an empty receipt id and zero coins.
		GameAnalytics.IapEvent(purchase.GetProductId(), string.Empty, "error_purchase", 0);
		SingletonMonoBehaviour<PopupManager>.Instance.HideProcessingPurchaseOverlay();
	}
	public static void OnFetchWalletSuccess( string status )
	{
		WalletVouchers vouchers = Hatch.ServicePayment.GetVouchers();

		foreach( Payment.Voucher voucher in vouchers )
		{
        }
	}

	public static void OnFetchWalletError( int error, string description )
	{
	}

	private PaymentService.Product ToProduct( Payment.Product milenorProduct )
	{
		// Client data is copied into a plain Dictionary, and the type and reference price are
		// turned into strings, to fit the Product constructor.
		StringDict milenorDict = milenorProduct.GetClientData();
		Dictionary<string, string> dict = new Dictionary<string, string>();

		foreach( KeyValuePair<string, string> pair in milenorDict )
		{
			dict.Add( pair.Key, pair.Value );
		}

		return new PaymentService.Product( milenorProduct.GetId(), milenorProduct.GetProductType().ToString(), milenorProduct.GetName(), milenorProduct.GetDescription(), milenorProduct.GetPrice(), milenorProduct.GetReferencePrice().ToString(), dict );
	}
}
