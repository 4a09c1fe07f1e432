/*
 * Draws an immediate-mode payment test screen whose buttons drive a payment service: switching
 * provider, restoring purchases, consuming a voucher, fetching the wallet, counting vouchers and
 * buying catalog products. Show obtains the default service and initializes it. On success,
 * onInitializeSuccess records another available provider name for the switch button and loads the
 * catalog, which DrawGUI later turns into purchase buttons. Every callback only writes a message
 * into the static _lastEvent, which DrawGUI shows each frame. OnHide disposes and clears the
 * service, so Show or the switch button must set it before the other service buttons are pressed.
 */
using System;
using UnityEngine;

public class PaymentUI : TutorialView
{
    /// <summary>
    /// Name of a provider other than the current one; it is both the switch button's caption and
    /// the provider requested when that button is pressed, starts as "Simulator", and OnHide resets
    /// it to that value.
    /// </summary>
    private static string otherProvider = "Simulator";

    private Ralriro.CatalogProducts _catalog;
    /// <summary>
    /// Static, so the message is shared by every instance and outlives a hide; each callback
    /// overwrites it rather than appending.
    /// </summary>
    private static string _lastEvent = "Ok";
    private static string PAYMENT = "[PaymentUI] ";

    // service exposed by server
    private Ralriro.ServicePayment m_payment;

    public GUIStyle myGUIStyle;

