/*
 * Adapts Unity IAP's IStoreListener callbacks into C# events, so a purchase service can subscribe
 * to them instead of implementing the interface itself.
 */
using System;
using UnityEngine.Purchasing;

namespace QuameVio.Purchasing
{
    /// <summary>
    /// Turns the store's callbacks into events. Purchases stay pending until the buyer confirms
    /// them with IStoreController.ConfirmPendingPurchase after fulfilment.
    /// </summary>
    public class StoreListener : IStoreListener
    {
        public event Action InitializationFailed;
        public event Action<IStoreController, IExtensionProvider> InitializationSucceeded;
        public event Action<Product> PurchaseSuccess;
        public event Action<Product, PurchaseFailureReason> PurchaseFailed;

        public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            // An event with no subscribers is null, and invoking it would throw. Every raise in
            // this class therefore checks first.
            if (InitializationSucceeded != null)
            {
                InitializationSucceeded(controller, extensions);
            }
        }

        public void OnInitializeFailed(InitializationFailureReason error)
        {
            // The failure is logged even when nobody listens, so a failed store setup still leaves
            // a trace.
            LogIt.Warn(this, "Store initialization failed: " + error);
            if (InitializationFailed != null)
            {
                InitializationFailed();
            }
        }

        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
        {
            // Listeners run synchronously here, before the result is returned to Unity IAP.
            if (PurchaseSuccess != null)
            {
                PurchaseSuccess(e.purchasedProduct);
            }
            // Pending is returned even when no PurchaseSuccess handler exists. The purchase then
            // stays unconfirmed, and Unity IAP hands it to ProcessPurchase again on a later
            // initialisation until ConfirmPendingPurchase is called.
            return PurchaseProcessingResult.Pending;
        }

        public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
        {
            if (PurchaseFailed != null)
            {
                PurchaseFailed(product, failureReason);
            }
        }
    }
}
