/*
 * Sells one non-consumable remove-ads product through Unity IAP and tells ShinyRacingManager when
 * it is bought or restored. The store controller and extension provider are static, so once
 * OnInitialized stores them, every Purchaser instance shares them and none initializes again.
 * Purchases and restores are asynchronous: BuyNonConsumable and RestorePurchases only start them,
 * and outcomes arrive later through ProcessPurchase or OnPurchaseFailed.
 */
using System;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;

public class Purchaser : MonoBehaviour, IStoreListener
{

    //in Code
    //Non Consumable Item
    private static string kProductIDNonConsumable = "com.galmevo.bitracing.removeads";

    //in Store
    private static string kProductNameAppleNonConsumable = "com.galmevo.bitracing.removeads";
    private static string kProductNameGooglePlayNonConsumable = "com.galmevo.bitracing.removeads";

    public ShinyRacingManager _scM;

    /// <summary>
    /// Static, so they outlive this component and are shared by all instances; both must be set for
    /// IsInitialized to report true.
    /// </summary>
    private static IStoreController m_StoreController;
    private static IExtensionProvider m_StoreExtensionProvider;

    static Action<bool> bk;

    private void Start()
    {
        // Start initializes only when no controller exists yet, and InitializePurchasing repeats
        // the check through IsInitialized.
        if (m_StoreController == null)
        {
            InitializePurchasing();
        }
    }

    public void InitializePurchasing()
    {
        if (IsInitialized())
        {
            return;
        }
        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
        // The same store identifier is mapped for both the Apple App Store and Google Play.
        builder.AddProduct(kProductIDNonConsumable, ProductType.NonConsumable, new IDs
        {
            { kProductNameAppleNonConsumable, AppleAppStore.Name },
            { kProductNameGooglePlayNonConsumable, GooglePlay.Name },
        });
        // Initialization finishes later with OnInitialized or OnInitializeFailed; until then
        // buying only logs a failure.
        UnityPurchasing.Initialize(this, builder);
    }

    private bool IsInitialized()
    {
        return m_StoreController != null && m_StoreExtensionProvider != null;
    }


    public void BuyNonConsumable()
    {
        BuyProductID(kProductIDNonConsumable);
    }

    private void BuyProductID(string productId)
    {
        try
        {
            if (IsInitialized())
            {
                Product product = m_StoreController.products.WithID(productId);

                // A product the store did not return, or one marked unavailable, is not bought;
                // only a log line records it.
                if (product != null && product.availableToPurchase)
                {
                    Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));
                    m_StoreController.InitiatePurchase(product);
                }
                else
                {
                    Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
                }
            }
            else
            {
                Debug.Log("BuyProductID FAIL. Not initialized.");
            }
        }
        catch (Exception e)
        {
            Debug.Log("BuyProductID: FAIL. Exception during purchase. " + e);
        }
    }

    public void RestorePurchases()
    {
        if (!IsInitialized())
        {
            Debug.Log("RestorePurchases FAIL. Not initialized.");
            return;
        }

        // Restoring runs only on iOS and macOS players; restored transactions come back through
        // ProcessPurchase like new purchases, so removing ads on restore needs no extra code here.
        if (Application.platform == RuntimePlatform.IPhonePlayer ||
            Application.platform == RuntimePlatform.OSXPlayer)
        {
            Debug.Log("RestorePurchases started ...");

            var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();
            apple.RestoreTransactions((result) => {
                Debug.Log("RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.");
            });
        }
        else
        {
            Debug.Log("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
        }
    }

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        Debug.Log("OnInitialized: PASS");

        m_StoreController = controller;
        m_StoreExtensionProvider = extensions;
    }


    public void OnInitializeFailed(InitializationFailureReason error)
    {
        Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
    }


    /// <summary>
    /// Returning Complete for every product tells the store each transaction is finished, so it is
    /// not delivered again; only the remove-ads id, compared ordinally, calls purchasedRemoveAds.
    /// </summary>
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        if (String.Equals(args.purchasedProduct.definition.id, kProductIDNonConsumable, StringComparison.Ordinal))
        {
            Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));

            _scM.purchasedRemoveAds();
        }

        return PurchaseProcessingResult.Complete;
    }


    public void OnPurchaseFailed(UnityEngine.Purchasing.Product product, PurchaseFailureReason failureReason)
    {
        Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));
    }
}
