/*
 * Wraps Unity IAP in a single shared instance that loads consumable product ids, runs one purchase
 * at a time and validates each receipt before handing the caller an action that confirms and
 * announces the product. InitService configures the store and starts initialization. The store
 * listener's events then feed the private handlers. Purchases run as coroutines on the supplied
 * runner: PurchaseThroughStoreControllerRoutine waits on the one-slot success or failure fields
 * the handlers fill, and ValidatePurchaseRoutine waits on the receipt validator, both bounded by
 * TimeoutSeconds. Purchases the store reports for any sku other than SkuInProgress are parked in
 * UnfulfilledConsumables until FulfillUnfulfilled or a repeat purchase of the same sku validates
 * them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Extension;
using UnityEngine.Purchasing.Security;

namespace QuameVio.Purchasing
{
    public class PurchaseService : IPurchaseService
    {
        /// <summary>
        /// Public face of the private MProductFulfilledEvent. Subscribers receive each product
        /// right after its fulfillment action has confirmed the pending purchase with the store.
        /// </summary>
        public event Action<Product> ProductFulfilled
        {
            add { MProductFulfilledEvent += value; }
            remove { MProductFulfilledEvent -= value; }
        }

        public static IPurchaseService Instance { get { return MInstance; } }
        private event Action<Product> MProductFulfilledEvent;
        /// <summary>
        /// Created once when the type initializes. The private constructor means Instance is the
        /// only way to reach the service.
        /// </summary>
        private static readonly IPurchaseService MInstance = new PurchaseService();
        private PurchaseService() {}

        /// <summary>
        /// Budget in seconds for the store to answer a purchase and the validator to answer. Both
        /// waits in a normal purchase measure from the same PurchaseStartTime, so together they
        /// share this one window.
        /// </summary>
        public const float TimeoutSeconds = 30f;

        private IStoreController StoreController;
        private IExtensionProvider ExtensionProvider;
        private Action<bool> InitializationCallback;

        private IGooglePlayConfiguration GooglePlayConfiguration;
        private ConfigurationBuilder ConfigurationBuilder;

        private IPurchasingModule PurchasingModule;
        private CrossPlatformValidator Validator;
        private IReceiptValidator ReceiptValidator;

        /// <summary>
        /// Products the store reported outside the purchase in progress, keyed to the action that
        /// confirms and announces them. Entries leave the map through that action or through
        /// FulfillAfterValidationRoutine.
        /// </summary>
        private readonly Dictionary<Product, Action> UnfulfilledConsumables = new Dictionary<Product, Action>();
        private readonly StoreListener StoreListener = new StoreListener();

        private BasePurchaseServiceInitializer CoroutineRunner;

        /// <summary>
        /// Sku of the purchase being run; null or empty means none. It gates new purchases and
        /// decides whether a store callback belongs to the current purchase. PurchaseProductRoutine
        /// clears it on every exit after setting it.
        /// </summary>
        private string SkuInProgress;
        /// <summary>
        /// One-slot handoffs from the store listener handlers to
        /// PurchaseThroughStoreControllerRoutine, which polls them once per frame and nulls them as
        /// it consumes them.
        /// </summary>
        private Product _successfulPurchaseThatNeedsToBeValidated;
        private Product _failedPurchaseThatNeedsToBeProcessed;
        private float PurchaseStartTime;
        /// <summary>
        /// Time.time when UnityPurchasing.Initialize was called. It stays -1 until then, which
        /// GetProductData uses to tell "never started" from "still initializing".
        /// </summary>
        private float InitializationTimeStart = -1;

        /// <summary>
        /// Sets up the store and starts asynchronous initialization. initResultCallback is invoked
        /// later through DispatchInitializationCallback, not before this returns. A second call
        /// after a successful init reports false at once and changes nothing. Every product id is
        /// registered as a consumable.
        /// </summary>
        public void InitService(string[] productIds, string androidPublicKey, IReceiptValidator validator, bool enableDebugLogging, Action<bool> initResultCallback, BasePurchaseServiceInitializer dontDestroyCoroutineRunner)
        {
            LogIt.Log("**** InitService on purchase service.  ProductIds.Length = " + productIds.Length, Color.yellow);

            this.CoroutineRunner = dontDestroyCoroutineRunner;
            if (CoroutineRunner == null)
            {
                LogIt.Error(this, "Need a CoroutineRunner that does not get destroyed!");
            }
            
            if (productIds.Length > 0)
            {
                for (int i = 0; i < productIds.Length; i++)
                {
                    LogIt.Log("**** Product - " + productIds[i], Color.yellow);
                }
            }

            if (initResultCallback == null)
            {
                LogIt.Error(this, "null initResultCallback");
            }

            // A non-null StoreController only exists after HandleInitializationSuccess, so this
            // rejects re-initialization of a working store.
            if (StoreController != null)
            {
                LogIt.Error(this, "Double Initialization");
                if (initResultCallback != null)
                {
                    initResultCallback(false);
                }
                return;
            }

            // A callback left from an earlier call wins over the new one. A failed init clears it
            // in DispatchInitializationCallback, which lets a retry register a fresh callback.
            if (InitializationCallback != null)
            {
                LogIt.Error(this, "Double InitializationCallbacks not supported");
            }
            else if (initResultCallback != null)
            {
                InitializationCallback = initResultCallback;
            }

            this.ReceiptValidator = validator;
            if (ReceiptValidator == null)
            {
                LogIt.Warn(this, "Null ReceiptValidator. Payments won't be verified!");
            }

            // Bound before Initialize so that the first listener events already reach the
            // handlers.
            BindToStoreListener();

            if (PurchasingModule == null)
            {
                PurchasingModule = StandardPurchasingModule.Instance();
            }
            // The flag only picks the fake store's UI mode. Nothing else here reads it.
            SetDebugUiMode(PurchasingModule, enableDebugLogging);

            if (ConfigurationBuilder == null)
            {
                ConfigurationBuilder = ConfigurationBuilder.Instance(this.PurchasingModule);
            }

            // The Google Play configuration receives the public key that the store uses for its
            // own receipt checks. A null result is logged and initialization continues without a
            // key.
            GooglePlayConfiguration = ConfigurationBuilder.Configure<IGooglePlayConfiguration>();
            if (GooglePlayConfiguration == null)
            {
                LogIt.Error(this, "Received null GooglePlayConfiguration");
            }
            else
            {
                GooglePlayConfiguration.SetPublicKey(androidPublicKey);
            }

            AddProductIds(ConfigurationBuilder, productIds);

            // Recorded just before Initialize so GetProductData can report how long initialization
            // has been pending.
            InitializationTimeStart = Time.time;
            UnityPurchasing.Initialize(StoreListener, ConfigurationBuilder);
        }

        /// <summary>
        /// Registers extra consumable skus with an already initialized store. StoreController is
        /// used directly, so this must follow a successful InitService. Null or empty entries are
        /// skipped. An empty or null list logs an error and fetches nothing.
        /// </summary>
        public void AddSKUs(List<string> skus)
        {
            if (skus == null || skus.Count <= 0)
            {
                LogIt.Error(this, "No skus to add.");
                return;
            }

            // A set collapses repeats of the same definition before the fetch.
            var productDefinitions = new HashSet<ProductDefinition>();
            for (var i = 0; i < skus.Count; i++)
            {
                var sku = skus[i];
                if (string.IsNullOrEmpty(sku))
                {
                    LogIt.Error(this, "AddSkus encountered a null or empty sku.");
                    continue;
                }

                var product = new ProductDefinition(sku, ProductType.Consumable);
                productDefinitions.Add(product);
            }

            this.StoreController.FetchAdditionalProducts(productDefinitions, OnProductsFetchedSuccess, OnProductsFetchedFailed);
        }

        private void OnProductsFetchedFailed(InitializationFailureReason errorReason)
        {
            LogIt.Error(this, "Unable to fetch new skus. Received " + errorReason);
        }

        private void OnProductsFetchedSuccess()
        {
            LogIt.Log(this, "Successfully ran AddSKUs");
        }

        /// <summary>
        /// Removes each handler before adding it, so repeated InitService calls leave exactly one
        /// subscription per event instead of stacking duplicates.
        /// </summary>
        private void BindToStoreListener()
        {
            this.StoreListener.InitializationFailed -= HandleInitializationFailed;
            this.StoreListener.InitializationFailed += HandleInitializationFailed;

            this.StoreListener.InitializationSucceeded -= HandleInitializationSuccess;
            this.StoreListener.InitializationSucceeded += HandleInitializationSuccess;

            this.StoreListener.PurchaseSuccess -= HandlePurchaseSuccess;
            this.StoreListener.PurchaseSuccess += HandlePurchaseSuccess;

            this.StoreListener.PurchaseFailed -= HandlePurchaseFailure;
            this.StoreListener.PurchaseFailed += HandlePurchaseFailure;
        }

        /// <summary>
        /// Records a failure only when it names the sku now being bought. Failures with missing
        /// data, with no purchase running, or for another sku are logged and dropped, so they never
        /// end the current wait.
        /// </summary>
        private void HandlePurchaseFailure(Product failed, PurchaseFailureReason reason)
        {
            if (failed == null || failed.definition == null || string.IsNullOrEmpty(failed.definition.id))
            {
                LogIt.Error(this, "HandlePurchaseFailure is missing product data");
                return;
            }

            if (string.IsNullOrEmpty(SkuInProgress))
            {
                LogIt.Error(this, "Unexpected missing SkuInProgress");
                return;
            }
            else if (failed.definition.id != SkuInProgress)
            {
                LogIt.Error(this, "Unexpected failed purchase and SkuInProgress mismatch");
                return;
            }

            // PurchaseThroughStoreControllerRoutine picks this up on its next frame and reports
            // failure.
            this._failedPurchaseThatNeedsToBeProcessed = failed;
        }

        /// <summary>
        /// Routes a purchased product by sku. The current purchase's product goes to the handoff
        /// slot for validation. Anything else, such as a purchase the store delivers when no
        /// purchase is running, is parked in UnfulfilledConsumables. Reporting the same product
        /// again replaces its action.
        /// </summary>
        private void HandlePurchaseSuccess(Product p)
        {
            if (p == null || p.definition == null || string.IsNullOrEmpty(p.definition.id))
            {
                LogIt.Error(this, "HandlePurchaseSuccess received a null p");
                return;
            }
            else if (!string.IsNullOrEmpty(SkuInProgress) && SkuInProgress == p.definition.id)
            {
                this._successfulPurchaseThatNeedsToBeValidated = p;
            }
            else
            {
                UnfulfilledConsumables[p] = CreateFulfillmentAction(p);
            }
        }

        /// <summary>
        /// Builds the closure that completes a purchase. It drops the product from
        /// UnfulfilledConsumables, confirms the pending purchase with the store controller, then
        /// raises ProductFulfilled. The confirmation happens even when nobody is subscribed. Only
        /// the missing announcement is logged.
        /// </summary>
        private Action CreateFulfillmentAction(Product p)
        {
            Action fulfillmentAction = delegate()
            {
                if (UnfulfilledConsumables.ContainsKey(p))
                {
                    UnfulfilledConsumables.Remove(p);
                }

                this.StoreController.ConfirmPendingPurchase(p);

                if (MProductFulfilledEvent == null)
                {
                    LogIt.Error(this, "Nothing is listening to ProductFulfilled from PurchaseService " + GetHashCode() + " . We should report purchases!");
                }
                else
                {
                    LogIt.Garth(this, "Announcing that we have FulfilledProduct " + p.definition.id);
                    MProductFulfilledEvent(p);
                }
            };

            return fulfillmentAction;
        }

        /// <summary>
        /// Validation timed against PurchaseStartTime, so it gets only what is left of the purchase
        /// window. Example: if the store answered 25 s after the purchase started, validation has
        /// about 5 s.
        /// </summary>
        private IEnumerator ValidatePurchaseRoutine(Product p, Action<bool, Product> validationCallback)
        {
            return ValidatePurchaseRoutine(p, validationCallback, this.PurchaseStartTime);
        }

        /// <summary>
        /// Runs the receipt validator and waits until it reports back or until startTime plus
        /// TimeoutSeconds passes. It calls validationCallback exactly once with true only if the
        /// validator finished and reported success. A null callback ends the routine silently.
        /// Every other early exit reports false.
        /// </summary>
        private IEnumerator ValidatePurchaseRoutine(Product p, Action<bool, Product> validationCallback, float startTime)
        {
            if (validationCallback == null)
            {
                LogIt.Error(this, "null validationCallback");
                yield break;
            }

            if (p == null || p.definition == null || string.IsNullOrEmpty(p.definition.id))
            {
                LogIt.Error(this, "Missing product information for validation");
                validationCallback(false, p);
                yield break;
            }

            LogIt.Log(this, "Starting to validate " + p.definition.id);

            if (ReceiptValidator == null)
            {
                LogIt.Error(this, "null ReceiptValidator. Failing validation!");
                validationCallback(false, p);
                yield break;
            }

            var success = false;
            var validationFinished = false;
            // The validator may answer synchronously or on a later frame. These captured flags let
            // the loop below see the answer either way. A product mismatch is logged but does not
            // change the result.
            Action<bool, Product> validationResultCallback = delegate(bool succ, Product prod)
            {
                success = succ;
                if (!prod.Equals(p))
                {
                    LogIt.Error(this, "Validation had a mismatched product error.");
                }
                validationFinished = true;
            };

            // A throwing validator counts as a failed validation rather than ending the coroutine
            // with an exception.
            try
            {
                this.ReceiptValidator.Validate(p, validationResultCallback);
            }
            catch (Exception exc)
            {
                LogIt.Error(this, "ReceiptValidator gave us " + exc + ": " + exc.Message);
                validationCallback(false, p);
                yield break;
            }
            
            // Checked once per frame. Example: with startTime 10 and no answer, the loop ends on
            // the first frame after Time.time passes 40, and the result is false.
            while (validationFinished == false && Time.time <= startTime + PurchaseService.TimeoutSeconds) // yield until validation is complete or the purchase timeout has elapsed
            {
                yield return null;
            }

            if (validationFinished && success)
            {
                validationCallback(true, p);
            }
            else
            {
                validationCallback(false, p);
            }
        }

        /// <summary>
        /// Returns a copy of the keys, so callers can iterate it while FulfillUnfulfilled changes
        /// the map.
        /// </summary>
        public List<Product> GetUnfulfilledProducts()
        {
            var ret = new List<Product>(UnfulfilledConsumables.Keys);
            return ret;
        }

        /// <summary>
        /// Starts validation and, if it passes, fulfillment of a parked product on the coroutine
        /// runner. Unknown products are logged only. An entry whose action is null is removed,
        /// since there is nothing to run for it.
        /// </summary>
        public void FulfillUnfulfilled(Product p)
        {
            try
            {
                if (p == null)
                {
                    LogIt.Error(this, "null p");
                    return;
                }

                Action fulfillingAction;
                if (UnfulfilledConsumables.TryGetValue(p, out fulfillingAction))
                {
                    if (fulfillingAction == null)
                    {
                        LogIt.Error(this, "null fulfillingAction");
                        UnfulfilledConsumables.Remove(p);
                    }
                    else
                    {
                        CoroutineRunner.StartCoroutine(FulfillAfterValidationRoutine(p, fulfillingAction));
                    }
                }
                else
                {
                    var sku = (p == null || p.definition == null) ? "null" : p.definition.id;
                    LogIt.Error(this, "Can't find unfulfilled product for sku " + sku);
                }
            }
            catch (Exception exc)
            {
                LogIt.Error(this, "FulfillUnfulfilled received " + exc + ": " + exc.Message);
            }
        }

        /// <summary>
        /// Validates with a fresh TimeoutSeconds window starting now, because a parked product has
        /// no purchase start time.
        /// </summary>
        private IEnumerator FulfillAfterValidationRoutine(Product p, Action fulfillingAction)
        {
            var sku = (p.definition == null) ? "null" : p.definition.id;
            var passedValidation = false;
            Action<bool, Product> validationAction = delegate(bool success, Product prod)
            {
                passedValidation = success;
            };

            yield return this.CoroutineRunner.StartCoroutine(ValidatePurchaseRoutine(p, validationAction, Time.time));

            if (!passedValidation)
            {
                LogIt.Error(this, "Unfulfilled product for sku " + sku + " failed validation.");
                yield break;
            }

            // The entry can vanish while validation waits, for example when a repeat purchase of
            // the same sku fulfils it first. Without this check it would be confirmed and
            // announced twice.
            if (!UnfulfilledConsumables.ContainsKey(p))
            {
                LogIt.Error(this, "Unfulfilled product for sku " + sku + " was already fulfilled.");
                yield break;
            }

            try
            {
                fulfillingAction();
                UnfulfilledConsumables.Remove(p);
            }
            catch (Exception exc)
            {
                LogIt.Error(this, "FulfillUnfulfilled received " + exc + ": " + exc.Message);
            }
        }

        /// <summary>
        /// Stores the controller and extensions from the store listener. A null controller is
        /// reported as a failed initialization. Any exception here is logged, and in that case no
        /// callback is dispatched.
        /// </summary>
        private void HandleInitializationSuccess(IStoreController storeController, IExtensionProvider extensionProvider)
        {
            try
            {
                this.StoreController = storeController;
                this.ExtensionProvider = extensionProvider;
                this.ExtensionProvider.GetExtension<IAppleExtensions>();
                if (this.StoreController == null)
                {
                    LogIt.Error(this, "Received null storeController");
                    DispatchInitializationCallback(false);
                }
                else
                {
                    DispatchInitializationCallback(true);
                }
            }
            catch (Exception exc)
            {
                LogIt.Error(this, "HandleInitializationSuccess got " + exc + ": " + exc.Message);
            }
        }

        private void HandleInitializationFailed()
        {
            LogIt.Warn(this, "Initialization failed for bundle id " + Application.bundleIdentifier);
            DispatchInitializationCallback(false);
        }

        /// <summary>
        /// Keeps the callback after success, which lets a later InitService detect it. It clears
        /// the callback after failure so a retry can register a new one. The callback is read into
        /// a local first, so clearing the field does not stop this dispatch.
        /// </summary>
        private void DispatchInitializationCallback(bool success)
        {
            try
            {
                var callback = InitializationCallback;
                if (!success)
                {
                    InitializationCallback = null;
                }
                if (callback == null)
                {
                    LogIt.Error(this, "Initialized but no one is listening");
                }
                else
                {
                    callback(success);
                }
            }
            catch (Exception exc)
            {
                LogIt.Error(this, "DispatchInitializationCallback got " + exc + ": " + exc.Message);
            }
        }

        /// <summary>
        /// useFakeStoreUIMode exists only on StandardPurchasingModule, so other modules are logged
        /// and left unchanged.
        /// </summary>
        private void SetDebugUiMode(IPurchasingModule purchasingModule, bool enableDebugLogging)
        {
            var standardModule = purchasingModule as StandardPurchasingModule;
            
            if (standardModule == null)
            {
                LogIt.Error(this, "Did not recieve a StandardPurchasingModule");
                return;
            }

            var mode = (enableDebugLogging) ? FakeStoreUIMode.DeveloperUser : FakeStoreUIMode.StandardUser;
            standardModule.useFakeStoreUIMode = mode;
        }

        /// <summary>
        /// Adds each non-empty id as a consumable unless an id already in
        /// configurationBuilder.products matches it. Example: ids {"a", "", "a"} add "a" once, log
        /// the empty entry, and log "Double adding a". Exceptions are caught and logged, which
        /// leaves any ids already added in place.
        /// </summary>
        private void AddProductIds(ConfigurationBuilder configurationBuilder, string[] productIds)
        {
            try
            {
                if (configurationBuilder == null)
                {
                    LogIt.Error(this, "Cannot add products to a null configurationBuilder");
                    return;
                }

                if (productIds == null || productIds.Length <= 0)
                {
                    LogIt.Error(this, "No products to add to configurationBuilder");
                    return;
                }

                for (var i = 0; i < productIds.Length; i++)
                {
                    var sku = productIds[i];
                    if (string.IsNullOrEmpty(sku))
                    {
                        LogIt.Error(this, "Received a null or empty sku");
                        continue;
                    }

                    var skip = false;
                    foreach (var product in configurationBuilder.products)
                    {
                        if (product.id == sku)
                        {
                            LogIt.Error(this, "Double adding " + sku);
                            skip = true;
                            break;
                        }
                    }

                    if (!skip)
                    {
                        configurationBuilder.AddProduct(sku, ProductType.Consumable);
                    }
                }
            }
            catch (Exception exc)
            {
                LogIt.Error(this, "AddProductIds got " + exc + ": " + exc.Message);
            }
        }

        /// <summary>
        /// True only after a successful initialization that produced at least one product.
        /// </summary>
        public bool PurchaseEnabled()
        {
            if (StoreController == null)
            {
                // Offline devices are expected to have no controller, so the error is logged only
                // when the network is reachable. The warning below is logged either way.
                if (Application.internetReachability != NetworkReachability.NotReachable)
                {
                    LogIt.Error(this, "PurchaseEnabled is false because of a null StoreController.");
                    
                }
                LogIt.Warn("**** PurchaseEnabled() false because null StoreController.");
                return false;
            }

            var products = (StoreController == null || StoreController.products == null) ? null : StoreController.products.all;
            if (products == null || products.Length <= 0)
            {
                LogIt.Error(this, "missing products");
                
                LogIt.Warn("**** PurchaseEnabled() false because no products.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Null product data for any reason counts as missing, including an uninitialized store or
        /// a sku the store does not know.
        /// </summary>
        public bool HasProductDataFor(string sku)
        {
            var productData = GetProductData(sku);
            if (productData == null)
            {
                LogIt.Error(this, "Cannot find product data for " + sku);
            }
            return productData != null;
        }

        /// <summary>
        /// Returns the store's localized price text, or null for an empty sku, missing product
        /// data, missing metadata or any exception.
        /// </summary>
        public string GetProductPrice(string sku)
        {
            try
            {
                if (string.IsNullOrEmpty(sku))
                {
                    LogIt.Error(this, "Cannot get price of a null or empty sku");
                    return null;
                }

                var productData = GetProductData(sku);
                if (productData == null || productData.metadata == null)
                {
                    LogIt.Error(this, "Cannot find product data for sku " + sku
                        + ". Time.frameCount: " + Time.frameCount);
                    return null;
                }

                return productData.metadata.localizedPriceString;
            }
            catch (Exception exc)
            {
                LogIt.Error(this, "GetProductPrice received " + exc + ": " + exc.Message);
                return null;
            }
        }

        /// <summary>
        /// Looks a sku up in the initialized store's products. A null result covers an empty sku,
        /// no controller yet, no product collection, a failed lookup and an exception, and the log
        /// tells these apart.
        /// </summary>
        private Product GetProductData(string sku)
        {
            try
            {
                if (string.IsNullOrEmpty(sku))
                {
                    LogIt.Error(this, "null or empty itemId");
                    return null;
                }

                if (StoreController == null)
                {
                    if (InitializationTimeStart < 0)
                    {
                        LogIt.Error(this, "No product data because we have not started initialization");
                    }
                    else
                    {
                        var elapsedTime = Time.time - InitializationTimeStart;
                        LogIt.Error(this
                            , "No product data because we have not initialized. Started initialization " + elapsedTime + " seconds ago.");
                    }
                    return null;
                }

                if (StoreController.products == null)
                {
                    LogIt.Error(this, "missing product data");
                    return null;
                }

                var productData = StoreController.products.WithID(sku);

                return productData;
            }
            catch (Exception exc)
            {
                LogIt.Error(this, "GetProductData recieved " + exc + ": " + exc.Message);
                return null;
            }
        }

        /// <summary>
        /// Requires the coroutine runner from InitService. The outcome arrives through
        /// resultCallback as sku, product, success, and a fulfillment action that is non-null only
        /// on success. The caller must invoke that action to confirm the purchase and raise
        /// ProductFulfilled.
        /// </summary>
        public void PurchaseProduct(string sku, Action<string, Product, bool, Action> resultCallback)
        {
            CoroutineRunner.StartCoroutine(PurchaseProductRoutine(sku, resultCallback));
        }

        /// <summary>
        /// These guards return before SkuInProgress is set, so they never disturb a purchase that
        /// is already running.
        /// </summary>
        private IEnumerator PurchaseProductRoutine(string sku, Action<string, Product, bool, Action> resultCallback)
        {
            if (resultCallback == null)
            {
                LogIt.Error(this, "null resultCallback");
                yield break;
            }

            // Only one purchase may be in flight, because the store handlers match events by this
            // single sku.
            if (!string.IsNullOrEmpty(SkuInProgress))
            {
                LogIt.Error(this, "Already attempting to purchase. Cannot start another purchase.");
                resultCallback(sku, null, false, null);
                yield break;
            }

            if (string.IsNullOrEmpty(sku))
            {
                LogIt.Error(this, "null or empty sku");
                resultCallback(sku, null, false, null);
                yield break;
            }

            if (!HasProductDataFor(sku))
            {
                LogIt.Error(this, "Product " + sku + " doesn't exist or was not loaded on initialization");
                resultCallback(sku, null, false, null);
                yield break;
            }

            // From here, every exit clears SkuInProgress after calling resultCallback.
            this.SkuInProgress = sku;
            this.PurchaseStartTime = Time.time;
            var unfulfilledProducts = GetUnfulfilledProducts();
            if (unfulfilledProducts != null)
            {
                for (var i = 0; i < unfulfilledProducts.Count; i++)
                {
                    if (unfulfilledProducts[i] == null || unfulfilledProducts[i].definition == null || string.IsNullOrEmpty(unfulfilledProducts[i].definition.id))
                    {
                        LogIt.Error(this, "Check for unfulfilled products is missing definition id.");
                        continue;
                    }

                    var unfulfilledSku = unfulfilledProducts[i].definition.id;
                    // A parked purchase of the same sku is validated and returned with its own
                    // fulfillment action instead of being bought again. Its validation uses the
                    // PurchaseStartTime just set.
                    if (unfulfilledSku == sku)
                    {
                        LogIt.Error(this, "Player is attempting to purchase an unfulfilled sku");

                        var previousProductToFulfill = unfulfilledProducts[i];
                        var passedValidation = false;

                        Action<bool, Product> validationAction = delegate(bool success, Product prod)
                        {
                            passedValidation = success;
                            if (!previousProductToFulfill.Equals(prod))
                            {
                                LogIt.Error(this, "Product mismatch");
                            }
                        };

                        yield return this.CoroutineRunner.StartCoroutine(ValidatePurchaseRoutine(unfulfilledProducts[i], validationAction));

                        if (passedValidation)
                        {
                            resultCallback(sku, previousProductToFulfill, true, CreateFulfillmentAction(previousProductToFulfill));
                            this.SkuInProgress = null;
                        }
                        else
                        {
                            resultCallback(sku, previousProductToFulfill, false, null);
                            this.SkuInProgress = null;
                        }

                        yield break;
                    }
                }
            }

            // Captures the store outcome set by PurchaseThroughStoreControllerRoutine, which runs
            // as a nested coroutine that this routine waits on.
            var purchaseWasSuccessful = false;
            Product p = null;
            Action<bool, Product> purchaseCallback = delegate(bool succ, Product prod)
            {
                purchaseWasSuccessful = succ;
                p = prod;
            };

            yield return this.CoroutineRunner.StartCoroutine(PurchaseThroughStoreControllerRoutine(sku, purchaseCallback));

            if (!purchaseWasSuccessful || p == null || p.definition == null || string.IsNullOrEmpty(p.definition.id))
            {
                resultCallback(sku, p, false, null);
                this.SkuInProgress = null;
                yield break;
            }
            else if (p.definition.id != this.SkuInProgress)
            {
                LogIt.Error(this, "Mismatched resultCallback product.");
                resultCallback(sku, p, false, null);
                this.SkuInProgress = null;
                yield break;
            }

            var validationWasSuccessful = false;
            Product validatedProduct = null;
            Action<bool, Product> validationCallback = delegate(bool succ, Product prod)
            {
                validationWasSuccessful = succ;
                validatedProduct = prod;
            };

            // The product is already paid for at this point. On validation failure it is reported
            // as failed and no fulfillment action is created.
            yield return this.CoroutineRunner.StartCoroutine(ValidatePurchaseRoutine(p, validationCallback));
            
            if (!validationWasSuccessful || validatedProduct == null || validatedProduct.definition == null || validatedProduct.definition.id != this.SkuInProgress)
            {
                LogIt.Error(this, "failed validation callback.");
                resultCallback(sku, p, false, null);
                this.SkuInProgress = null;
                yield break;
            }

            // The pending purchase stays unconfirmed until the caller invokes this action.
            resultCallback(sku, p, true, CreateFulfillmentAction(p));
            this.SkuInProgress = null;
        }

        /// <summary>
        /// Starts the store purchase and polls the handoff slots once per frame until one is filled
        /// or the window from PurchaseStartTime closes. A timeout reports false with a null
        /// product.
        /// </summary>
        private IEnumerator PurchaseThroughStoreControllerRoutine(string sku, Action<bool, Product> resultCallback)
        {
            if (resultCallback == null)
            {
                LogIt.Error(this, "null resultCallback");
                yield break;
            }

            this.StoreController.InitiatePurchase(sku);

            while (Time.time < PurchaseStartTime + PurchaseService.TimeoutSeconds)
            {
                // Success is checked before failure, so if both slots fill in the same frame, the
                // success is taken and the failure stays in its slot.
                if (_successfulPurchaseThatNeedsToBeValidated != null) // we have a pending product
                {
                    var prod = _successfulPurchaseThatNeedsToBeValidated;
                    _successfulPurchaseThatNeedsToBeValidated = null;
                    resultCallback(true, prod);
                    yield break;
                }
                else if (_failedPurchaseThatNeedsToBeProcessed != null) // the purchase failed
                {
                    var failed = _failedPurchaseThatNeedsToBeProcessed;
                    _failedPurchaseThatNeedsToBeProcessed = null;
                    resultCallback(false, failed);
                    yield break;
                }
                yield return null;
            }

            LogIt.Error(this, "Purchase timed out!");
            resultCallback(false, null);
            yield break;
        }
    }
}
