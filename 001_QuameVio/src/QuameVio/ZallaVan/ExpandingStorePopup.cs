/*
 * Shows the coin store and runs purchases through a static purchase service. Open builds or
 * refreshes the item buttons from a store database and opens the popup. While the popup is
 * enabled, Update keeps setting the panel's expanded or contracted animator state every frame, and
 * closes the store if the purchase service is missing or not ready. A purchase click locks the
 * popup and waits for PurchaseResult, which credits coins, records pending transactions and opens
 * a follow-up popup based on the transaction status. Store, fail and initiated popups are all
 * fetched by name from PopupService, so the static handlers work on the registered instances.
 */
using System.Collections.Generic;
using UnityEngine;
using QuameVio.BubbleShooter;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using QuameVio.ServerService;

namespace QuameVio.ZallaVan
{
    public class ExpandingStorePopup : ClosePopup
    {
        /// <summary>
        /// Must be assigned before Open: Open copies it to ExpandingStoreItem, and Update closes
        /// the store when it is null or not ready.
        /// </summary>
        public static ZALLAVANPurchaseService purchaseService;

        /// <summary>
        /// Serialized database. OnEnable replaces it with one loaded from the downloaded JSON
        /// whenever a local path exists.
        /// </summary>
        [SerializeField] StoreDatabase storeData;

        [SerializeField] Animator panelAnimator;
        [SerializeField] GameObject contractedButtonsContainer;
        [SerializeField] GameObject expandedButtonsContainer;
        [SerializeField] GameObject conncectingToStoreContainer;

        [SerializeField] Button expandButton;
        [SerializeField] Button contractButton;

        [SerializeField] ExpandingStoreItem storeItem;
        [SerializeField] bool forceLocal;
        /// <summary>
        /// True once the player has made at least one hard-currency purchase. It picks which
        /// variant of the lesser and expanded stores is used.
        /// </summary>
        bool advancedStore = false;

        public GameObject activePurchaseCover;

        /// <summary>
        /// Buttons are instantiated on the first CreateStoreItems call and reused after that.
        /// </summary>
        List<ExpandingStoreItem> lesserStoreItems = new List<ExpandingStoreItem>();
        List<ExpandingStoreItem> greaterStoreItems = new List<ExpandingStoreItem>();

        /// <summary>
        /// Read every frame by Update to keep the animator in the matching state.
        /// </summary>
        private bool expanded = false;

        static AnimatorPopup m_connectingPopup;
        static AnimatorPopup connectingPopup
        {
            get
            {
                if (m_connectingPopup == null)
                {
                    m_connectingPopup = PopupService.instance.GetPopup<AnimatorPopup>("ConnectingPopup");
                }

                return m_connectingPopup;
            }
        }

        void Start()
        {
            advancedStore = SaveService.instance.playerData.hardCurrencyPurchases > 0;
        }

        /// <summary>
        /// forceLocal is set to false just before the check, so the downloaded file is used
        /// whenever GetLocalPath returns a non-empty path.
        /// </summary>
        protected override void OnEnable()
        {
            base.OnEnable();

            expandButton.onClick.AddListener(ShowMore);
            contractButton.onClick.AddListener(ShowLess);

            forceLocal = false;

            string filePath = DownloadManager.Instance.GetLocalPath(StoreDatabase.FileName);
            if (!string.IsNullOrEmpty(filePath) && forceLocal == false)
            {
                storeData = ScriptableObject.CreateInstance<StoreDatabase>();
                storeData.LoadFromJson(filePath);
                // The same cohort string selects both the store products and the bonus.
                storeData.SetStoreCohort(GameConstants.strings["STORE_PRODUCTS_COHORT"]);
                storeData.SetBonusCohort(GameConstants.strings["STORE_PRODUCTS_COHORT"]);
            }

            // Hides any purchase cover left from an earlier session of the popup.
            activePurchaseCover.SetActive(false);
        }

