// Stand-in for UnityEngine.Purchasing.UnityPurchasing and the store behind it (Unity IAP): initializes with the configured products, each priced at the next of the store's price points; every purchase is declined unless a test called StandInStore.SucceedNextPurchase() (paid) or DeferNextPurchase() (left pending: its transaction and a pending receipt reach ProcessPurchase).
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace UnityEngine.Purchasing
{
    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            if (listener == null) throw new ArgumentNullException("listener");
            if (builder == null) throw new ArgumentNullException("builder");
            var definitions = new List<ProductDefinition>(builder.products);
            StandInStore.NextFrame(delegate
            {
                if (definitions.Count == 0)
                {
                    listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                    return;
                }
                var controller = new StandInStoreController(listener);
                foreach (var d in definitions) controller.AddProduct(d);
                listener.OnInitialized(controller, controller);
            });
        }
    }

    // The test's switch and the frame queue of the stand-in store.
    public static class StandInStore
    {
        static bool s_SucceedNext;
        static bool s_DeferNext;
        static int s_TransactionCount;
        static List<Action> s_Queue = new List<Action>();
        static bool s_Hooked;

        public static void SucceedNextPurchase() { s_SucceedNext = true; }

        // The next purchase is left pending, as a payment that is still to be made: it gets its transaction and a pending receipt.
        public static void DeferNextPurchase() { s_DeferNext = true; }

        internal static bool TakeSuccess()
        {
            bool ok = s_SucceedNext;
            s_SucceedNext = false;
            return ok;
        }

        internal static bool TakeDeferral()
        {
            bool deferred = s_DeferNext;
            s_DeferNext = false;
            return deferred;
        }

        internal static string NextTransactionId() { return "GPA.STANDIN-" + (++s_TransactionCount).ToString("D4"); }

        internal static void NextFrame(Action action)
        {
            if (!s_Hooked)
            {
                s_Hooked = true;
                EngineHost.FrameStarted += RunQueue;
            }
            s_Queue.Add(action);
        }

        static void RunQueue()
        {
            if (s_Queue.Count == 0) return;
            var due = s_Queue;
            s_Queue = new List<Action>();
            foreach (var action in due)
            {
                try { action(); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }

    internal class StandInStoreController : IStoreController, IExtensionProvider, IAppleExtensions
    {
        readonly IStoreListener m_Listener;
        readonly ProductCollection m_Products = new ProductCollection();
        readonly HashSet<Product> m_Pending = new HashSet<Product>();
        Product m_InProgress;

        // The store's price points in US dollars; a product takes the next one in the order the game configures it.
        static readonly decimal[] s_PricePoints = { 0.99m, 2.99m, 4.99m, 9.99m, 19.99m, 49.99m, 99.99m };

        public StandInStoreController(IStoreListener listener) { m_Listener = listener; }

        public ProductCollection products { get { return m_Products; } }

        internal void AddProduct(ProductDefinition d)
        {
            if (m_Products.WithID(d.id) != null) return;
            // The price is picked by how many products are already in the collection, capped at
            // the last price point: the first product gets 0.99, the third 4.99, and the eighth
            // and every later one 99.99. In Unity IAP, by contrast, the store reports each
            // product's own price.
            decimal price = s_PricePoints[Math.Min(m_Products.all.Length, s_PricePoints.Length - 1)];
            m_Products.Add(new Product(d, new ProductMetadata("$" + price.ToString(System.Globalization.CultureInfo.InvariantCulture), d.id, "", "USD", price)));
        }

        public T GetExtension<T>() where T : IStoreExtension
        {
            if (this is T) return (T)(object)this;
            throw new ArgumentException("No extension of type " + typeof(T));
        }

        public void InitiatePurchase(string productId)
        {
            var product = m_Products.WithID(productId);
            if (product == null)
            {
                product = new Product(new ProductDefinition(productId, ProductType.Consumable), new ProductMetadata("", "", "", "", 0m));
                product.availableToPurchase = false;
                StandInStore.NextFrame(() => m_Listener.OnPurchaseFailed(product, PurchaseFailureReason.ProductUnavailable));
                return;
            }
            InitiatePurchase(product);
        }

        public void InitiatePurchase(Product product)
        {
            if (product == null) throw new ArgumentNullException("product");
            if (m_InProgress != null)
            {
                StandInStore.NextFrame(() => m_Listener.OnPurchaseFailed(product, PurchaseFailureReason.ExistingPurchasePending));
                return;
            }
            m_InProgress = product;
            bool paid = StandInStore.TakeSuccess();
            bool deferred = !paid && StandInStore.TakeDeferral();
            StandInStore.NextFrame(delegate
            {
                m_InProgress = null;
                if (!paid && !deferred)
                {
                    // A declined purchase has no transaction: no receipt of an earlier one stays on the product.
                    product.transactionID = null;
                    product.receipt = null;
                    m_Listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                    return;
                }
                product.transactionID = StandInStore.NextTransactionId();
                product.receipt = Receipt(product, deferred);
                m_Pending.Add(product);
                if (m_Listener.ProcessPurchase(new PurchaseEventArgs(product)) == PurchaseProcessingResult.Complete)
                    m_Pending.Remove(product);
            });
        }

        // Unity IAP's unified receipt for Google Play (purchase state 0 paid, 4 pending); the signature is empty (nothing here can sign it).
        static string Receipt(Product product, bool deferred)
        {
            var purchase = new Dictionary<string, object>
            {
                { "orderId", product.transactionID },
                { "packageName", Application.identifier },
                { "productId", product.definition.storeSpecificId },
                { "purchaseTime", DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() },
                { "purchaseState", deferred ? 4 : 0 },
                { "purchaseToken", product.transactionID.ToLowerInvariant() }
            };
            var payload = new Dictionary<string, object>
            {
                { "json", JsonConvert.SerializeObject(purchase) },
                { "signature", "" }
            };
            var receipt = new Dictionary<string, object>
            {
                { "Store", "GooglePlay" },
                { "TransactionID", product.transactionID },
                { "Payload", JsonConvert.SerializeObject(payload) }
            };
            return JsonConvert.SerializeObject(receipt);
        }

        public void ConfirmPendingPurchase(Product product)
        {
            if (product == null || !m_Pending.Remove(product))
                Debug.LogWarning("Unable to confirm purchase: it is not pending");
        }

        public void FetchAdditionalProducts(HashSet<ProductDefinition> definitions, Action successCallback, Action<InitializationFailureReason> failCallback)
        {
            if (definitions == null || definitions.Count == 0)
            {
                StandInStore.NextFrame(() => { if (failCallback != null) failCallback(InitializationFailureReason.NoProductsAvailable); });
                return;
            }
            foreach (var d in definitions) AddProduct(d);
            StandInStore.NextFrame(() => { if (successCallback != null) successCallback(); });
        }
    }
}
