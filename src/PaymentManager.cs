/*
 * Picks and runs the payment backend. In Awake, PaymentManager chooses FakePaymentService in the
 * editor and MilenorPaymentService elsewhere. It calls Init in Start and Shutdown in OnDestroy, so
 * the service exists before any Start-time caller reads PaymentService. FakePaymentService fills a
 * fixed catalog of five consumable coin bundles and completes every purchase after a one-second
 * delay.
 */
using System;
using System.Linq;
using Ralriro;
using UnityEngine;
using System.Collections.Generic;

public class FakePaymentService : PaymentService
{
	public override void Init()
	{
		// Client data holds the coins and extra amounts as strings; coins is read back with
		// int.Parse at purchase time.
		Catalog.Add( new Product( "coinsbundle1_99", "CONSUMABLE", "Pile of Gems", "", "$1.99", "1.99", new Dictionary<string, string> { 
			{ "coins", "20" },
			{ "extra", "0" }
		} ) );

		Catalog.Add( new Product( "coinsbundle4_99", "CONSUMABLE", "Pouch of Gems", "", "$4.99", "4.99", new Dictionary<string, string> { 
			{ "coins", "60" },
			{ "extra", "10" }
		} ) );

		Catalog.Add( new Product( "coinsbundle8_99", "CONSUMABLE", "Bag of Gems", "", "$8.99", "8.99", new Dictionary<string, string> { 
			{ "coins", "120" },
			{ "extra", "20" }
		} ) );

		Catalog.Add( new Product( "coinsbundle19_99", "CONSUMABLE", "Box of Gems", "", "$19.99", "19.99", new Dictionary<string, string> { 
			{ "coins", "280" },
			{ "extra", "30" }
		} ) );

		Catalog.Add( new Product( "coinsbundle39_99", "CONSUMABLE", "Crate of Gems", "", "$39.99", "39.99", new Dictionary<string, string> { 
			{ "coins", "600" },
			{ "extra", "40" }
		} ) );

        foreach (var p in Catalog)
        {
        }


		TriggerCatalogRefreshed();
	}

	public override void Shutdown()
	{
		
	}

	public override bool PurchaseProduct( string id )
	{
	    // Returns true at once. After one second the action hides the overlay and sends
	    // CoinsPurchased for any id, even one that is not in the catalog.
	    SingletonMonoBehaviour<GameManager>.Instance.DelayedLeanTweenCall(1.0f, ()=>{
	        Product prod =
                Catalog.Where(p => p.ProductId == id).FirstOrDefault();
            if (prod != null && prod.Type == "CONSUMABLE" && prod.ClientData.ContainsKey("coins") )
            {
                int amountCorrect = int.Parse(prod.ClientData["coins"]);
            }
            SingletonMonoBehaviour<PopupManager>.Instance.HideProcessingPurchaseOverlay();
            EventManager.SendSimpleEvent(Events.CoinsPurchased);
    	}
    	);
		return true;
	}
}

public class PaymentManager : SingletonMonoBehaviour<PaymentManager>
{
    private PaymentService m_paymentService;
    public PaymentService PaymentService
    {
        get
        {
            return m_paymentService;
        }
    }

    protected override void Awake()
    {
    	base.Awake();
    	
    	// Plain objects rather than components, so this manager alone drives their Init and
    	// Shutdown.
    	if( Application.isEditor )
    	{
			m_paymentService = new FakePaymentService();    		
    	}
    	else
    	{
			m_paymentService = new MilenorPaymentService();
    	}
    }
    
    void Start ()
    {
    	m_paymentService.Init();
    }
 
    protected override void OnDestroy()
    {
    	m_paymentService.Shutdown();
    	base.OnDestroy();
    }
}
