/*
 * Runs the coin store popup. It labels six coin packs with amounts from GameConstants and prices
 * from a shared static purchase service, and carries each purchase through to its result. The
 * static Open fetches the popup by name, subscribes static handlers to its close and pack-button
 * events, opens it and logs analytics; CloseCurrencyStorePopup reverses this, so the two calls
 * must stay paired. A pack click raises an instance event, and its static handler locks the popup
 * and starts the purchase. PurchaseResult then credits coins and saves, records a pending
 * purchase, or shows a failure popup. Update switches each frame between the pack buttons and a
 * connecting view, depending on whether the service is ready.
 */
using System;
using System.Collections.Generic;
using SwrveUnity.Messaging;
using QuameVio.BubbleShooter;
using Sony;
using QuameVio.Frameworks.Localization;
using QuameVio.ZallaVan;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace QuameVio.ZallaVan
{
	public class TempCurrencyStorePopup : ClosePopup
	{
		#region Unity Bindings

		/// <summary>
		/// Shared by every static handler and by the instance. Update allows it to be null, but
		/// OnIntroStart and the purchase handlers call it directly, so it must be set before the
		/// store opens.
		/// </summary>
		public static ZALLAVANPurchaseService purchaseService;

		public GameObject buttonsContainer;
		/// <summary>
		/// Active exactly when buttonsContainer is inactive; Update switches the two each frame.
		/// </summary>
		public GameObject conncectingToStoreContainer;

		[SerializeField]
		private Button button1;

		[SerializeField]
		private Button button2;

		[SerializeField]
		private Button button3;

		[SerializeField]
		private Button button4;

		[SerializeField]
		private Button button5;

		[SerializeField]
		private Button button6;

		/// <summary>
		/// Indexed 0 to 5 to match button1 to button6 and COINPACK1 to COINPACK6, so it needs at
		/// least six entries.
		/// </summary>
		[SerializeField]
		private Text[] buttonRewardLabels;

		/// <summary>
		/// Filled only when the purchase service is ready; otherwise the labels keep whatever text
		/// they already had.
		/// </summary>
		[SerializeField]
		private Text[] buttonPriceLabels;

		/// <summary>
		/// OnIntroStart only switches this on, when at least one message center campaign exists;
		/// nothing here switches it off.
		/// </summary>
		[SerializeField]
		private GameObject checkSaleButton;

		[SerializeField]
		private Text checkSaleSubtext;

		/// <summary>
		/// Blocks input while a purchase is running. Pack handlers turn it on; PurchaseResult,
		/// OnEnable and OnDisable turn it off.
		/// </summary>
		public GameObject activePurchaseCover;

		#endregion Unity Bindings

		#region Events

		/// <summary>
		/// The six pack events are raised by the matching button listeners, and Open subscribes the
		/// static purchase handlers to them.
		/// </summary>
		public event Action Button1ClickEvent;

		public event Action Button2ClickEvent;

		public event Action Button3ClickEvent;

		public event Action Button4ClickEvent;

		public event Action Button5ClickEvent;

		public event Action Button6ClickEvent;

		public event Action ButtonFreeClickEvent;

		#endregion Events

		#region Private Properties



		private static AnimatorPopup m_connectingPopup;

		/// <summary>
		/// Looks up the popup named "ConnectingPopup" on first use and caches it statically. Every
		/// later store session reuses it, switching it on when a purchase starts and off when the
		/// result arrives.
		/// </summary>
		private static AnimatorPopup connectingPopup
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


		#endregion Private Properties

		#region Unity Functions

		/// <summary>
		/// Listeners are added on each enable and removed in OnDisable, so enabling the popup again
		/// does not stack duplicate handlers. The cover is reset so a reopened store is usable.
		/// </summary>
		protected override void OnEnable()
		{
			base.OnEnable();

			button1.onClick.AddListener(OnButton1Clicked);
			button2.onClick.AddListener(OnButton2Clicked);
			button3.onClick.AddListener(OnButton3Clicked);
			button4.onClick.AddListener(OnButton4Clicked);
			button5.onClick.AddListener(OnButton5Clicked);
			button6.onClick.AddListener(OnButton6Clicked);
			checkSaleButton.GetComponent<Button>().onClick.AddListener(OnSaleButtonClicked);

			activePurchaseCover.SetActive(false);
		}

		/// <summary>
		/// Removes exactly the listeners OnEnable added, then calls base.OnDisable after its own
		/// cleanup.
		/// </summary>
		protected override void OnDisable()
		{
			button1.onClick.RemoveListener(OnButton1Clicked);
			button2.onClick.RemoveListener(OnButton2Clicked);
			button3.onClick.RemoveListener(OnButton3Clicked);
			button4.onClick.RemoveListener(OnButton4Clicked);
			button5.onClick.RemoveListener(OnButton5Clicked);
			button6.onClick.RemoveListener(OnButton6Clicked);
			checkSaleButton.GetComponent<Button>().onClick.RemoveListener(OnSaleButtonClicked);

			activePurchaseCover.SetActive(false);

			base.OnDisable();
		}

		#endregion Unity Functions

		#region Popup Functions

		protected override void OnIntroStart()
		{
			base.OnIntroStart();

			// Each lookup needs its COINPACKn_AMOUNT key in GameConstants.ints. The text is the
			// formatted amount with "x " in front.
			buttonRewardLabels[0].text = "x " + Utils.MiscUtils.AddCommasToNumber(GameConstants.ints["COINPACK1_AMOUNT"]);
			buttonRewardLabels[1].text = "x " + Utils.MiscUtils.AddCommasToNumber(GameConstants.ints["COINPACK2_AMOUNT"]);
			buttonRewardLabels[2].text = "x " + Utils.MiscUtils.AddCommasToNumber(GameConstants.ints["COINPACK3_AMOUNT"]);
			buttonRewardLabels[3].text = "x " + Utils.MiscUtils.AddCommasToNumber(GameConstants.ints["COINPACK4_AMOUNT"]);
			buttonRewardLabels[4].text = "x " + Utils.MiscUtils.AddCommasToNumber(GameConstants.ints["COINPACK5_AMOUNT"]);
			buttonRewardLabels[5].text = "x " + Utils.MiscUtils.AddCommasToNumber(GameConstants.ints["COINPACK6_AMOUNT"]);

			// Check for message center campaigns.
			List<SwrveBaseCampaign> campaignDataList = SwrveComponent.Instance.SDK.GetMessageCenterCampaigns();
			if(campaignDataList.Count > 0)
			{
				checkSaleSubtext.text = campaignDataList[0].Subject.Replace("MC:", string.Empty);
				checkSaleButton.SetActive(true);
			}

			// Prices are read only when the store reports it is ready; if it is not, Update shows
			// the connecting view instead of the buttons.
			if(purchaseService.isReady == true)
			{
				buttonPriceLabels[0].text = ProcessPriceFormat(purchaseService.GetPrice("coinspack1"));
				buttonPriceLabels[1].text = ProcessPriceFormat(purchaseService.GetPrice("coinspack2"));
				buttonPriceLabels[2].text = ProcessPriceFormat(purchaseService.GetPrice("coinspack3"));
				buttonPriceLabels[3].text = ProcessPriceFormat(purchaseService.GetPrice("coinspack4"));
				buttonPriceLabels[4].text = ProcessPriceFormat(purchaseService.GetPrice("coinspack5"));
				buttonPriceLabels[5].text = ProcessPriceFormat(purchaseService.GetPrice("coinspack6"));
			}
			
			// Logged whether or not prices were actually filled in.
			DebugLogger.Log("Updated prices. Pulled from the store.");

			CheckForSaleData();
		}

		/// <summary>
		/// Replaces the codes SEK, DKK and NOK wherever they appear, so "29 SEK" becomes "29 kr".
		/// Other currency strings pass through unchanged.
		/// </summary>
		private string ProcessPriceFormat(string priceFormat)
		{
			priceFormat = priceFormat.Replace("SEK", "kr");
			priceFormat = priceFormat.Replace("DKK", "kr");
			priceFormat = priceFormat.Replace("NOK", "kr");

			return priceFormat;
		}
		#endregion Popup Functions

		#region Button Functions

		/// <summary>
		/// Each pack listener raises its event only when something is subscribed; a click on a
		/// store that was not opened through Open does nothing.
		/// </summary>
		private void OnButton1Clicked()
		{
			if (Button1ClickEvent != null)
			{
				Button1ClickEvent();
			}
		}

		private void OnButton2Clicked()
		{
			if (Button2ClickEvent != null)
			{
				Button2ClickEvent();
			}
		}

		private void OnButton3Clicked()
		{
			if (Button3ClickEvent != null)
			{
				Button3ClickEvent();
			}
		}

		private void OnButton4Clicked()
		{
			if (Button4ClickEvent != null)
			{
				Button4ClickEvent();
			}
		}

		private void OnButton5Clicked()
		{
			if (Button5ClickEvent != null)
			{
				Button5ClickEvent();
			}
		}

		private void OnButton6Clicked()
		{
			if (Button6ClickEvent != null)
			{
				Button6ClickEvent();
			}
		}

		/// <summary>
		/// Fetches the campaign list again at click time and shows its first entry, rather than the
		/// list read in OnIntroStart.
		/// </summary>
		private void OnSaleButtonClicked()
		{
			List<SwrveBaseCampaign> campaignDataList = SwrveComponent.Instance.SDK.GetMessageCenterCampaigns();
			SwrveComponent.Instance.SDK.ShowMessageCenterCampaign(campaignDataList[0]);
		}

		#endregion Button Functions
		void CheckForSaleData()
		{
		}

		/// <summary>
		/// Runs every frame, so the popup switches to the buttons as soon as the service becomes
		/// ready. The null test short-circuits before isReady is read.
		/// </summary>
		protected override void Update()
		{
			base.Update();

			buttonsContainer.SetActive(purchaseService != null && purchaseService.isReady);
			conncectingToStoreContainer.SetActive(purchaseService == null || !purchaseService.isReady);
		}

		#region Open/Close Store Functions

		/// <summary>
		/// Each call adds one subscription per event, so every Open needs a matching
		/// CloseCurrencyStorePopup; a second Open without one would run each handler twice.
		/// </summary>
		public static void Open()
		{
			TempCurrencyStorePopup popup = PopupService.instance.GetPopup<TempCurrencyStorePopup>("CurrencyStorePopup");

			// Close Events.
			popup.CloseEvent += OnCurrencyStorePopupCloseClicked;
			popup.Button1ClickEvent += OnCurrencyStorePopupButton1Clicked;
			popup.Button2ClickEvent += OnCurrencyStorePopupButton2Clicked;
			popup.Button3ClickEvent += OnCurrencyStorePopupButton3Clicked;
			popup.Button4ClickEvent += OnCurrencyStorePopupButton4Clicked;
			popup.Button5ClickEvent += OnCurrencyStorePopupButton5Clicked;
			popup.Button6ClickEvent += OnCurrencyStorePopupButton6Clicked;

			// Open popup.
			PopupService.instance.OpenPopup(popup);
			
			// Stats Store Analytics			
			Analytics.Store_Event(StoreType.COINS,
			                      StoreEffector.STORE_OPEN,
			                      "game", 
			                      0, 
			                      string.Empty);
		}

		private static void OnCurrencyStorePopupCloseClicked()
		{
			CloseCurrencyStorePopup();
		}

		/// <summary>
		/// Handlers are static, so the popup is found again by name. Input is locked and the cover
		/// and connecting popup are shown before Purchase, and stay that way until PurchaseResult
		/// releases them. The same steps and analytics repeat below for each pack.
		/// </summary>
		private static void OnCurrencyStorePopupButton1Clicked()
		{
			TempCurrencyStorePopup popup	= PopupService.instance.GetPopup<TempCurrencyStorePopup>("CurrencyStorePopup");
			popup.interactable				= false;
			popup.activePurchaseCover.SetActive(true);

			connectingPopup.isOn = true;
			purchaseService.Purchase("coinspack1", PurchaseResult);

			Analytics.SwrveNamedEvent("Bucks_Pack1_purchaseAttempt_game", null);
			
			Analytics.Store_Event(StoreType.COINS,
			                      StoreEffector.PURCHASE_ATTEMPT,
			                      "game", 
			                      GameConstants.ints["COINPACK1_AMOUNT"],
			                      "coinspack1");	
		}

		/// <summary>
		/// Same as pack 1, for "coinspack2" and COINPACK2_AMOUNT.
		/// </summary>
		private static void OnCurrencyStorePopupButton2Clicked()
		{
			TempCurrencyStorePopup popup	= PopupService.instance.GetPopup<TempCurrencyStorePopup>("CurrencyStorePopup");
			popup.interactable				= false;
			popup.activePurchaseCover.SetActive(true);

			connectingPopup.isOn = true;
			purchaseService.Purchase("coinspack2", PurchaseResult);
			
			Analytics.SwrveNamedEvent("Bucks_Pack2_purchaseAttempt_game", null);

			Analytics.Store_Event(StoreType.COINS,
			                      StoreEffector.PURCHASE_ATTEMPT,
			                      "game", 
			                      GameConstants.ints["COINPACK2_AMOUNT"],
			                      "coinspack2");
		}

		/// <summary>
		/// Same as pack 1, for "coinspack3" and COINPACK3_AMOUNT.
		/// </summary>
		private static void OnCurrencyStorePopupButton3Clicked()
		{
			TempCurrencyStorePopup popup	= PopupService.instance.GetPopup<TempCurrencyStorePopup>("CurrencyStorePopup");
			popup.interactable				= false;
			popup.activePurchaseCover.SetActive(true);

			connectingPopup.isOn = true;
			purchaseService.Purchase("coinspack3", PurchaseResult);
			
			Analytics.SwrveNamedEvent("Bucks_Pack3_purchaseAttempt_game", null);

			Analytics.Store_Event(StoreType.COINS,
			                      StoreEffector.PURCHASE_ATTEMPT,
			                      "game", 
			                      GameConstants.ints["COINPACK3_AMOUNT"],
			                      "coinspack3");
		}
		
		/// <summary>
		/// Same as pack 1, for "coinspack4" and COINPACK4_AMOUNT.
		/// </summary>
		private static void OnCurrencyStorePopupButton4Clicked()
		{
			TempCurrencyStorePopup popup	= PopupService.instance.GetPopup<TempCurrencyStorePopup>("CurrencyStorePopup");
			popup.interactable				= false;
			popup.activePurchaseCover.SetActive(true);

			connectingPopup.isOn = true;
			purchaseService.Purchase("coinspack4", PurchaseResult);
			
			Analytics.SwrveNamedEvent("Bucks_Pack4_purchaseAttempt_game", null);
			
			Analytics.Store_Event(StoreType.COINS,
			                      StoreEffector.PURCHASE_ATTEMPT,
			                      "game", 
			                      GameConstants.ints["COINPACK4_AMOUNT"],
			                      "coinspack4");
		}
		
		/// <summary>
		/// Same as pack 1, for "coinspack5" and COINPACK5_AMOUNT.
		/// </summary>
		private static void OnCurrencyStorePopupButton5Clicked()
		{
			TempCurrencyStorePopup popup	= PopupService.instance.GetPopup<TempCurrencyStorePopup>("CurrencyStorePopup");
			popup.interactable				= false;
			popup.activePurchaseCover.SetActive(true);

			connectingPopup.isOn = true;
			purchaseService.Purchase("coinspack5", PurchaseResult);
			
			Analytics.SwrveNamedEvent("Bucks_Pack5_purchaseAttempt_game", null);

			Analytics.Store_Event(StoreType.COINS,
			                      StoreEffector.PURCHASE_ATTEMPT,
			                      "game", 
			                      GameConstants.ints["COINPACK5_AMOUNT"],
			                      "coinspack5");
		}

		/// <summary>
		/// Same as pack 1, for "coinspack6" and COINPACK6_AMOUNT.
		/// </summary>
		private static void OnCurrencyStorePopupButton6Clicked()
		{
			TempCurrencyStorePopup popup	= PopupService.instance.GetPopup<TempCurrencyStorePopup>("CurrencyStorePopup");
			popup.interactable				= false;
			popup.activePurchaseCover.SetActive(true);

			connectingPopup.isOn = true;
			purchaseService.Purchase("coinspack6", PurchaseResult);

			Analytics.SwrveNamedEvent("Bucks_Pack6_purchaseAttempt_game", null);
			
			Analytics.Store_Event(StoreType.COINS,
			                      StoreEffector.PURCHASE_ATTEMPT,
			                      "game", 
			                      GameConstants.ints["COINPACK6_AMOUNT"],
			                      "coinspack6");
		}

		/// <summary>
		/// Callback for every pack purchase. It first maps the product ID to a coin amount and an
		/// analytics key: "coinspack3" gives COINPACK3_AMOUNT and "Bucks_Pack3_purchase", and on
		/// success the event name becomes "Bucks_Pack3_purchaseComplete_game". An unknown ID leaves
		/// the amount at 0 and the key at "unknownProductID_purchase".
		/// </summary>
		private static void PurchaseResult(TransactionInfo transactionInfo)
		{
			int didPurchaseID = 0; 
			string transactionSwrveKeyValue = "unknownProductID_purchase";
			
			// Finding the coin amount.
			if(transactionInfo.productId == "coinspack1") {
				didPurchaseID = GameConstants.ints["COINPACK1_AMOUNT"];
				transactionSwrveKeyValue = "Bucks_Pack1_purchase"; 
			}
			else if(transactionInfo.productId == "coinspack2") { 
				didPurchaseID = GameConstants.ints["COINPACK2_AMOUNT"]; 
				transactionSwrveKeyValue = "Bucks_Pack2_purchase"; 
			}
			else if(transactionInfo.productId == "coinspack3") {
				didPurchaseID = GameConstants.ints["COINPACK3_AMOUNT"]; 
				transactionSwrveKeyValue = "Bucks_Pack3_purchase"; 
			}
			else if(transactionInfo.productId == "coinspack4") {
				didPurchaseID = GameConstants.ints["COINPACK4_AMOUNT"]; 
				transactionSwrveKeyValue = "Bucks_Pack4_purchase"; 
			}
			else if(transactionInfo.productId == "coinspack5") {
				didPurchaseID = GameConstants.ints["COINPACK5_AMOUNT"]; 
				transactionSwrveKeyValue = "Bucks_Pack5_purchase"; 
			}
			else if(transactionInfo.productId == "coinspack6") {
				didPurchaseID = GameConstants.ints["COINPACK6_AMOUNT"]; 
				transactionSwrveKeyValue = "Bucks_Pack6_purchase"; 
			}

			// The cover is hidden for every status, before branching.
			TempCurrencyStorePopup popup	= PopupService.instance.GetPopup<TempCurrencyStorePopup>("CurrencyStorePopup");
			popup.activePurchaseCover.SetActive(false);

			// Report purchase.
			switch (transactionInfo.status)
			{
			// Coins are credited and the matching unresolved record is cleared before Save, so
			// both are stored together. hardCurrencyPurchases is increased after Save, so that
			// change is stored only by a later save.
			case TransactionStatus.Successful:
				Analytics.SwrveNamedEvent(transactionSwrveKeyValue + "Complete_game", null);
				Analytics.Store_Event(StoreType.COINS,
				                      StoreEffector.PURCHASE_COMPLETE,
				                      "game", 
				                      didPurchaseID,
				                      transactionInfo.productId);
				
				SaveService.instance.playerData.PurchaseCoins(didPurchaseID, "IAP Purchase - " + transactionInfo.productId, CoinEffector.IAP);
				SaveService.instance.playerData.ResolveUnresolvedPurchase(transactionInfo);
				SaveService.instance.Save();
				
				// Closes only if the store is still open, since closing also unsubscribes handlers
				// and logs STORE_CLOSE.
				if (popup.isOn)
				{
					CloseCurrencyStorePopup();
				}
				
				SaveService.instance.playerData.hardCurrencyPurchases++;
				
				PurchaseSuccessfulPopup.Open(didPurchaseID, false, GenericRewardType.COINS, TrackedBoosterType.None);
				break;
			// The purchase is pending, so no coins are granted. The transaction is recorded as
			// unresolved and saved; the Successful branch clears it with
			// ResolveUnresolvedPurchase.
			case TransactionStatus.Initiated:
				SaveService.instance.playerData.AddUnresolvePurchase(transactionInfo);
				SaveService.instance.Save();
				
				CloseCurrencyStorePopup();
				OpenPurchaseInitiatedPopup();
				break;
			// The store is closed whether or not it is open, and the cancel is logged without a
			// Swrve named event.
			case TransactionStatus.Cancelled:
				CloseCurrencyStorePopup();
				OpenPurchaseFailPopup();
				
				Analytics.Store_Event(StoreType.COINS,
				                      StoreEffector.PURCHASE_CANCEL,
				                      "game", 
				                      didPurchaseID,
				                      transactionInfo.productId);
				break;
			// Any other status logs a failure with both analytics calls, then closes the store and
			// shows the fail popup.
			default:
				Analytics.SwrveNamedEvent(transactionSwrveKeyValue + "Failed_game", null);
				Analytics.Store_Event(StoreType.COINS,
				                      StoreEffector.PURCHASE_FAIL,
				                      "game", 
				                      didPurchaseID,
				                      transactionInfo.productId);

				CloseCurrencyStorePopup();
				OpenPurchaseFailPopup();
				break;
			}
			
			// Runs after every status, so the popup is unlocked for its next opening and the
			// connecting popup is hidden.
			popup.interactable = true;
			connectingPopup.isOn = false;
		}

		/// <summary>
		/// Reverses the subscriptions that Open made, closes the popup and logs STORE_CLOSE with a
		/// 0 amount and no product. It runs from the close button, from every result except
		/// success, and on success only when the store is still open.
		/// </summary>
		private static void CloseCurrencyStorePopup()
		{
			TempCurrencyStorePopup popup = PopupService.instance.GetPopup<TempCurrencyStorePopup>("CurrencyStorePopup");
			
			// Close Events.
			popup.CloseEvent -= OnCurrencyStorePopupCloseClicked;
			popup.Button1ClickEvent -= OnCurrencyStorePopupButton1Clicked;
			popup.Button2ClickEvent -= OnCurrencyStorePopupButton2Clicked;
			popup.Button3ClickEvent -= OnCurrencyStorePopupButton3Clicked;
			popup.Button4ClickEvent -= OnCurrencyStorePopupButton4Clicked;
			popup.Button5ClickEvent -= OnCurrencyStorePopupButton5Clicked;
			popup.Button6ClickEvent -= OnCurrencyStorePopupButton6Clicked;

			// Close popup.
			PopupService.instance.ClosePopup(popup);
			
			// Stats Store Analytics			
			Analytics.Store_Event(StoreType.COINS,
			                      StoreEffector.STORE_CLOSE,
			                      "game", 
			                      0, 
			                      string.Empty);
		}
		
		#endregion
		
		#region Fail Popup
		
		/// <summary>
		/// Subscribes the confirm handler before opening. Confirming closes the popup and
		/// unsubscribes, so every opening adds exactly one handler.
		/// </summary>
		private static void OpenPurchaseFailPopup()
		{
			ConfirmPopup popup = PopupService.instance.GetPopup<ConfirmPopup>("PurchaseFailPopup");
			
			// Close Events.
			popup.ConfirmEvent += OnPurchaseFailPopupConfirmClicked;
			
			// Open popup.
			PopupService.instance.OpenPopup(popup);
		}
		
		private static void OnPurchaseFailPopupConfirmClicked()
		{
			ClosePurchaseFailPopup();
		}
		
		private static void ClosePurchaseFailPopup()
		{
			ConfirmPopup popup = PopupService.instance.GetPopup<ConfirmPopup>("PurchaseFailPopup");
			
			// Close Events.
			popup.ConfirmEvent -= OnPurchaseFailPopupConfirmClicked;
			
			// Close popup.
			PopupService.instance.ClosePopup(popup);
		}
		
		#endregion
		
		#region Purchase Initiated Popup
		
		/// <summary>
		/// Follows the same open, confirm and close pattern as the fail popup, for the
		/// "PurchaseInitiatedPopup" shown while a purchase is pending.
		/// </summary>
		private static void OpenPurchaseInitiatedPopup()
		{
			ConfirmPopup popup = PopupService.instance.GetPopup<ConfirmPopup>("PurchaseInitiatedPopup");
			
			// Close Events.
			popup.ConfirmEvent += OnPurchaseInitiatedPopupConfirmClicked;
			
			// Open popup.
			PopupService.instance.OpenPopup(popup);
		}
		
		private static void OnPurchaseInitiatedPopupConfirmClicked()
		{
			ClosePurchaseInitiatedPopup();
		}
		
		/// <summary>
		/// Removes the handler added in OpenPurchaseInitiatedPopup, so the next opening subscribes
		/// it only once.
		/// </summary>
		private static void ClosePurchaseInitiatedPopup()
		{
			ConfirmPopup popup = PopupService.instance.GetPopup<ConfirmPopup>("PurchaseInitiatedPopup");
			
			// Close Events.
			popup.ConfirmEvent -= OnPurchaseInitiatedPopupConfirmClicked;
			
			// Close popup.
			PopupService.instance.ClosePopup(popup);
		}
		
		#endregion
	}
}