        void OnDisable()
        {
            base.OnDisable();

            expandButton.onClick.RemoveListener(ShowMore);
            contractButton.onClick.RemoveListener(ShowLess);

            activePurchaseCover.SetActive(false);
        }

        /// <summary>
        /// ShowMore and ShowLess also reset the Disconnected flag, so a ShowConnecting state lasts
        /// only until the next frame while the service is ready.
        /// </summary>
        protected override void Update()
        {
            base.Update(); //for closing popup
            if (purchaseService != null && purchaseService.isReady)
            {
                // No analytics event is sent here, because ShowMore and ShowLess log only when the
                // expanded state actually changes.
                if (expanded) ShowMore();
                else ShowLess();
            }
            else
            {
                CloseExpandedStorePopup();
                OpenPurchaseFailPopup();
            }
        }

        /// <summary>
        /// The first call creates the buttons; later calls only rebind the existing buttons to the
        /// current data. For example, 4 lesser and 6 expanded items create 10 buttons once, and
        /// reopening the store updates those same 10.
        /// </summary>
        void CreateStoreItems()
        {
            storeData.SetStoreCohort(GameConstants.strings["STORE_PRODUCTS_COHORT"]);
            storeData.SetBonusCohort(GameConstants.strings["STORE_PRODUCTS_COHORT"]);
            ExpandingStoreItem.PurchasePressed = OnStorePurchaseClicked;
            

            // Read again here because a purchase may have changed the count since Start.
            advancedStore = SaveService.instance.playerData.hardCurrencyPurchases > 0;

            var lesser= storeData.getLesserStore(advancedStore);

            var greater = storeData.getExpandedStore(advancedStore);

            if(lesserStoreItems.Count > 0)
            {
                for (int i = 0; i < lesser.items.Count; i++)
                {
                    lesserStoreItems[i].SetItemDisplay(lesser.items[i]);
                }
                // This loop stops at the shorter of the data list and the existing button list.
                for (int i = 0; i < greater.items.Count && i < greaterStoreItems.Count; i++)
                {
                    greaterStoreItems[i].SetItemDisplay(greater.items[i]);
                }
            }

            if (lesserStoreItems.Count == 0)
            {
                for (int i = 0; i < lesser.items.Count; i++)
                {
                    ExpandingStoreItem item = Instantiate(storeItem);
                    item.transform.SetParent(contractedButtonsContainer.transform);
                    // SetParent keeps world scale by default, so local scale is reset to one to
                    // match the container.
                    item.transform.localScale = Vector3.one;
                    item.SetItemDisplay(lesser.items[i]);

                    // Only bonus-deal items in the lesser store get the bonus booster shown on the
                    // button.
                    if (lesser.items[i].flagging == StoreFlag.BONUS_DEAL) item.SetBooster(storeData.GetBonusIndex());
                    lesserStoreItems.Add(item);
                }

                for (int i = 0; i < greater.items.Count; i++)
                {
                    ExpandingStoreItem item = Instantiate(storeItem);
                    item.transform.SetParent(expandedButtonsContainer.transform);
                    item.transform.localScale = Vector3.one;
                    item.SetItemDisplay(greater.items[i]);

                    greaterStoreItems.Add(item);
                }
            }
        }

        public void RefreshItems()
        {
            for (int i = 0; i < greaterStoreItems.Count; i++)
            {
                greaterStoreItems[i].ItemDisplay();
            }

            for (int i = 0; i < lesserStoreItems.Count; i++)
            {
                lesserStoreItems[i].ItemDisplay();
            }
        }

        public void ShowMore()
        {
            if (!expanded)
                Sony.Analytics.Basic_Event("coinStore_showMore");

            expanded = true;
            panelAnimator.SetBool("Disconnected", false);
            panelAnimator.SetBool("Large", true);
        }

        public void ShowLess()
        {
            if (expanded)
                Sony.Analytics.Basic_Event("coinStore_showLess");

            expanded = false;
            panelAnimator.SetBool("Disconnected", false);
            panelAnimator.SetBool("Large", false);
        }

