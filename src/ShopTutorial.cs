/*
 * Builds a shop screen in two asynchronous stages. Show creates the asset, identity and payment
 * services once and initializes payments against the "Simulator" provider. On success the catalog
 * is read, and the icon named by each product's "iconName" client data entry is requested from the
 * asset service. When assets arrive they are decoded into textures keyed by product name, and only
 * then does m_shopUIReady let DrawGUI list products with icons, names and prices, plus a Reload
 * button that restarts the chain. m_pageStatus reports each stage.
 */
using UnityEngine;
using System.IO;
using System;
using System.Collections.Generic;
using Ralriro;
using Debug = Ralriro.Debug;

public class ShopTutorial : TutorialView
{
    // Services that we're using in this tutorial
    private ServiceAssets m_assetsService;
    private ServicePayment m_paymentsService;
    private ServiceIdentity m_identityService;

    // Keep track of whether this view has been initialized
    bool m_initialized;
    /// <summary>
    /// Passed together with the provider name when the payment service is requested in Show.
    /// </summary>
    static string BUNDLE_ID = "com.cytavik.angrybirdsseasonshd.premium";

    // Main page style, will render in very large font size so we can click and see something on computer screens too
    GUIStyle m_style;

    // Keep track of products in the shop
    private CatalogProducts m_products;

    // All shop item assets
    Dictionary<string, Texture2D> m_assets;

    // Page status, showing progress
    private string m_pageStatus = string.Empty;

    // Check if shop UI is ready
    private bool m_shopUIReady;

    public override void DrawGUI()
    {
        Util.Label(80, "Status: " + m_pageStatus);
        Util.NextRow();

        // Until assets have loaded, only the status label is drawn.
        if (m_shopUIReady)
        {
            foreach (Ralriro.Payment.Product item in m_products)
            {
                Texture2D asset;
                // Products with no loaded texture, such as those without an "iconName" entry, are
                // left out of the list.
                if (m_assets.TryGetValue(item.GetName(), out asset))
                {
                    if (GUI.Button(Util.GetRect(30), asset))
                    {
                        // Temporarily do nothing
                    }
                    Util.Label(30, item.GetName() + " " + item.GetPrice());
                    Util.NextRow();
                }
            }

            if (Util.Button("Reload"))
            {
                LoadShopContents();
            }
        }
    }

    // Prepare to load shop contents
    private void LoadShopContents()
    {
        m_pageStatus = "Initializing...";
        // Hides the list while re-initializing; the product and texture collections are replaced
        // later by the callbacks.
        m_shopUIReady = false;
        var result = m_paymentsService.Initialize(OnPaymentInitializedSuccess
                                                  , OnPaymentInitializedError
                                                  , onInitializeProgress);
        if (result != Ralriro.Payment.ErrorStatus.Success)
        {
            m_pageStatus = "Error initializing payments: " + result;
            // On an immediate failure, the list is shown again with the previous products, so
            // Reload stays reachable.
            m_shopUIReady = true;
        }
    }

    private void OnAssetLoadSuccess(StringDict assets)
    {
        // A new dictionary on each load drops textures from a previous run.
        m_assets = new Dictionary<string, Texture2D>();

        foreach (Ralriro.Payment.Product item in m_products)
        {
            string iconAssetName;
            if (item.GetClientData().TryGetValue("iconName", out iconAssetName))
            {
                // The 5 by 5 size is only a starting point; Texture2D.LoadImage resizes the
                // texture to the decoded image.
                var sampleTexture = new Texture2D(5, 5);
                // assets maps each requested asset name to a local file path, which is read whole
                // and decoded; the indexer assumes every requested name is present.
                sampleTexture.LoadImage(System.IO.File.ReadAllBytes(assets[iconAssetName]));
                m_assets[item.GetName()] = sampleTexture;
            }
        }
        m_shopUIReady = true;
        m_pageStatus = "Ready";
    }

    private void OnAssetLoadError(StringList assetList, StringList assetsMissing, Ralriro.Assets.ErrorCode status, string message)
    {
        m_pageStatus = "Asset loading failed: " + assetsMissing + ", code: " + status;
        // Clearing the products makes the list render empty while Reload stays available.
        m_products.Clear();
        m_shopUIReady = true;
    }

    private void OnAssetLoadProgress(StringDict downloaded, StringList loading, double totalToDownload, double nowDownloaded)
    {
        // loading[0] is shown as the current asset and the byte counts are truncated to int; for
        // example, 1536.7 of 4096.0 bytes reads as 1536/4096.
        m_pageStatus = string.Format("Loading asset {0}, {1} assets in queue, downloaded {2}/{3} bytes",
                                     loading[0],
                                     loading.Count,
                                     (int)nowDownloaded,
                                     (int)totalToDownload);
    }

    private void OnPaymentInitializedSuccess(string message)
    {
        // Payments have been initialized so we can fetch contents and load assets for the catalog
        m_products = m_paymentsService.GetCatalog();

        // Only products with an "iconName" entry add an asset to the request, mirroring the lookup
        // in OnAssetLoadSuccess.
        var assetsToLoad = new StringList();
        foreach (Ralriro.Payment.Product item in m_products)
        {
            string iconAssetName;
            if (item.GetClientData().TryGetValue("iconName", out iconAssetName))
            {
                assetsToLoad.Add(iconAssetName);
            }
        }
        // The next stage runs in OnAssetLoadSuccess or OnAssetLoadError.
        m_assetsService.Load(assetsToLoad, OnAssetLoadSuccess, OnAssetLoadError, OnAssetLoadProgress);
        m_pageStatus = "Loading assets";
    }

    // Called during the service attempts to initialize
    public void onInitializeProgress(Ralriro.Payment.Info info)
    {
    }

    // Use this for initialization
    private void Awake()
    {
        TutorialName = "Shop";
        m_style = new GUIStyle();
        m_style.fontSize = 40;
    }

    public override void Show()
    {
        // Services are obtained and initialization is requested only on the first Show; failures
        // clear the flag so a later Show starts over.
        if (!m_initialized)
        {
            m_pageStatus = "Initializing...";
            m_initialized = true;
            //get service obj
            m_assetsService = CytavikServiceManager.GetServiceAssets();
            m_identityService = CytavikServiceManager.GetServiceIdentity();
            m_paymentsService = CytavikServiceManager.GetServicePayment("Simulator", BUNDLE_ID);
            var result = m_paymentsService.Initialize(OnPaymentInitializedSuccess
                                                      , OnPaymentInitializedError
                                                      , onInitializeProgress);
            if (result != Ralriro.Payment.ErrorStatus.Success)
            {
                m_pageStatus = "Error initializing payments.";
                m_initialized = false;
            }
        }
    }

    public override void OnHide()
    {
        base.OnHide();
    }

    private void Update()
    {
        
    }

    private void OnPaymentInitializedError(int status, string error)
    {
        m_pageStatus = "Error initializing payments.";
        // Only m_initialized is reset here, so the next Show requests fresh services and
        // initializes again.
        m_initialized = false;
    }
}
