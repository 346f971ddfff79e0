/*
 * Runs the world-map screen. Init stores the services it is given, Bind subscribes to buttons, the
 * life HUD, the map, popups and login events, and Initialize sets the HUD, starts the
 * inbox-polling coroutine and resets the map. After that, each frame's UpdateLoop handles the back
 * key and redraws the life display from save data and the unlimited-lives checker. Most popups
 * come in open/close pairs: the open method gets the shared instance from popupService by name and
 * adds handlers, and the close method removes the same handlers before closing it. Inbox and
 * gifting flows start two asynchronous gifting requests and use local flags to wait for both
 * callbacks before acting.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using QuameVio.Frameworks.Localization;

namespace QuameVio.ZallaVan
{
	/// <summary>
	/// A Unity component whose services arrive through Init rather than the inspector, so Init has
	/// to run before the first Update, which reads saveService and heartTimer.
	/// </summary>
	public class MapController : MonoBehaviour
	{
		/// <summary>
		/// Switched off together with hudCanvasGroup to block input while a popup intro, a map
		/// unlock sequence or an invite is in progress; it also decides whether the back key does
		/// anything.
		/// </summary>
		[SerializeField] protected CanvasGroup mapCanvasGroup;
		[SerializeField] protected CanvasGroup hudCanvasGroup;

		/// <summary>
		/// The services below are set only in Init; Unbind null-checks them in case Init never ran.
		/// </summary>
		protected BubbleShooter.PopupService popupService;
		protected SaveService saveService;
		protected BubbleShooter.ISocialService socialService;
		protected IGiftingService giftingService;
		protected ZALLAVANPurchaseService purchaseService;
		protected WorldMap2 worldMap;
		protected HeartReplenishTimer heartTimer;

		/// <summary>
		/// Gives each level's game mode for the popup type and is passed to LevelLoader with the
		/// treasure database when a level starts.
		/// </summary>
		[SerializeField] protected LocalLevelDatabase localLevelDatabase;
		[SerializeField] protected TreasureHuntItemDatabase treasureItemDatabase;

		/// <summary>
		/// A spinner turned on while gifting, invite or purchase work is waiting on a callback and
		/// turned off when it finishes; every use checks that it is assigned.
		/// </summary>
		[SerializeField] protected BubbleShooter.AnimatorPopup connectingPopup;

		[SerializeField] protected Button settingsButton;
		[SerializeField] protected Button currencyStoreButton;
		[SerializeField] protected Button inboxButton;
		/// <summary>
		/// The inbox badge count and its background; either may be unassigned, and each is checked
		/// on its own before use.
		/// </summary>
		[SerializeField] protected Text numMessagesText;
		[SerializeField] protected Image numMessagesBackgroundImage;
		/// <summary>
		/// The invite button label, whose localization id is chosen by login state in Initialize.
		/// </summary>
		[SerializeField] protected TextWithFieldLocalizer m_inviteFriendsText;
		[SerializeField] protected GameObject m_inviteFriendsFreeIcon;
		[SerializeField] protected Sprite inviteFriendsCatImage;
		[SerializeField] protected Sprite inviteFriendsDogImage;

		[SerializeField] protected LifeHud lifeHud;
		[SerializeField] protected InviteFriendsController m_inviteFriendsController;

		/// <summary>
		/// Seconds until the next inbox poll. It starts at 0, so a user who logs in later is polled
		/// on the first eligible frame.
		/// </summary>
		private float m_updateInboxUICooldown;
		/// <summary>
		/// Seconds between inbox polls; UpdateInboxUI resets the countdown to this value each time
		/// it runs.
		/// </summary>
		private float m_updateInboxUIFrequency = 60f;

		/// <summary>
		/// True while an inbox fetch is in flight; it blocks new polls and pauses the countdown
		/// until the join callback clears it.
		/// </summary>
		private bool m_isFetchinginbox;
		/// <summary>
		/// Set while the polling loop runs, so a second UpdateInboxUILoop call does one fetch at
		/// most and then exits without starting another loop.
		/// </summary>
		private bool m_isRunning;


		/// <summary>
		/// Services are stored first because Bind subscribes to their events and Initialize reads
		/// them; Bind runs before Initialize so handlers are in place before the map resets.
		/// </summary>
		public virtual void Init(BubbleShooter.PopupService popupService, SaveService saveService, BubbleShooter.ISocialService socialService, IGiftingService giftingService, ZALLAVANPurchaseService purchaseService, HeartReplenishTimer heartTimer, WorldMap2 worldMap)
		{
			this.popupService = popupService;
			this.saveService = saveService;
			this.socialService = socialService;
			this.giftingService = giftingService;
			this.purchaseService = purchaseService;

			this.worldMap = worldMap;
			this.heartTimer = heartTimer;

			// The invite controller is optional; when it exists it receives the social service
			// before Bind subscribes to its events.
			if(m_inviteFriendsController)
			{
				m_inviteFriendsController.Init(socialService);
			}

			Bind();
			Initialize();
		}

		/// <summary>
		/// Sets the HUD's unlimited-lives flag straight away instead of waiting for the first
		/// UpdateLivesInfo call, then sets up the invite label and starts polling.
		/// </summary>
		protected virtual void Initialize()
		{
			if(UnlimitedLivesChecker.Instance.HasUnlimitedLives == false)
			{
				lifeHud.hasUnlimitedLives = false;
			}
			else
			{
				lifeHud.hasUnlimitedLives = true;
			}

			if(m_inviteFriendsText)
			{
				// This branch reads the controller's login state directly, so it expects
				// m_inviteFriendsController to be assigned whenever the invite text is.
				if(m_inviteFriendsController.isLoggedIn)
				{
					m_inviteFriendsText.id = "InviteFriendsButtonText_Connected";
					if(m_inviteFriendsFreeIcon != null)
					{
						m_inviteFriendsFreeIcon.SetActive(false);
					}
				}
				else
				{
					m_inviteFriendsText.id = "InviteFriendsButtonText_Disconnected";
					if(m_inviteFriendsFreeIcon != null)
					{
						m_inviteFriendsFreeIcon.SetActive(true);
					}
				}
				// Changing the id does not redraw the label by itself; PushRefresh applies the new
				// localization key.
				m_inviteFriendsText.PushRefresh();
			}

			// Started before ResetMap; ResetMap clears the badge, but a fetch started here
			// completes later through callbacks and fills it in again.
			StartCoroutine(UpdateInboxUILoop());
			ResetMap();
		}

		/// <summary>
		/// Resets the map view and empties the inbox badge. It runs at start-up and again after a
		/// successful login or a logout, so a badge from a previous user is not shown.
		/// </summary>
		protected virtual void ResetMap()
		{
			worldMap.ResetMap();

			if(numMessagesText)
			{
				numMessagesText.text = string.Empty;
			}
			if(numMessagesBackgroundImage)
			{
				numMessagesBackgroundImage.gameObject.SetActive(false);
			}

			// The inbox button stays visible when logged out; its click handler sends the user to
			// login instead.
			inboxButton.gameObject.SetActive(true);
		}

		/// <summary>
		/// Fetches once at once if logged in, then checks conditions every frame until the object
		/// goes away; OnDestroy ends it through StopAllCoroutines.
		/// </summary>
		IEnumerator UpdateInboxUILoop()
		{
			if(socialService.isLoggedIn)
			{
				UpdateInboxUI();
			}

			if(!m_isRunning)
			{
				m_isRunning = true;

				while(gameObject != null)
				{
					// A poll starts only when the countdown has run out, a user is logged in, no
					// fetch is pending and no popup is open. If a popup is open the countdown
					// keeps going below zero and the poll fires on the first frame after it
					// closes.
					if(m_updateInboxUICooldown <= 0 &&
						socialService.isLoggedIn &&
						m_isFetchinginbox == false &&
						popupService.activePopup == null)
					{
						UpdateInboxUI();
					}

					// The countdown only moves while logged in and idle. With the 60 s period at
					// 60 frames per second, a poll happens about every 3600 logged-in frames plus
					// the fetch time.
					if(socialService.isLoggedIn && m_isFetchinginbox == false)
					{
						m_updateInboxUICooldown -= Time.deltaTime;
					}

					yield return null;
				}

				m_isRunning = false;
			}
		}
		/// <summary>
		/// Resets the countdown and marks a fetch in progress before any request goes out, so the
		/// loop cannot start a second fetch while this one waits.
		/// </summary>
		void UpdateInboxUI()
		{
			m_updateInboxUICooldown = m_updateInboxUIFrequency;

			m_isFetchinginbox = true;

			// The gifting service is pointed at the current social user before both requests.
			giftingService.SetUserId(socialService.userId);

			// Join flags captured by both callbacks. The requests can complete in either order,
			// and whichever callback arrives second sees both flags true and runs
			// onFetchingDataDone.
			bool isGetGiftsDone = false;
			bool isGetGiftRequestsDone = false;

			Gift[] gifts = null;
			GiftRequest[] giftRequests = null;

			System.Action onFetchingDataDone = () =>
			{
				// The callbacks can arrive after the component is destroyed; Unity's overloaded ==
				// makes a destroyed object compare equal to null, so this stops work on a dead UI.
				if(this == null || this.gameObject == null)
				{
					return;
				}
				if(numMessagesText == null && numMessagesBackgroundImage == null)
				{
					return;
				}

				// The success flags are ignored and a null array counts as zero. For example, 2
				// gifts and 1 request give 3, and two failed fetches give 0 and hide the badge.
				int numMessages = 0;

				if(gifts != null)
				{
					numMessages += gifts.Length;
				}

				if(giftRequests != null)
				{
					numMessages += giftRequests.Length;
				}

				if(numMessagesText != null && numMessagesText.gameObject != null)
				{
					// Zero shows empty text instead of "0", and the background image is shown only
					// when the count is above zero.
					numMessagesText.text = numMessages > 0 ? numMessages.ToString() : string.Empty;
				}
				if(numMessagesBackgroundImage != null && numMessagesBackgroundImage.gameObject != null)
				{
					numMessagesBackgroundImage.gameObject.SetActive(numMessages > 0);
				}
				
				// Clearing the flag lets the polling loop restart its countdown.
				m_isFetchinginbox = false;
			};

			System.Action<bool, Gift[]> onGetGiftsCompleteEvent = (isSuccessful, gs) =>
			{
				isGetGiftsDone = true;
				gifts = gs;
				
				if(isGetGiftsDone && isGetGiftRequestsDone)
				{
					onFetchingDataDone();
				}
			};

			System.Action<bool, GiftRequest[]> onGetGiftRequestsCompleteEvent = (isSuccessful, gs) =>
			{
				isGetGiftRequestsDone = true;
				giftRequests = gs;

				if(isGetGiftsDone && isGetGiftRequestsDone)
				{
					onFetchingDataDone();
				}
			};

			giftingService.GetGifts(onGetGiftsCompleteEvent);
			giftingService.GetGiftRequests(onGetGiftRequestsCompleteEvent);
		}

		/// <summary>
		/// Stops the polling loop before unsubscribing, so no new fetch starts while handlers are
		/// being removed.
		/// </summary>
		protected virtual void OnDestroy()
		{
			StopAllCoroutines();
			Unbind();
		}

		/// <summary>
		/// Buttons, lifeHud, worldMap, popupService and socialService are used here without null
		/// checks, while the invite controller is optional. Each subscription here has a matching
		/// removal in Unbind.
		/// </summary>
		protected virtual void Bind()
		{
			settingsButton.onClick.AddListener(OnSettingsButtonClicked);
			currencyStoreButton.onClick.AddListener(OnCurrencyStoreButtonClicked);
			lifeHud.PlusClickEvent += OnMoreLivesButtonClicked;
			// Both the plus and the unlimited buttons use the same handler, which picks a popup
			// from the current unlimited-lives state.
			lifeHud.UnlimitedClickEvent += OnMoreLivesButtonClicked;
			inboxButton.onClick.AddListener(OnInboxButtonClicked);
			worldMap.MapLevelButtonClickedEvent += OnMapLevelButtonClicked;
			worldMap.UnlockSequenceStartEvent += OnMapUnlockSequenceStart;
			worldMap.UnlockSequenceEndEvent += OnMapUnlockSequenceEnd;
			popupService.PopupIntroStartEvent += OnPopupIntroStarted;
			popupService.PopupOutroEndEvent += OnPopupOutroEnded;

			socialService.LoginResultEvent += OnSocialServiceLoginResult;
			socialService.LogoutEvent += OnSocialServiceLogout;

			if(m_inviteFriendsController)
			{
				m_inviteFriendsController.NoConnectionEvent += OnNoConnectionEvent;
				m_inviteFriendsController.StartInviteFriendsEvent += OnStartInviteFriendsEvent;
				m_inviteFriendsController.InviteFriendsCompleteEvent += OnInviteFriendsCompleteEvent;
			}
		}

		/// <summary>
		/// Every target is checked first, because during destruction serialized objects may already
		/// be destroyed and the services may never have been set.
		/// </summary>
		protected virtual void Unbind()
		{
			if(settingsButton)
			{
				settingsButton.onClick.RemoveListener(OnSettingsButtonClicked);
			}
			if(currencyStoreButton)
			{
				currencyStoreButton.onClick.RemoveListener(OnCurrencyStoreButtonClicked);
			}
			if(lifeHud)
			{
				lifeHud.PlusClickEvent -= OnMoreLivesButtonClicked;
				lifeHud.UnlimitedClickEvent -= OnMoreLivesButtonClicked;
			}
			if(inboxButton)
			{
				inboxButton.onClick.RemoveListener(OnInboxButtonClicked);
			}
			if(worldMap)
			{
				worldMap.MapLevelButtonClickedEvent -= OnMapLevelButtonClicked;
				worldMap.UnlockSequenceStartEvent -= OnMapUnlockSequenceStart;
				worldMap.UnlockSequenceEndEvent -= OnMapUnlockSequenceEnd;
			}

			if(m_inviteFriendsController)
			{
				m_inviteFriendsController.NoConnectionEvent -= OnNoConnectionEvent;
				m_inviteFriendsController.StartInviteFriendsEvent -= OnStartInviteFriendsEvent;
				m_inviteFriendsController.InviteFriendsCompleteEvent -= OnInviteFriendsCompleteEvent;
			}

			if(popupService != null)
			{
				popupService.PopupIntroStartEvent -= OnPopupIntroStarted;
				popupService.PopupOutroEndEvent -= OnPopupOutroEnded;
			}

			if(socialService != null)
			{
				socialService.LoginResultEvent -= OnSocialServiceLoginResult;
				socialService.LogoutEvent -= OnSocialServiceLogout;
			}
		}

		/// <summary>
		/// Any popup intro locks the HUD, the map and map scrolling; OnPopupOutroEnded unlocks
		/// them. These are plain flags, not counters, so the first outro to end unlocks input.
		/// </summary>
		protected virtual void OnPopupIntroStarted(IPopup popup)
		{
			hudCanvasGroup.interactable = false;
			mapCanvasGroup.interactable = false;
			worldMap.scrollRect.enabled = false;
		}

		protected virtual void OnPopupOutroEnded(IPopup popup)
		{
			hudCanvasGroup.interactable = true;
			mapCanvasGroup.interactable = true;
			worldMap.scrollRect.enabled = true;
		}

		/// <summary>
		/// Locks the same input as a popup does while the map plays an unlock sequence.
		/// </summary>
		void OnMapUnlockSequenceStart()
		{
			hudCanvasGroup.interactable = false;
			mapCanvasGroup.interactable = false;
			worldMap.scrollRect.enabled = false;
		}

		void OnMapUnlockSequenceEnd()
		{
			hudCanvasGroup.interactable = true;
			mapCanvasGroup.interactable = true;
			worldMap.scrollRect.enabled = true;
		}

		/// <summary>
		/// A failed login leaves the map as it is; a successful one resets it so the badge is
		/// cleared for the new user.
		/// </summary>
		protected virtual void OnSocialServiceLoginResult(bool success)
		{
			if(success == false)
			{
				return;
			}

			ResetMap();
		}

		protected virtual void OnSocialServiceLogout()
		{
			ResetMap();
		}

		/// <summary>
		/// Forwards to the virtual UpdateLoop so subclasses can change per-frame behaviour.
		/// </summary>
		void Update()
		{
			UpdateLoop();
		}

		protected virtual void UpdateLoop()
		{
			// The back key works only while the map is interactable, so it does nothing during a
			// popup, an unlock sequence or an invite.
			if(Input.GetKeyUp(KeyCode.Escape) && mapCanvasGroup.interactable)
			{
				OnBackButton();
			}

			UpdateLivesInfo();
			// The plus button is enabled while the saved life count is below 5.
			lifeHud.SetPlusButtonInteractable((saveService.playerData.life < 5));
		}

		/// <summary>
		/// Redraws the life HUD from save data every frame. In normal mode the timer text changes
		/// only while lives are not full, so a full HUD keeps its last string; in unlimited mode
		/// the timer shows the time left on unlimited lives and the life count is left unchanged.
		/// </summary>
		protected void UpdateLivesInfo()
		{
			if(UnlimitedLivesChecker.Instance.HasUnlimitedLives == false)
			{
				lifeHud.hasUnlimitedLives = false;
				// Full means exactly equal to the configured heart limit.
				lifeHud.hasFullLives = saveService.playerData.life == GameConstants.ints["HEART_LIMIT"];
				if(!lifeHud.hasFullLives)
				{
					lifeHud.timer = heartTimer.timeSpanLeft.ToColonSeparatedString();
				}
				lifeHud.lifeCount = saveService.playerData.life;
			}
			else
			{
				lifeHud.hasUnlimitedLives = true;

				TimeSpan timeLeft = UnlimitedLivesChecker.Instance.TimeLeft;
				lifeHud.timer = timeLeft.ToColonSeparatedString();
			}
		}

		void OnBackButton()
		{
			// Returns to the title scene through the loading screen.
			BubbleShooter.LoadingScreen.LoadLevel(Scenes.Title.Name);
		}

		public virtual void OnMapLevelButtonClicked(int levelIndex)
		{
			OpenLevelInfoPopup(levelIndex);
		}

		protected virtual void OnSettingsButtonClicked()
		{
			// Records the same tap under two analytics events before opening the popup.
			Sony.Analytics.SwrveNamedEvent("Settings_button");
			Sony.Analytics.Basic_Event("settings_btn");
			OpenSettingsPopup();
		}
		
		public virtual void OnCurrencyStoreButtonClicked()
		{
			// With no connection only the no-connection popup opens, and no analytics event is
			// sent.
			if(InternetChecker.hasConnection == false)
			{
				OpenNoConnectionPopup();
			}
			else
			{
				Sony.Analytics.SwrveNamedEvent("Bucks_button");
				Sony.Analytics.Basic_Event("coinStore_btn");
				OpenCurrencyStorePopup();
			}
		}

		/// <summary>
		/// Logs the tap, then offers to buy hearts in normal mode or shows the unlimited-hearts
		/// popup while unlimited lives are active.
		/// </summary>
		protected virtual void OnMoreLivesButtonClicked()
		{
			Sony.Analytics.SwrveNamedEvent("HeartReload_button");
			Sony.Analytics.Basic_Event("lives_btn");

			if(UnlimitedLivesChecker.Instance.HasUnlimitedLives == false)
			{
				OpenBuyHeartsPopup();
			}
			else
			{
				OpenUnlimitedHeartsPopup();
			}
		}

		/// <summary>
		/// The inbox needs a logged-in user; otherwise FacebookPopup opens with "InboxButton" as
		/// the source tag.
		/// </summary>
		public void OnInboxButtonClicked()
		{
			if(socialService.isLoggedIn)
			{
				PrepareOpenInboxPopup();
			}
			else
			{
				FacebookPopup.Open("InboxButton");
			}
		}

		/// <summary>
		/// Starts the invite flow with "map" as its source; the start and complete events below
		/// lock and unlock input around it.
		/// </summary>
		private void InviteFriends()
		{
			if(m_inviteFriendsController)
			{
				m_inviteFriendsController.InviteFriends("map");
			}
		}

		/// <summary>
		/// Shows the spinner and locks HUD and map input until the invite finishes.
		/// </summary>
		void OnStartInviteFriendsEvent()
		{
			if(connectingPopup)
			{
				connectingPopup.isOn = true;
			}

			hudCanvasGroup.interactable = false;
			mapCanvasGroup.interactable = false;
		}

		/// <summary>
		/// Input comes back whatever the result, since only the spinner and lock depend on this
		/// event.
		/// </summary>
		void OnInviteFriendsCompleteEvent(bool success)
		{
			if(connectingPopup)
			{
				connectingPopup.isOn = false;
			}

			hudCanvasGroup.interactable = true;
			mapCanvasGroup.interactable = true;
		}

		/// <summary>
		/// Builds and stacks the level info popup. All three pre-game booster flags are reset to
		/// false first, so choices made for an earlier level do not carry over; the popup's toggles
		/// set them again through HandleBoosterStatusChangeEvent.
		/// </summary>
		protected virtual void OpenLevelInfoPopup(int levelIndex)
		{
			BubbleShooter.BaseGameInitializer.SetLevelConfiguration("preGameBoosterActive_MegaSpin", false);
			BubbleShooter.BaseGameInitializer.SetLevelConfiguration("preGameBoosterActive_PlusBubbles", false);
			BubbleShooter.BaseGameInitializer.SetLevelConfiguration("preGameBoosterActive_SpellCheck", false);

			LevelInfoPopup.LevelType levelType;
			GameMode gameMode = localLevelDatabase.GetLevelInfo(levelIndex).gameMode;
			// When TURN_OFF_TREASURE_LEVELS is above zero, every level is treated as regular, and
			// the treasure star cap further down is skipped too.
			if(GameConstants.ints["TURN_OFF_TREASURE_LEVELS"] > 0)
			{
				gameMode = GameMode.regular;
			}

            // Regular, bonus and scrolling levels become Hard or Regular depending on IsHardLevel;
            // any other mode, treasure hunt included, becomes Treasure.
            if (gameMode == GameMode.regular || gameMode == GameMode.bonusMode || gameMode == GameMode.scrolling)
			{
				bool isHardLevel = LocalLevelDatabase.IsHardLevel(levelIndex);
				levelType = isHardLevel ? LevelInfoPopup.LevelType.Hard : LevelInfoPopup.LevelType.Regular;
			}
			else
			{
				levelType = LevelInfoPopup.LevelType.Treasure;
			}

			LevelInfoPopup popup = popupService.GetPopup<LevelInfoPopup>("LevelInfoPopup");
			popup.inviteFriendsController = m_inviteFriendsController;
			popup.SetType(levelType);
			popup.levelIndex = levelIndex;
			// Levels with no saved result show 0 stars.
			popup.stars = saveService.playerData.levelResults.ContainsKey(levelIndex) ? saveService.playerData.levelResults[levelIndex].stars : 0;
		
			if (gameMode == GameMode.treasureHunt)
			{
				TreasureData dat = treasureItemDatabase.GetTreasureData(levelIndex);

				string treasureGUID = dat.treasureId;

				// A treasure level finished with 3 stars but whose treasure is not yet collected
				// shows 2. For example, a saved 3 with HasTreasure false becomes 2; a saved 2
				// stays 2.
				if(popup.stars == 3 && saveService.playerData.HasTreasure(treasureGUID) == false)
				{
					popup.stars = 2;
				}
			}

			// These handlers stay on the shared popup instance until CloseLevelInfoPopup removes
			// them.
			popup.PlayEvent += OnLevelInfoPopupPlayClicked;
			popup.CancelEvent += OnLevelInfoPopupCancelClicked;
			popup.FacebookClickEvent += OnLevelInfoFacebookButtonClicked;

			popup.socialService = socialService;

			popup.BoosterStatusChangeEvent += HandleBoosterStatusChangeEvent;
			popup.RequestPurchaseEvent += HandleRequestPurchaseEvent;
			popup.RequestReturnPurchaseEvent += HandleRequestReturnPurchaseEvent;
			popupService.StackPopup(popup);
		}

		/// <summary>
		/// Maps each pre-game booster toggle to its level-configuration key; booster types not
		/// listed are ignored.
		/// </summary>
		void HandleBoosterStatusChangeEvent(TrackedBoosterType booster, bool isOn)
		{
			switch(booster)
			{
			case TrackedBoosterType.Pregame_MegaSpin:
				BubbleShooter.BaseGameInitializer.SetLevelConfiguration("preGameBoosterActive_MegaSpin", isOn);
				break;
			case TrackedBoosterType.Pregame_PlusBubbles:
				BubbleShooter.BaseGameInitializer.SetLevelConfiguration("preGameBoosterActive_PlusBubbles", isOn);
				break;
			case TrackedBoosterType.Pregame_SpellCheck:
				BubbleShooter.BaseGameInitializer.SetLevelConfiguration("preGameBoosterActive_SpellCheck", isOn);
				break;
			}
		}

		/// <summary>
		/// Buys a booster with coins. For example, with 100 coins and a cost of 80 it spends 80,
		/// adds the booster's purchase quantity, saves and refreshes that booster on the open level
		/// popup; with 50 coins it logs a failure and opens the currency store instead.
		/// </summary>
		void HandleRequestPurchaseEvent(TrackedBoosterType booster)
		{
			int cost = booster.GetBoosterCost();
			string analyticsName = booster.GetBoosterInternalName();
			int amount = booster.GetPurchaseQuantity();
			Sony.Analytics.Basic_Event("booster_purchase_button");
			
			if(saveService.playerData.GetCoins() >=  cost)
			{
				Sony.Analytics.Basic_Event("booster_purchase_completed");
				saveService.playerData.SpendCoins(cost, "Buy Booster " + analyticsName, CoinEffector.BUY_BOOSTER);
				saveService.playerData.ModifyTrackedBoosterQuantity(booster, amount);
				saveService.Save();
				LevelInfoPopup popup = popupService.GetPopup<LevelInfoPopup>("LevelInfoPopup");
				popup.ForceUpdate(booster);
			}
			else
			{
				Sony.Analytics.Basic_Event("booster_purchase_failed");
				OpenCurrencyStorePopup();
			}
		}

		/// <summary>
		/// Undoes a booster purchase by adding its cost to freeCoinsReceived and removing its
		/// purchase quantity, then saves; it does not check coins or the current quantity.
		/// </summary>
		void HandleRequestReturnPurchaseEvent(TrackedBoosterType booster)
		{
			int cost = booster.GetBoosterCost();
			string analyticsName = booster.GetBoosterInternalName();
			int amount = booster.GetPurchaseQuantity();
			Sony.Analytics.Basic_Event("booster_return_purchase_button_" + analyticsName);

			saveService.playerData.freeCoinsReceived += cost;
			saveService.playerData.ModifyTrackedBoosterQuantity(booster, -amount);
			saveService.Save();
		}

		/// <summary>
		/// The level popup's social button starts login only when online, and tags the source as
		/// the level info popup.
		/// </summary>
		private void OnLevelInfoFacebookButtonClicked(LevelInfoPopup levelInfoPopup)
		{
			if(InternetChecker.hasConnection == false)
			{
				OpenNoConnectionPopup();
			}
			else
			{
				FacebookPopup.currentLocation = "mapLevelInfoPopup";
				FacebookPopup.OnFacebookButtonClicked();
			}
		}

		/// <summary>
		/// Makes the level popup interactable again after a login attempt and shows the
		/// connection-failed popup if the login failed.
		/// </summary>
		private void OnLevelInfoPopupLoginResult(bool success)
		{
			LevelInfoPopup levelInfoPopup = popupService.GetPopup<LevelInfoPopup>("LevelInfoPopup");
			levelInfoPopup.interactable = true;

			if(success == false)
			{
				OpenConnectionFailedPopup();
			}
		}

		void OnLevelInfoPopupCancelClicked()
		{
			CloseLevelInfoPopup();
		}

		/// <summary>
		/// Needs at least one life unless unlimited lives are active; with none left it opens the
		/// buy-hearts popup and the level popup stays open. The level popup is closed before the
		/// level loads so its handlers are removed first.
		/// </summary>
		void OnLevelInfoPopupPlayClicked(int levelIndex)
		{
			if(UnlimitedLivesChecker.Instance.HasUnlimitedLives == false)
			{
				if(saveService.playerData.life > 0)
				{
					CloseLevelInfoPopup();
                    LevelLoader.PlayLevel(levelIndex, saveService, localLevelDatabase, treasureItemDatabase);
				}
				else
				{
					OpenBuyHeartsPopup();
				}
			}
			else
			{
				CloseLevelInfoPopup();
                LevelLoader.PlayLevel(levelIndex, saveService, localLevelDatabase, treasureItemDatabase);
			}
		}

		/// <summary>
		/// Removes exactly the handlers added in OpenLevelInfoPopup before closing the popup.
		/// </summary>
		void CloseLevelInfoPopup()
		{
			LevelInfoPopup popup = popupService.GetPopup<LevelInfoPopup>("LevelInfoPopup");
			popup.PlayEvent -= OnLevelInfoPopupPlayClicked;
			popup.CancelEvent -= OnLevelInfoPopupCancelClicked;
			popup.FacebookClickEvent -= OnLevelInfoFacebookButtonClicked;

			popup.BoosterStatusChangeEvent -= HandleBoosterStatusChangeEvent;
			popup.RequestPurchaseEvent -= HandleRequestPurchaseEvent;
			popup.RequestReturnPurchaseEvent -= HandleRequestReturnPurchaseEvent;

			popupService.ClosePopup(popup);
		}

		/************************
		 * 
		 * SETTINGS POPUP
		 * 
		 ************************/

		public void OpenSettingsPopup()
		{
			// The sound toggles show the muted state: a toggle is on when its volume is 0.
			SettingsPopup popup = popupService.GetPopup<SettingsPopup>("SettingsPopup");
			popup.SetSfxToggleValue(AudioManager.instance.sfxVolume == 0f);
			popup.SetBgmToggleValue(AudioManager.instance.bgmVolume == 0f);
			// The buddy toggle is on when the current buddy has the name checked here.
			popup.SetBuddyToggle(BuddyManager.currentBuddyName == "Thunder");
			popup.isStellaUnlocked = true;
			popup.SfxToggleEvent += OnSettingsPopupSfxToggled;
			popup.BgmToggleEvent += OnSettingsPopupBgmToggled;
			popup.BuddyToggleEvent += OnSettingsPopupBuddyToggled;
			popup.CloseEvent += OnSettingsPopupCloseClicked;
			popup.AboutClickEvent += OnSettingsPopupAboutClicked;
			popup.FacebookClickEvent += OnSettingsPopupFacebookClicked;
			popup.SendLivesClickEvent += OnSettingsPopupSendLivesClicked;

			if(socialService.isLoggedIn)
			{
				popup.facebookButtonTextLocalizer.id = "Settings Popup - Facebook Button Logged In";
			}
			else
			{
				popup.facebookButtonTextLocalizer.id = "Settings Popup - Facebook Button Logged Out";
			}

			popupService.OpenPopup(popup);

			// Sets initialized a quarter second after the popup opens, not at once.
			Sony.SonyUtility.DelayBySeconds(0.25f, () =>
			{
				popup.initialized = true;				
			});
		}

		/// <summary>
		/// Offline and logged out shows the no-connection popup. Logged in logs out even when
		/// offline, relabels the button and reloads the current scene. Logged out and online closes
		/// settings and starts login.
		/// </summary>
		void OnSettingsPopupFacebookClicked()
		{
			if(InternetChecker.hasConnection == false && !socialService.isLoggedIn)
			{
				OpenNoConnectionPopup();
			}
			else
			{
				// Reads the settings popup as the active popup, so it expects settings to be on
				// top when this runs.
				SettingsPopup popup = popupService.activePopup as SettingsPopup;
				if(socialService.isLoggedIn)
				{
					socialService.Logout("mapSettingsPopup");
					popup.facebookButtonTextLocalizer.id = "Settings Popup - Facebook Button Logged Out";
					BubbleShooter.LoadingScreen.LoadLevel(SceneManager.GetActiveScene().name);
				}
				else
				{
					CloseSettingsPopup();

					FacebookPopup.currentLocation = "mapSettingsPopup";
					FacebookPopup.OnFacebookButtonClicked();
				}
			}
		}

		void OnSettingsPopupAboutClicked()
		{
			CloseSettingsPopup();
			OpenAboutPopup();
		}

		void OnSettingsPopupCloseClicked()
		{
			CloseSettingsPopup();
		}

		/// <summary>
		/// isOn means muted: true gives volume 0 and saves isSfxOn as false, false gives volume 1
		/// and saves true. The change is saved at once.
		/// </summary>
		void OnSettingsPopupSfxToggled(bool isOn)
		{
			float volume = isOn ? 0f : 1f;

			AudioManager.instance.SetSoundEffectsVolume(volume);
			saveService.playerData.playerPrefs.isSfxOn = volume == 1f;
			saveService.Save();
		}

		/// <summary>
		/// Same mapping as the sound-effects toggle, applied to background music.
		/// </summary>
		void OnSettingsPopupBgmToggled(bool isOn)
		{
			float volume = isOn ? 0f : 1f;

			AudioManager.instance.SetBackgroundMusicVolume(isOn ? 0f : 1f);
			saveService.playerData.playerPrefs.isBgmOn = volume == 1f;
			saveService.Save();
		}

		/// <summary>
		/// Swaps the buddy, saves whether the buddy after the swap is the one named here, and calls
		/// OnEnable directly on any LoadingScreenSwapper in the scene so it picks up the change.
		/// </summary>
		protected void OnSettingsPopupBuddyToggled(bool isOn)
		{
			BuddyManager.SwapBuddy(isOn);
			saveService.playerData.playerPrefs.isUsingStella = BuddyManager.currentBuddyName == "Stella";
			saveService.Save();
			LoadingScreenSwapper swapper = FindObjectOfType<LoadingScreenSwapper>();
			if (swapper != null)
			{
				swapper.OnEnable();
			}
		}

		/// <summary>
		/// Settings closes first. A logged-in user goes on to send lives; otherwise FacebookPopup
		/// opens with a send-hearts source tag.
		/// </summary>
		void OnSettingsPopupSendLivesClicked()
		{
			CloseSettingsPopup();

			if(socialService.isLoggedIn)
			{
				PrepareSendLivesPopup();
			}
			else
			{
				FacebookPopup.Open("map_settings_sendHearts");
			}
		}
		
		/// <summary>
		/// Gets the popup through activePopup rather than by name, so this must be called while
		/// settings is the top popup.
		/// </summary>
		private void CloseSettingsPopup()
		{
			SettingsPopup popup = popupService.activePopup as SettingsPopup;
			popup.SfxToggleEvent -= OnSettingsPopupSfxToggled;
			popup.BgmToggleEvent -= OnSettingsPopupBgmToggled;
			popup.CloseEvent -= OnSettingsPopupCloseClicked;
			popup.AboutClickEvent -= OnSettingsPopupAboutClicked;
			popup.FacebookClickEvent -= OnSettingsPopupFacebookClicked;
			popup.BuddyToggleEvent -= OnSettingsPopupBuddyToggled;
			popup.SendLivesClickEvent -= OnSettingsPopupSendLivesClicked;

			popupService.ClosePopup(popup);
		}

		/// <summary>
		/// Shows the spinner while the sent-gifts request runs. Only its success flag is read: on
		/// success the popup receives the full friend list, and on failure it receives null.
		/// </summary>
		private void PrepareSendLivesPopup()
		{
			if(connectingPopup)
			{
				connectingPopup.isOn = true;
			}

			giftingService.SetUserId(socialService.userId);
			
			System.Action<bool, Gift[]> onGetSentGiftsComplete = (isSuccessful, gifts) =>
			{
				if(connectingPopup)
				{
					connectingPopup.isOn = false;
				}

				if(isSuccessful)
				{
					List<string> sendableFriends = new List<string>(socialService.GetFriends());
					OpenSendLivesPopup(sendableFriends.ToArray());
				}
				else
				{
					OpenSendLivesPopup(null);
				}
			};
			
			giftingService.GetSentGifts(onGetSentGiftsComplete);
		}

		private void OpenSendLivesPopup(string[] sendableFriends)
		{
			SendOrRequestLivesPopup popup = popupService.GetPopup<SendOrRequestLivesPopup>("SendLivesPopup");
			popup.socialService = socialService;
			popup.friendIds = sendableFriends;
			popup.CloseEvent += OnSendLivesCancelClicked;
			popup.SentEvent += OnSendLivesPopupSendClicked;
			popupService.OpenPopup(popup);
		}

		private void OnSendLivesCancelClicked()
		{
			CloseSendLivesPopup();
		}
		
		/// <summary>
		/// Sends to the selected users first, then closes the popup.
		/// </summary>
		private void OnSendLivesPopupSendClicked(string[] selectedUserIds)
		{
			SendLives(selectedUserIds);
			CloseSendLivesPopup();
		}

		private void CloseSendLivesPopup()
		{
			SendOrRequestLivesPopup popup = popupService.GetPopup<SendOrRequestLivesPopup>("SendLivesPopup");
			popup.CloseEvent -= OnSendLivesCancelClicked;
			popup.SentEvent -= OnSendLivesPopupSendClicked;
			popupService.ClosePopup(popup);
		}

		/************************
		 * 
		 * CURRENCY STORE POPUP
		 * 
		 ************************/

		public void OpenCurrencyStorePopup()
		{
			// A missing or not-ready purchase service shows the purchase-failed popup instead of a
			// store. The STORE_LAYOUT_COHORT value "CONTROL" picks the expanding store, and any
			// other value picks the temporary store; each is handed the purchase service through a
			// static field.
			if(purchaseService == null || !purchaseService.isReady)
			{
				OpenPurchaseFailPopup();
				return;
			}

			if(GameConstants.strings["STORE_LAYOUT_COHORT"].Equals("CONTROL"))
			{
				ExpandingStorePopup.purchaseService = purchaseService;
				ExpandingStorePopup.Open();
			}
			else
			{
				TempCurrencyStorePopup.purchaseService = purchaseService;
				TempCurrencyStorePopup.Open();
			}
		}

		void OnCurrencyStorePopupCloseClicked()
		{
			CloseCurrencyStorePopup();
		}

		/// <summary>
		/// Each pack button does the same steps: lock the store popup, show the spinner, start the
		/// purchase for its product id with PurchaseResult as the callback, and log the attempt
		/// with that pack's configured coin amount.
		/// </summary>
		void OnCurrencyStorePopupButton1Clicked()
		{
			TempCurrencyStorePopup popup = popupService.GetPopup<TempCurrencyStorePopup>("CurrencyStorePopup");
			popup.interactable = false;

			if(connectingPopup)
			{
				connectingPopup.isOn = true;
			}

			purchaseService.Purchase("coinspack1", PurchaseResult);
			Sony.Analytics.SwrveNamedEvent("Bucks_Pack1_purchaseAttempt_map");
			Sony.Analytics.Store_Event(Sony.StoreType.COINS, Sony.StoreEffector.PURCHASE_ATTEMPT, "map", GameConstants.ints["COINPACK1_AMOUNT"], "coinspack1");
		}

		void OnCurrencyStorePopupButton2Clicked()
		{
			TempCurrencyStorePopup popup = popupService.GetPopup<TempCurrencyStorePopup>("CurrencyStorePopup");
			popup.interactable = false;

			if(connectingPopup)
			{
				connectingPopup.isOn = true;
			}

			purchaseService.Purchase("coinspack2", PurchaseResult);
			Sony.Analytics.SwrveNamedEvent("Bucks_Pack2_purchaseAttempt_map");
			Sony.Analytics.Store_Event(Sony.StoreType.COINS, Sony.StoreEffector.PURCHASE_ATTEMPT, "map", GameConstants.ints["COINPACK2_AMOUNT"], "coinspack2");
		}

		void OnCurrencyStorePopupButton3Clicked()
		{
			TempCurrencyStorePopup popup = popupService.GetPopup<TempCurrencyStorePopup>("CurrencyStorePopup");
			popup.interactable = false;

			if(connectingPopup)
			{
				connectingPopup.isOn = true;
			}

			purchaseService.Purchase("coinspack3", PurchaseResult);

			Sony.Analytics.SwrveNamedEvent("Bucks_Pack3_purchaseAttempt_map");
			Sony.Analytics.Store_Event(Sony.StoreType.COINS, Sony.StoreEffector.PURCHASE_ATTEMPT, "map", GameConstants.ints["COINPACK3_AMOUNT"], "coinspack3");
		}

		void OnCurrencyStorePopupButton4Clicked()
		{
			TempCurrencyStorePopup popup = popupService.GetPopup<TempCurrencyStorePopup>("CurrencyStorePopup");
			popup.interactable = false;

			if(connectingPopup)
			{
				connectingPopup.isOn = true;
			}

			purchaseService.Purchase("coinspack4", PurchaseResult);

			Sony.Analytics.SwrveNamedEvent("Bucks_Pack4_purchaseAttempt_map");
			Sony.Analytics.Store_Event(Sony.StoreType.COINS, Sony.StoreEffector.PURCHASE_ATTEMPT, "map", GameConstants.ints["COINPACK4_AMOUNT"], "coinspack4");
		}

		void OnCurrencyStorePopupButton5Clicked()
		{
			TempCurrencyStorePopup popup = popupService.GetPopup<TempCurrencyStorePopup>("CurrencyStorePopup");
			popup.interactable = false;

			if(connectingPopup)
			{
				connectingPopup.isOn = true;
			}

			purchaseService.Purchase("coinspack5", PurchaseResult);
			Sony.Analytics.SwrveNamedEvent("Bucks_Pack5_purchaseAttempt_map");
			Sony.Analytics.Store_Event(Sony.StoreType.COINS, Sony.StoreEffector.PURCHASE_ATTEMPT, "map", GameConstants.ints["COINPACK5_AMOUNT"], "coinspack5");
		}

        void OnCurrencyStorePopupButton6Clicked()
        {
            TempCurrencyStorePopup popup = popupService.GetPopup<TempCurrencyStorePopup>("CurrencyStorePopup");
            popup.interactable = false;

            if (connectingPopup)
            {
                connectingPopup.isOn = true;
            }

            purchaseService.Purchase("coinspack6", PurchaseResult);
            Sony.Analytics.SwrveNamedEvent("Bucks_Pack6_purchaseAttempt_map");
            Sony.Analytics.Store_Event(Sony.StoreType.COINS, Sony.StoreEffector.PURCHASE_ATTEMPT, "map", GameConstants.ints["COINPACK6_AMOUNT"], "coinspack6");
        }

		/// <summary>
		/// Maps the product id to its coin amount and analytics name; an unknown id keeps 0 coins
		/// and the fallback name.
		/// </summary>
		private void PurchaseResult(TransactionInfo transactionInfo)
		{
			int coinAmount = 0;
			string barName = "unknownProductID_purchase";
			if(transactionInfo.productId == "coinspack1")
			{
				coinAmount = GameConstants.ints["COINPACK1_AMOUNT"];
				barName = "Bucks_Pack1_purchase";
			}
			else if(transactionInfo.productId == "coinspack2")
			{
				coinAmount = GameConstants.ints["COINPACK2_AMOUNT"];
				barName = "Bucks_Pack2_purchase";
			}
			else if(transactionInfo.productId == "coinspack3")
			{
				coinAmount = GameConstants.ints["COINPACK3_AMOUNT"];
				barName = "Bucks_Pack3_purchase";
			}
			else if(transactionInfo.productId == "coinspack4")
			{
				coinAmount = GameConstants.ints["COINPACK4_AMOUNT"];
				barName = "Bucks_Pack4_purchase";
			}
			else if(transactionInfo.productId == "coinspack5")
			{
				coinAmount = GameConstants.ints["COINPACK5_AMOUNT"];
				barName = "Bucks_Pack5_purchase";
			}
            else if (transactionInfo.productId == "coinspack6")
            {
                coinAmount = GameConstants.ints["COINPACK6_AMOUNT"];
                barName = "Bucks_Pack6_purchase";
            }

			// The store popup is fetched before the switch so it can be unlocked after every
			// outcome.
			TempCurrencyStorePopup popup = popupService.GetPopup<TempCurrencyStorePopup>("CurrencyStorePopup");
			switch(transactionInfo.status)
			{
			// Coins are credited, any unresolved record for this transaction is resolved, and the
			// data is saved before any popup changes. The store is closed only if it is still
			// open, and then the success popup shows the amount.
			case TransactionStatus.Successful:
				Sony.Analytics.SwrveNamedEvent(barName + "Complete_map");
				Sony.Analytics.Store_Event(Sony.StoreType.COINS, Sony.StoreEffector.PURCHASE_COMPLETE, "map", coinAmount, transactionInfo.productId);
				saveService.playerData.PurchaseCoins(coinAmount, "IAP Purchase - " + transactionInfo.productId, CoinEffector.IAP);
				saveService.playerData.ResolveUnresolvedPurchase(transactionInfo);
				saveService.Save();

				if(popup.isOn)
				{
					CloseCurrencyStorePopup();
				}
				OpenPurchaseSuccessPopup(coinAmount);


				break;
			// A pending purchase is saved as unresolved, so a later Successful result for it can
			// resolve it through the branch above.
			case TransactionStatus.Initiated:
				saveService.playerData.AddUnresolvePurchase(transactionInfo);
				saveService.Save();
				CloseCurrencyStorePopup();
				OpenPurchaseInitiatedPopup();

				break;
			// A cancellation shows the same failure popup as an error, but logs it as a cancel
			// event.
			case TransactionStatus.Cancelled:
				CloseCurrencyStorePopup();
				OpenPurchaseFailPopup();
				Sony.Analytics.Store_Event(Sony.StoreType.COINS, Sony.StoreEffector.PURCHASE_CANCEL, "map", coinAmount, transactionInfo.productId);
				break;
			// Any other status counts as a failure.
			default:
				Sony.Analytics.SwrveNamedEvent(barName + "Failed_map");
				Sony.Analytics.Store_Event(Sony.StoreType.COINS, Sony.StoreEffector.PURCHASE_FAIL, "map", coinAmount, transactionInfo.productId);
				CloseCurrencyStorePopup();
				OpenPurchaseFailPopup();
				break;
			}

			// Whatever the status, the store popup is unlocked and the spinner hidden.
			popup.interactable = true;
			if(connectingPopup)
			{
				connectingPopup.isOn = false;
			}
		}

		/// <summary>
		/// Removes every pack handler; in C# removing a handler that was never added does nothing.
		/// It also logs that the store closed, with a zero amount and an empty product id.
		/// </summary>
		private void CloseCurrencyStorePopup()
		{
			TempCurrencyStorePopup popup = popupService.GetPopup<TempCurrencyStorePopup>("CurrencyStorePopup");
			popup.CloseEvent -= OnCurrencyStorePopupCloseClicked;
			popup.Button1ClickEvent -= OnCurrencyStorePopupButton1Clicked;
			popup.Button2ClickEvent -= OnCurrencyStorePopupButton2Clicked;
			popup.Button3ClickEvent -= OnCurrencyStorePopupButton3Clicked;
			popup.Button4ClickEvent -= OnCurrencyStorePopupButton4Clicked;
			popup.Button5ClickEvent -= OnCurrencyStorePopupButton5Clicked;
            popup.Button6ClickEvent -= OnCurrencyStorePopupButton6Clicked;

			popupService.ClosePopup(popup);

			Sony.Analytics.SwrveNamedEvent("Bucks_prompt_closed");
			Sony.Analytics.Store_Event(Sony.StoreType.COINS, Sony.StoreEffector.STORE_CLOSE, "map", 0, string.Empty);
		}

		public void OpenPurchaseSuccessPopup(int coinAmount)
		{
			// Shows the success popup as a coin reward with no booster attached.
			PurchaseSuccessfulPopup.Open(coinAmount, false, GenericRewardType.COINS, TrackedBoosterType.None);
		}

		/// <summary>
		/// The confirm-only popups below follow one pattern: confirm just removes the handler and
		/// closes the popup.
		/// </summary>
		protected void OpenPurchaseFailPopup()
		{
			BubbleShooter.ConfirmPopup popup = popupService.GetPopup<BubbleShooter.ConfirmPopup>("PurchaseFailPopup");
			popup.ConfirmEvent += OnPurchaseFailPopupConfirmClicked;
			popupService.OpenPopup(popup);
		}

		void OnPurchaseFailPopupConfirmClicked()
		{
			ClosePurchaseFailPopup();
		}

		private void ClosePurchaseFailPopup()
		{
			BubbleShooter.ConfirmPopup popup = popupService.GetPopup<BubbleShooter.ConfirmPopup>("PurchaseFailPopup");
			popup.ConfirmEvent -= OnPurchaseFailPopupConfirmClicked;
			popupService.ClosePopup(popup);
		}

		private void OpenPurchaseInitiatedPopup()
		{
			BubbleShooter.ConfirmPopup popup = popupService.GetPopup<BubbleShooter.ConfirmPopup>("PurchaseInitiatedPopup");
			popup.ConfirmEvent += OnPurchaseInitiatedPopupConfirmClicked;
			popupService.OpenPopup(popup);
		}

		void OnPurchaseInitiatedPopupConfirmClicked()
		{
			ClosePurchaseInitiatedPopup();
		}
		
		private void ClosePurchaseInitiatedPopup()
		{
			BubbleShooter.ConfirmPopup popup = popupService.GetPopup<BubbleShooter.ConfirmPopup>("PurchaseInitiatedPopup");
			popup.ConfirmEvent -= OnPurchaseInitiatedPopupConfirmClicked;
			popupService.ClosePopup(popup);
		}

		/************************
		 * 
		 * UNLIMITED HEARTS POPUP
		 *  
		 * **********************/

		public void OpenUnlimitedHeartsPopup()
		{
			// Confirm and cancel both just close this popup.
			BubbleShooter.ConfirmCancelPopup popup = popupService.GetPopup<BubbleShooter.ConfirmCancelPopup>("UnlimitedHeartsPopup");
			popup.ConfirmEvent += OnUnlimitedHeartsPopupConfirmClicked;
			popup.CancelEvent += OnUnlimitedHeartsPopupCancelClicked;
			popupService.OpenPopup(popup);
		}
		
		void OnUnlimitedHeartsPopupConfirmClicked()
		{
			CloseUnlimitedHeartsPopup();
		}
		
		void OnUnlimitedHeartsPopupCancelClicked()
		{
			CloseUnlimitedHeartsPopup();
		}
		
		private void CloseUnlimitedHeartsPopup()
		{
			BubbleShooter.ConfirmCancelPopup popup = popupService.GetPopup<BubbleShooter.ConfirmCancelPopup>("UnlimitedHeartsPopup");
			popup.ConfirmEvent -= OnUnlimitedHeartsPopupConfirmClicked;
			popup.CancelEvent -= OnUnlimitedHeartsPopupCancelClicked;
			popupService.ClosePopup(popup);
		}

		/************************
		 * 
		 * BUY HEARTS POPUP
		 * 
		 ************************/
		
		private void OpenBuyHeartsPopup()
		{
			// Passes the current life count and the seconds left until the next refill so the
			// popup can show them.
			BubbleShooter.BuyHeartsPopup popup = popupService.GetPopup<BubbleShooter.BuyHeartsPopup>("BuyHeartsPopup");
			popup.ConfirmEvent += OnBuyHeartsPopupConfirmClicked;
			popup.CancelEvent += OnBuyHeartsPopupCancelClicked;
			popup.OnAskFriendsButtonClicked += OnBuyHeartsAskFriendsClicked;
			popup.currentLives = saveService.playerData.life;
			popup.timeLeftOnHeart = heartTimer.timeLeftInSecs;
			popupService.OpenPopup(popup);
		}

		/// <summary>
		/// Spends HEART_COST coins and sets life straight to HEART_LIMIT, whatever the current
		/// count; for example, 2 lives become the full limit for the same price as 4. Without
		/// enough coins the currency store opens and this popup stays open.
		/// </summary>
		private void OnBuyHeartsPopupConfirmClicked()
		{
			int heartCost = GameConstants.ints["HEART_COST"];
			Sony.Analytics.Basic_Event("life_purchase_button");
			if(saveService.playerData.GetCoins() >= heartCost)
			{
				Sony.Analytics.Basic_Event("life_purchase_completed");
				saveService.playerData.SpendCoins(heartCost, "Buy Hearts", CoinEffector.BUY_LIVES);
				saveService.playerData.life = GameConstants.ints["HEART_LIMIT"];
				saveService.Save();
				CloseBuyHeartsPopup();
			}
			else
			{
				Sony.Analytics.Basic_Event("life_purchase_failed");
				OpenCurrencyStorePopup();
			}
		}

		private void OnBuyHeartsPopupCancelClicked()
		{
			CloseBuyHeartsPopup();
		}

		/// <summary>
		/// A logged-out user is sent to login and this popup closes; a logged-in user goes to the
		/// ask-friends flow while it stays open.
		/// </summary>
		private void OnBuyHeartsAskFriendsClicked()
		{
			Sony.Analytics.Basic_Event("life_askFriends_button");
			if(!socialService.isLoggedIn)
			{
				CloseBuyHeartsPopup();
				FacebookPopup.Open("mapAskFriendsForHeart");
			}
			else
			{
				PrepareAskFriendsPopup();
			}
		}
		
		/// <summary>
		/// Unlocks the buy-hearts popup, resets its ask button label and shows the
		/// connection-failed popup if the login failed.
		/// </summary>
		private void OnBuyHeartsPopupFacebookLoginResult(bool success)
		{
			BubbleShooter.BuyHeartsPopup popup = popupService.activePopup as BubbleShooter.BuyHeartsPopup;
			popup.interactable = true;
			popup.askFriendsButtonText.text = "ASK FRIENDS";

			if(success == true)
			{
				DebugLogger.Log("Login Successful");
			}
			else
			{
				DebugLogger.Log("Login Failed");
				OpenConnectionFailedPopup();
			}
		}
		
		/// <summary>
		/// Removes the handlers added in OpenBuyHeartsPopup before closing the popup.
		/// </summary>
		private void CloseBuyHeartsPopup()
		{
			BubbleShooter.BuyHeartsPopup popup = popupService.GetPopup<BubbleShooter.BuyHeartsPopup>("BuyHeartsPopup");
			popup.ConfirmEvent -= OnBuyHeartsPopupConfirmClicked;
			popup.CancelEvent -= OnBuyHeartsPopupCancelClicked;
			popup.OnAskFriendsButtonClicked -= OnBuyHeartsAskFriendsClicked;
			popupService.ClosePopup(popup);
		}

		/************************
		 * 
		 * INBOX POPUP
		 * 
		 ************************/
		
		private void PrepareOpenInboxPopup()
		{
			if(connectingPopup)
			{
				connectingPopup.isOn = true;
			}
			
			giftingService.SetUserId(socialService.userId);

			bool isGetGiftsDone = false;
			bool isGetGiftRequestsDone = false;

			Gift[] gifts = null;
			GiftRequest[] giftRequests = null;

			System.Action onFetchingDataDone = () =>
			{
				if(connectingPopup)
				{
					connectingPopup.isOn = false;
				}
				
				OpenInboxPopup(gifts, giftRequests);
			};

			System.Action<bool, Gift[]> onGetGiftsCompleteEvent = (isSuccessful, gs) =>
			{
				isGetGiftsDone = true;
				gifts = gs;

				if(isGetGiftsDone && isGetGiftRequestsDone)
				{
					onFetchingDataDone();
				}
			};

			System.Action<bool, GiftRequest[]> onGetGiftRequestsCompleteEvent = (isSuccessful, gs) =>
			{
				isGetGiftRequestsDone = true;
				giftRequests = gs;
				
				if(isGetGiftsDone && isGetGiftRequestsDone)
				{
					onFetchingDataDone();
				}
			};

			giftingService.GetGifts(onGetGiftsCompleteEvent);
			giftingService.GetGiftRequests(onGetGiftRequestsCompleteEvent);
		}
		
		/// <summary>
		/// The popup receives the social and gifting services so it can work with the messages
		/// itself; closing and accepting come back through the two handlers.
		/// </summary>
		private void OpenInboxPopup(Gift[] gifts, GiftRequest[] giftRequests)
		{
			InboxPopup popup = popupService.GetPopup<InboxPopup>("InboxPopup");

			popup.gifts = gifts;
			popup.giftRequests = giftRequests;

			popup.socialService = socialService;
			popup.GiftingService = giftingService;
			popup.CloseEvent += OnInboxCloseClicked;
			popup.AcceptEvent += OnInboxAcceptClicked;
			popupService.OpenPopup(popup);

			Sony.Analytics.Basic_Event("opened_inbox");
		}

		private void OnInboxCloseClicked()
		{
			CloseInboxPopup();
		}

		/// <summary>
		/// Applies the accepted messages before closing the popup.
		/// </summary>
		private void OnInboxAcceptClicked(Gift[] acceptedGifts, GiftRequest[] acceptedGiftRequests)
		{
			ProcessMessages(acceptedGifts, acceptedGiftRequests);
			CloseInboxPopup();
		}

		/// <summary>
		/// Each accepted gift adds one life until the limit is reached or unlimited lives are
		/// active. A gift is deleted only when it is applied, so with 3 lives, a limit of 5 and 4
		/// accepted gifts, two are applied and deleted and two are left.
		/// </summary>
		private void ProcessMessages(Gift[] acceptedGifts, GiftRequest[] acceptedGiftRequests)
		{
			int oldLife = saveService.playerData.life;

			for(int i = 0; i < acceptedGifts.Length; i++)
			{
				if(saveService.playerData.life >= GameConstants.ints["HEART_LIMIT"] || UnlimitedLivesChecker.Instance.HasUnlimitedLives)
				{
					break;
				}
				
				giftingService.DeleteGift(acceptedGifts[i].id, null);
				
				saveService.playerData.life += 1;
			}

			// Every accepted request is deleted, and its sender is collected to receive a life
			// through SendLives, which applies the per-friend cooldown.
			List<string> requestedUserIds = new List<string>();
			for(int i = 0; i < acceptedGiftRequests.Length; i++)
			{
				requestedUserIds.Add(acceptedGiftRequests[i].senderId);
				giftingService.DeleteGiftRequest(acceptedGiftRequests[i].id, null);
			}

			SendLives(requestedUserIds.ToArray());

			// Saves only when the life count changed.
			if(oldLife != saveService.playerData.life)
			{
				saveService.Save();
			}

			// Refreshes the badge at once, which also restarts the poll countdown.
			UpdateInboxUI();
		}

		/// <summary>
		/// Sends at most one life per friend every 24 hours; heartsSent holds the next time each
		/// friend may receive one. For example, a send at 10:00 stores 10:00 the next day, and a
		/// call at 18:00 skips that friend. A duplicate id in one call is skipped too, because the
		/// first copy has already stored a future time.
		/// </summary>
		public void SendLives(string[] userIds)
		{
			for(int i = 0; i < userIds.Length; i++)
			{
				bool shouldSend = false;
				if(!saveService.playerData.heartsSent.ContainsKey(userIds[i]))
				{
					shouldSend = true;
					saveService.playerData.heartsSent.Add(userIds[i], DateTimeOffset.Now.AddHours(24));
				}
				else if(saveService.playerData.heartsSent[userIds[i]] <= DateTimeOffset.Now)
				{
					shouldSend = true;
					saveService.playerData.heartsSent[userIds[i]] = DateTimeOffset.Now.AddHours(24);
				}
				
				if(shouldSend)
				{
					// Each actual send counts one heart toward missions, sends the gift and
					// notifies every notification id the friend has, naming the sender.
					MissionManager.Instance.ReportHeartsSent(1);
					
					giftingService.SendGift(userIds[i], null);
					
					List<string> swrveids = socialService.GetFriendData(userIds[i]).swrveids;
					if(swrveids != null && swrveids.Count > 0)
					{
						for (int j = 0; j < swrveids.Count; j++)
						{
							TransactionalNotifications.Send_HeartSent(swrveids[j], socialService.GetName(string.Empty));
						}
					}
				}
			}
		}
		
		private void CloseInboxPopup()
		{
			InboxPopup popup = popupService.GetPopup<InboxPopup>("InboxPopup");
			popup.CloseEvent -= OnInboxCloseClicked;
			popup.AcceptEvent -= OnInboxAcceptClicked;
			popupService.ClosePopup(popup);
		}

		/************************
		 * 
		 * ASK FRIENDS POPUP
		 * 
		 ************************/

		private void PrepareAskFriendsPopup()
		{
			if(connectingPopup)
			{
				connectingPopup.isOn = true;
			}
			
			giftingService.SetUserId(socialService.userId);
			
			System.Action<bool, GiftRequest[]> onGetGiftRequestsComplete = (isSuccessful, giftRequests) =>
			{
				if(connectingPopup)
				{
					connectingPopup.isOn = false;
				}
				
				if(isSuccessful)
				{
					List<string> sendableFriends = new List<string>(socialService.GetFriends());
					OpenAskFriendsPopup(sendableFriends.ToArray());
				}
				else
				{
					OpenAskFriendsPopup(null);
				}
			};
			
			giftingService.GetSentGiftRequests(onGetGiftRequestsComplete);
		}

		private void OpenAskFriendsPopup(string[] sendableFriends)
		{
			SendOrRequestLivesPopup popup = popupService.GetPopup<SendOrRequestLivesPopup>("AskForLivesPopup");
			popup.socialService = socialService;
			popup.friendIds = sendableFriends;
			popup.CloseEvent += OnAskFriendsCancelClicked;
			popup.SentEvent += OnAskFriendsSendClicked;
			popupService.OpenPopup(popup);
		}
		
		private void OnAskFriendsCancelClicked()
		{
			CloseAskFriendsPopup();
		}
		
		/// <summary>
		/// Sends a life request to each selected friend with no cooldown, notifies each of that
		/// friend's notification ids, then closes the popup.
		/// </summary>
		private void OnAskFriendsSendClicked(string[] selectedUserIds)
		{
			for(int i = 0; i < selectedUserIds.Length; i++)
			{
				string userId = selectedUserIds[i];
				giftingService.SendGiftRequest(userId, null);

				List<string> swrveids = socialService.GetFriendData(userId).swrveids;
				if(swrveids != null)
				{
					for (int j = 0; j < swrveids.Count; j++)
					{
						TransactionalNotifications.Send_HeartRequested(swrveids[j], socialService.GetName(string.Empty));
					}
				}
			}
			
			CloseAskFriendsPopup();
		}
		
		private void CloseAskFriendsPopup()
		{
			SendOrRequestLivesPopup popup = popupService.GetPopup<SendOrRequestLivesPopup>("AskForLivesPopup");
			popup.CloseEvent -= OnAskFriendsCancelClicked;
			popup.SentEvent -= OnAskFriendsSendClicked;
			popupService.ClosePopup(popup);
		}

		/************************
		 * 
		 * ABOUT POPUP
		 * 
		 ************************/

		private void OpenAboutPopup()
		{
			AboutPopup popup = popupService.GetPopup<AboutPopup>("AboutPopup");
			popup.CloseEvent += OnAboutPopupClosed;
			popup.PrivacyPolicyClickEvent += OnAboutPopupPrivacyPolicyClicked;
			popup.TermsOfServiceClickEvent += OnAboutPopupTermsOfServiceClicked;
			popup.SupportClickEvent += OnAboutPopupSupportClicked;
			popupService.OpenPopup(popup);
		}

		private void OnAboutPopupClosed()
		{
			CloseAboutPopup();
		}

		private void OnAboutPopupPrivacyPolicyClicked()
		{
			URLOpener.OpenURL("http://www.publisher.example/corp/privacy.html");
		}

		private void OnAboutPopupTermsOfServiceClicked()
		{
			URLOpener.OpenURL("http://www.publisher.example/corp/tos.html");
		}

		public void OnAboutPopupSupportClicked()
		{
			string subject = WWW.EscapeURL("Wheel of Fortune Puzzle Pop");
			subject = subject.Replace("+", "%20");

			string fbid = string.Empty;
			// The ID line shows the current user when logged in, the save service's active user
			// when a social id was saved earlier, or only "(Not Logged In)".
			if(socialService.isLoggedIn)
			{
				fbid = socialService.userId + " (Logged In)";
			}
			else if(!string.IsNullOrEmpty(saveService.playerData.facebookid))
			{
				fbid = BubbleShooter.BaseSaveService<PlayerData>.activeUser + " (Not Logged In)";
			}
			else
			{
				fbid = "(Not Logged In)";
			}

			// The body adds the device id, that ID line, device model, client version and OS so
			// support can identify the setup.
			string body = "Add any additional details of the issue here\n\nDevice ID: " + SystemInfo.deviceUniqueIdentifier
			+ "\nFacebook ID: " + fbid 
			+ "\nDevice Version: " + SystemInfo.deviceModel
			+ "\nClient Version: " + CurrentBundleVersion.version
			+ "\nOS: " + SystemInfo.operatingSystem;

			body = WWW.EscapeURL(body);
			body = body.Replace("+", "%20");

			string email = "support@publisher.example";
			string mailTo = "mailto:" + email + "?subject=" + subject + "&body=" + body;
			URLOpener.OpenURL(mailTo);
		}

		private void CloseAboutPopup()
		{
			AboutPopup popup = popupService.GetPopup<AboutPopup>("AboutPopup");
			popup.CloseEvent -= OnAboutPopupClosed;
			popup.PrivacyPolicyClickEvent -= OnAboutPopupPrivacyPolicyClicked;
			popup.TermsOfServiceClickEvent -= OnAboutPopupTermsOfServiceClicked;
			popup.SupportClickEvent -= OnAboutPopupSupportClicked;
			popupService.ClosePopup(popup);
		}

		/************************
		 * 
		 * CONNECTION FAILED POPUP
		 * 
		 ************************/

		private void OpenConnectionFailedPopup()
		{
			BubbleShooter.ConfirmPopup popup = popupService.GetPopup<BubbleShooter.ConfirmPopup>("ConnectionFailedPopup");
			popup.ConfirmEvent += OnConnectionFailedPopupConfirmClicked;
			popupService.OpenPopup(popup);
		}

		private void OnConnectionFailedPopupConfirmClicked()
		{
			CloseConnectionFailedPopup();
		}

		private void CloseConnectionFailedPopup()
		{
			BubbleShooter.ConfirmPopup popup = popupService.GetPopup<BubbleShooter.ConfirmPopup>("ConnectionFailedPopup");
			popup.ConfirmEvent -= OnConnectionFailedPopupConfirmClicked;
			popupService.ClosePopup(popup);
		}

		/************************
		 * 
		 * NO CONNECTION POPUP
		 * 
		 ************************/
		
		void OnNoConnectionEvent()
		{
			OpenNoConnectionPopup();
		}

		private void OpenNoConnectionPopup()
		{
			BubbleShooter.ConfirmPopup popup = popupService.GetPopup<BubbleShooter.ConfirmPopup>("NoConnectionPopup");
			popup.ConfirmEvent += OnNoConnectionPopupConfirmClicked;
			popupService.OpenPopup(popup);
		}
		
		private void OnNoConnectionPopupConfirmClicked()
		{
			CloseNoConnectionPopup();
		}
		
		private void CloseNoConnectionPopup()
		{
			BubbleShooter.ConfirmPopup popup = popupService.GetPopup<BubbleShooter.ConfirmPopup>("NoConnectionPopup");
			popup.ConfirmEvent -= OnNoConnectionPopupConfirmClicked;
			popupService.ClosePopup(popup);
		}
	}
}