        /// <summary>
        /// Sets only Disconnected; the Large state is left as it was.
        /// </summary>
        public void ShowConnecting()
        {
            panelAnimator.SetBool("Disconnected", true);
        }

        /// <summary>
        /// Blocks further input and shows the cover and the connecting popup until PurchaseResult
        /// clears them. The attempt event is sent after the purchase request has been issued.
        /// </summary>
        void OnStorePurchaseClicked(StoreItem item)
        {
            var storePopup = PopupService.instance.GetPopup<ExpandingStorePopup>("ExpandingStorePopup");
            storePopup.interactable = false;
            storePopup.activePurchaseCover.SetActive(true);
            connectingPopup.isOn = true;

            purchaseService.Purchase(item.skuKey, PurchaseResult);
            
            Sony.Analytics.Store_Event(Sony.StoreType.COINS, Sony.StoreEffector.PURCHASE_ATTEMPT, "game", item.coinValue, item.skuKey);
        }

        /// <summary>
        /// Looks up the transaction's product id in the lesser and expanded lists for the current
        /// advancedStore, and the first match wins. If there is no match, coinValue stays 0, the
        /// placeholder key is kept and no bonus applies. For example, an id that matches an
        /// expanded item worth 500 coins gives coinValue 500.
        /// </summary>
        void PurchaseResult(TransactionInfo transactionInfo)
        {
            int coinValue = 0;
            string key = "unknownProductID_purchase";
            TrackedBoosterType bonusBooster = TrackedBoosterType.None;

            var products = new List<StoreItem>(storeData.getLesserStore(advancedStore).items);
            products.AddRange(storeData.getExpandedStore(advancedStore).items);
            for(int i = 0; i < products.Count; i ++)
            {
                if(transactionInfo.productId == products[i].skuKey)
                {
                    coinValue = products[i].coinValue;
                    key = products[i].skuKey;
                    if (products[i].flagging == StoreFlag.BONUS_DEAL) bonusBooster = storeData.GetBonusIndex();
                    break;        
                }
            }

            var storePopup = PopupService.instance.GetPopup<ExpandingStorePopup>("ExpandingStorePopup");
            storePopup.activePurchaseCover.SetActive(false);

            switch(transactionInfo.status)
            {
                // Coins are credited, any matching pending transaction is resolved, and the data
                // is saved before the store closes and the success popup opens.
                case TransactionStatus.Successful:
                    Sony.Analytics.SwrveNamedEvent(key + "Complete_game", null);
                    Sony.Analytics.Store_Event(Sony.StoreType.COINS, Sony.StoreEffector.PURCHASE_COMPLETE, "game", coinValue, transactionInfo.productId);
                    SaveService.instance.playerData.PurchaseCoins(coinValue, "IAP Purchase - " + transactionInfo.productId, CoinEffector.IAP);
                    SaveService.instance.playerData.ResolveUnresolvedPurchase(transactionInfo);
                    SaveService.instance.Save();

                    if (storePopup.isOn)
                    {
                        CloseExpandedStorePopup();
                    }

                    SaveService.instance.playerData.hardCurrencyPurchases++;

                    // Bonus-deal purchases also add one of the bonus booster to the player's
                    // tracked boosters.
                    if (bonusBooster != TrackedBoosterType.None) SaveService.instance.playerData.ModifyTrackedBoosterQuantity(bonusBooster, 1);

                    PurchaseSuccessfulPopup.Open(coinValue, false, GenericRewardType.COINS, bonusBooster);

                    break;
                case TransactionStatus.Initiated:
                    // The pending transaction is saved so that a later successful result can be
                    // matched by ResolveUnresolvedPurchase.
                    SaveService.instance.playerData.AddUnresolvePurchase(transactionInfo);
                    SaveService.instance.Save();
                    CloseExpandedStorePopup();
                    OpenPurchaseInitiatedPopup();

                    break;
                // A cancel shows the same fail popup as a failure but sends a cancel event
                // instead.
                case TransactionStatus.Cancelled:
                    CloseExpandedStorePopup();
                    OpenPurchaseFailPopup();
                    Sony.Analytics.Store_Event(Sony.StoreType.COINS, Sony.StoreEffector.PURCHASE_CANCEL, "game", coinValue, transactionInfo.productId);
                    break;
                default:
                    Sony.Analytics.SwrveNamedEvent(key + "Failed_game", null);
                    Sony.Analytics.Store_Event(Sony.StoreType.COINS, Sony.StoreEffector.PURCHASE_FAIL, "game", coinValue, transactionInfo.productId);
                    CloseExpandedStorePopup();
                    OpenPurchaseFailPopup();
                    break;
            }
            
            // Input and the connecting popup are restored for every status, including unmatched
            // products.
            storePopup.interactable = true;
            connectingPopup.isOn = false;
        }

