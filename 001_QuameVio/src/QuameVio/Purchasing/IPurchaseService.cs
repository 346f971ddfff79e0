/*
 * In-app purchase contract over Unity IAP: initialise it with product ids, a receipt validator and
 * a result callback, then query prices and buy by SKU. ProductFulfilled reports fulfilled
 * products.
 */
using System;
using UnityEngine.Purchasing;

namespace QuameVio.Purchasing
{
    public interface IPurchaseService
    {
        event Action<Product> ProductFulfilled;

        void InitService(string[] productIds, string androidPublicKey, IReceiptValidator validator, bool enableDebugLogging, Action<bool> initResultCallback, BasePurchaseServiceInitializer dontDestroyCoroutineRunner);

        bool PurchaseEnabled();

        string GetProductPrice(string sku);

        void PurchaseProduct(string sku, Action<string, Product, bool, Action> resultCallback);
    }
}