    public override void DrawGUI()
    {
        // modifier is the y coordinate of the current row, stepped by 100, so rows sit at y 100,
        // 200, 300 and 400, and the product list starts at 500.
        int modifier = 100;
        GUI.Label(new Rect(10, modifier, 100, 30), "Last Event");
        // The edited text returned by TextField is discarded, so the field only displays
        // _lastEvent.
        GUI.TextField(new Rect(110, modifier, 300, 30), _lastEvent);
        modifier += 100;
        // The current service is disposed before the named provider is requested, so only one
        // service object is held at a time.
        if (GUI.Button(new Rect(230, modifier, 150, 50), otherProvider))
        {
            if (m_payment != null)
            {
                m_payment.Dispose();
                m_payment = null;
            }
            m_payment = CytavikServiceManager.GetServicePayment(PaymentUI.otherProvider);
            // A service that is already initialized won't call back, so the success handler is
            // called directly to refresh the alternate provider and the catalog.
            if (!m_payment.IsInitialized())
            {
                Ralriro.Payment.ErrorStatus result = m_payment.Initialize(
                                                     new Ralriro.ServicePayment.SuccessCallback(onInitializeSuccess),
                                                     new Ralriro.ServicePayment.ErrorCallback(onInitializeError),
                                                     new Ralriro.ServicePayment.ProgressCallback(onInitializeProgress));
                if (result != Ralriro.Payment.ErrorStatus.Success)
                {
                    // deal with error
                }

            }
            else
            {
                onInitializeSuccess(m_payment.GetProviderName());
            }

        }
        modifier += 100;
        // Restore and Consume One share a row, at x 10 and x 230 on the same y.
        if (GUI.Button(new Rect(10, modifier, 200, 50), "Restore"))
        {
            // m_payment is used without a null check, so this relies on Show or the switch button
            // having set it.
            Ralriro.Payment.ErrorStatus result = m_payment.RestorePurchases(new Ralriro.ServicePayment.SuccessCallback(OnRestoreSuccess),
                                                 new Ralriro.ServicePayment.ErrorCallback(OnRestoreError),
                                                 new Ralriro.ServicePayment.ProgressCallback(OnRestoreProgress));
            if (result != Ralriro.Payment.ErrorStatus.Success)
            {
                // deal with error
            }
        }

        if (GUI.Button(new Rect(230, modifier, 150, 50), "Consume One"))
        {
            Ralriro.WalletVouchers vouchers = m_payment.GetVouchers();
            // An empty wallet, or one holding a single non-consumable voucher, is reported without
            // calling the service; with two or more vouchers and none consumable, the loop finds
            // nothing and _lastEvent keeps its previous text.
            if (vouchers.Count == 0)
            {
                _lastEvent = "Nothing to consume !!!";
            }
            else if (vouchers.Count == 1
                && !vouchers[0].IsConsumable())
            {
                _lastEvent = "Can't consume non-consumable voucher !!!";
            }
            else
            {
                foreach (Ralriro.Payment.Voucher v in vouchers)
                {
                    if (v.IsConsumable() == true)
                    {
                        Ralriro.Payment.ErrorStatus result = m_payment.ConsumeVoucher(v,
                                                             new Ralriro.ServicePayment.ConsumeSuccessCallback(OnVoucherConsumeSuccess),
                                                             new Ralriro.ServicePayment.ConsumeErrorCallback(OnVoucherConsumeError));

                        if (result != Ralriro.Payment.ErrorStatus.Success)
                        {
                            // deal with error
                        }
                        // Stops after the first consumable voucher, so each press consumes at most
                        // one.
                        break;
                    }
                }
            }


        }
        modifier += 100;
        if (GUI.Button(new Rect(10, modifier, 200, 50), "Fetch Wallet"))
        {
            Ralriro.Payment.ErrorStatus result = m_payment.FetchWallet(
                                                 new Ralriro.ServicePayment.SuccessCallback(onFetchWalletSuccess),
                                                 new Ralriro.ServicePayment.ErrorCallback(onFetchWalletError));
            if (result != Ralriro.Payment.ErrorStatus.Success)
            {
                // deal with error
            }
        }
        if (GUI.Button(new Rect(230, modifier, 150, 50), "Get Vouchers"))
        {
            Ralriro.WalletVouchers vouchers = m_payment.GetVouchers();
            // The message reports only the number of vouchers held locally; no request is sent.
            _lastEvent = "Get Vouchers number: " + vouchers.Count;
            foreach (Ralriro.Payment.Voucher v in vouchers)
            {
            }
        }
        modifier += 100;
        // The catalog stays null until the first successful initialization, so no purchase buttons
        // appear before that.
        if (_catalog != null)
        {
            // productX holds the y coordinate of each product button, starting at 500 and growing
            // by 70 per shown product.
            int productX = modifier;
            int productModifier = 70;
            foreach (Ralriro.Payment.Product product in _catalog)
            {
                // Subscription and Unknown products are skipped before the position advances, so
                // they leave no gap in the column.
                if (product.GetProductType() == Ralriro.Payment.Product.ProductType.Subscription
                    || product.GetProductType() == Ralriro.Payment.Product.ProductType.Unknown)
                {
                    continue;
                }
                if (GUI.Button(new Rect(10, productX, 350, 50), product.GetId()))
                {
                    Ralriro.Payment.ErrorStatus result = m_payment.PurchaseProduct(product,
                                                         new Ralriro.ServicePayment.PurchaseSuccessCallback(OnPurchaseSuccess),
                                                         new Ralriro.ServicePayment.PurchaseErrorCallback(OnPurchaseError),
                                                         new Ralriro.ServicePayment.ProgressCallback(OnPurchaseProgress));
                    if (result != Ralriro.Payment.ErrorStatus.Success)
                    {
                        // deal with error
                    }
                }
                // For example, the first shown product sits at y 500, the second at 570 and the
                // third at 640.
                productX += productModifier;
            }
        }
    }

	// Use this for initialization
    private void Awake()
    {
        TutorialName = "Payment";
    }