        /// <summary>
        /// The service is copied to the items before CreateStoreItems runs. expanded is reset so
        /// the store always opens in the contracted state.
        /// </summary>
        public static void Open()
        {
            var popup = PopupService.instance.GetPopup<ExpandingStorePopup>("ExpandingStorePopup");
            ExpandingStoreItem.purchaseService = purchaseService;
            popup.CreateStoreItems();
            popup.expanded = false;

            popup.CloseEvent += CloseExpandedStorePopup;
            PopupService.instance.OpenPopup(popup);

            Sony.Analytics.Store_Event(Sony.StoreType.COINS, Sony.StoreEffector.STORE_OPEN, "game", 0, string.Empty);
        }

        /// <summary>
        /// Removes the handler added by Open, so reopening the store attaches exactly one.
        /// </summary>
        static void CloseExpandedStorePopup()
        {
            var popup = PopupService.instance.GetPopup<ExpandingStorePopup>("ExpandingStorePopup");
            popup.CloseEvent -= CloseExpandedStorePopup;
            PopupService.instance.ClosePopup(popup);

            Sony.Analytics.Store_Event(Sony.StoreType.COINS, Sony.StoreEffector.STORE_CLOSE, "game", 0, string.Empty);
        }
        #region internal popups

        /// <summary>
        /// Each internal popup adds its confirm handler when opened and removes it when closed, the
        /// same pairing the store popup uses.
        /// </summary>
        static void OpenPurchaseFailPopup()
        {
            var popup = PopupService.instance.GetPopup<ConfirmPopup>("PurchaseFailPopup");
            popup.ConfirmEvent += OnPurchaseFailPopupConfirmClicked;
            PopupService.instance.OpenPopup(popup);
        }

        static void OnPurchaseFailPopupConfirmClicked()
        {
            ClosePurchaseFailPopup();
        }

        static void ClosePurchaseFailPopup()
        {
            var storePopup = PopupService.instance.GetPopup<ConfirmPopup>("PurchaseFailPopup");
            storePopup.ConfirmEvent -= OnPurchaseFailPopupConfirmClicked;
            PopupService.instance.ClosePopup(storePopup);
        }

        static void OpenPurchaseInitiatedPopup()
        {
            var popup = PopupService.instance.GetPopup<ConfirmPopup>("PurchaseInitiatedPopup");
            popup.ConfirmEvent += OnPurchaseInitiatedPopupConfirmClicked;
            PopupService.instance.OpenPopup(popup);
        }

        static void OnPurchaseInitiatedPopupConfirmClicked()
        {
            ClosePurchaseInitiatedPopup();
        }

        static void ClosePurchaseInitiatedPopup()
        {
            var storePopup = PopupService.instance.GetPopup<ConfirmPopup>("PurchaseInitiatedPopup");
            storePopup.ConfirmEvent -= OnPurchaseInitiatedPopupConfirmClicked;
            PopupService.instance.ClosePopup(storePopup);
        }
        #endregion
    }
}