    public override void Show()
    {
        // An existing service is reused; otherwise the default provider is requested, with no
        // provider name given.
        if (m_payment == null)
        {
            //get service obj
            m_payment = CytavikServiceManager.GetServicePayment();
        }
        if (!m_payment.IsInitialized())
        {
            Ralriro.Payment.ErrorStatus result = m_payment.Initialize(
                                                 new Ralriro.ServicePayment.SuccessCallback(onInitializeSuccess),
                                                 new Ralriro.ServicePayment.ErrorCallback(onInitializeError),
                                                 new Ralriro.ServicePayment.ProgressCallback(onInitializeProgress));
            if (result != Ralriro.Payment.ErrorStatus.Success)
            {
                // deal with error
            }
        }
        else
        {
            // Calling the success handler here refreshes the alternate provider and the catalog
            // when the service was already initialized.
            onInitializeSuccess(m_payment.GetProviderName());
        }
    }

    public override void OnHide()
    {
        base.OnHide();
        // Assumes a service is held. The next Show then requests a fresh default service, and the
        // switch button's caption goes back to "Simulator".
        m_payment.Dispose();
        m_payment = null;
        PaymentUI.otherProvider = "Simulator";
    }

    // Called when service is successfully initialized
    public void onInitializeSuccess(string provider)
    {
        // Picks the first listed provider whose name differs ordinally from the current one. With
        // providers Simulator and X and current Simulator, the result is X; after switching to X,
        // it is Simulator again. If no listed name differs, otherProvider keeps its previous
        // value.
        Ralriro.StringList list = Ralriro.Payment.GetProviders();
        foreach (string prov in list)
        {
            if (provider.Equals(prov, StringComparison.Ordinal) == false)
            {
                PaymentUI.otherProvider = prov;
                break;
            }
        }
        PaymentUI._lastEvent = "Payment provider initialized " + provider;
        // The catalog is replaced with the newly initialized provider's products, which DrawGUI
        // lists from the next frame.
        _catalog = m_payment.GetCatalog();
    }
    // Called during the service attempts to initialize
    public void onInitializeProgress(Ralriro.Payment.Info info)
    {
        PaymentUI._lastEvent = "Payment initialization in progress " + info.GetProductId();
    }
    // Called when service fails to initialize
    public void onInitializeError(int status, string error)
    {
        PaymentUI._lastEvent = "Payment provider initialization failed";
    }
    public void OnRestoreSuccess(string info)
    {
        PaymentUI._lastEvent = "Restore success " + info;
    }
    public void OnRestoreError(int status, string error)
    {
        PaymentUI._lastEvent = "Restore error: " + status + ", " + error;
    }
    public void OnRestoreProgress(Ralriro.Payment.Info info)
    {
        PaymentUI._lastEvent = "Payment initialization in progress " + info.GetProductId();
    }
    public void onFetchWalletSuccess(string status)
    {
        // The count is read from the service after the fetch completes, so it reflects the wallet
        // just fetched.
        PaymentUI._lastEvent = "Wallet fetch success " + status + " vouchers: " + m_payment.GetVouchers().Count;
    }
    public void onFetchWalletError(int status, string error)
    {
        PaymentUI._lastEvent = "Wallet fetch failed " + status + " " + error;
    }
    public void OnPurchaseSuccess(Ralriro.Payment.Info info)
    {
        PaymentUI._lastEvent = "Purchase success " + info.GetStatus();
    }
    public void OnPurchaseError(int status, Ralriro.Payment.Info info)
    {
        // Unlike the other error callbacks, this one gets an Info object, whose status is shown
        // next to the numeric status.
        PaymentUI._lastEvent = "Purchase failed, status: " + status + " payment status: " + info.GetStatus();
    }
    public void OnPurchaseProgress(Ralriro.Payment.Info info)
    {
        PaymentUI._lastEvent = "Purchase in progress " + info.GetStatus();
    }
    public void OnVoucherConsumeSuccess(String voucherId)
    {
        PaymentUI._lastEvent = "Voucher consume success";
    }
    public void OnVoucherConsumeError(int status, string error)
    {
        PaymentUI._lastEvent = "Voucher consume failed";
    }
}
