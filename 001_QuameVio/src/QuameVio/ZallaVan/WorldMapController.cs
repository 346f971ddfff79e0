/*
 * Drives the world map HUD and its queue of automatic popups, on top of the base map controller.
 * Init records map load timing. Initialize and Bind set up the collection, daily wheel and star
 * chest buttons. Update refreshes the wheel countdown once a second and runs UpdateLoop every
 * frame. UpdateLoop ends events that have run out, steps a priority chain that does one thing per
 * frame, and updates the collection dot. The chain pauses while a popup is active, the map is not
 * interactable, loading is shown, stars are flying or the event tab is open. Most popups get their
 * handlers when opened, and the matching close method detaches them before closing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using QuameVio.Minimap;
using QuameVio.Lannodex;
using QuameVio.Utilites;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.ZallaVan
{
	public class WorldMapController : MapController
	{

		[SerializeField]
		Button collectionButton;

		[SerializeField]
		GameObject collectionDisabled;

		[SerializeField]
		Button wheelSpinButton;

		[SerializeField]
		GameObject wheelSpinDisabled;

		[SerializeField]
		Text wheelSpinText;

		[SerializeField]
		GameObject collectionDot;

		[SerializeField]
		Text collectionDotText;

		/// <summary>
		/// Time.time after which Update next rewrites the wheel countdown; starting at 0 makes the
		/// first frame update it.
		/// </summary>
		float nextSecondTimerUpdate = 0f;

		[SerializeField]
		private BoosterDatabase m_boosterDatabase;

		[SerializeField]
		private Button m_debugRandomMultiGiftButton;

		[SerializeField]
		private Button m_debugThreeStarButton;

		[SerializeField]
		private MinimapMetaViewModel m_minimapMetaViewModel;

		[SerializeField]
		private StarChestHudIcon m_starCollectionIcon;

		[SerializeField]
		private Transform m_eventTabArrowPosition;

		[SerializeField]
		private ButtonEventController m_eventTabController;

		/// <summary>
		/// Clone of the collection button shown over the collection intro popup; created in
		/// OpenCollectionIntroPopup and destroyed in CloseCollectionIntroPopup.
		/// </summary>
		private Transform buttonTarget;
		/// <summary>
		/// Reward rolled when the treasure popup opens, kept so the chest-click handler can log its
		/// coin amount.
		/// </summary>
		private GenericRewardJSONList treasureChestReward;
		/// <summary>
		/// Set once a full pass of the priority chain finds nothing to do; while it is true and the
		/// minimap view model has nothing pending, the chain is skipped.
		/// </summary>
		private bool priorityPopupsDone = false;
		/// <summary>
		/// CHECKING lets the priority chain start CheckForMapIAMsCR, DISPLAYED (set by the
		/// coroutine) holds back lower-priority popups while it runs, and IDLE lets the chain move
		/// on.
		/// </summary>
		private Sony.IAMState iamCheckStatus = Sony.IAMState.CHECKING;
		private string iconString;
		/// <summary>
		/// World index picked in the collection popup; the chest-click handler uses it for the
		/// analytics item name (index 0 gives treasureBox1) and to collect that world's reward.
		/// </summary>
		private int collectWorldIndex;

		/// <summary>
		/// True only when an active event with an ID has a parsed end time earlier than the current
		/// server time; a missing end time is logged as an error and counts as not ended.
		/// </summary>
		private bool ShouldShowEventHasEndedPopup
		{
			get
			{
				MinimapEventData activeEvent = MinimapEventManager.Instance.GetActiveEvent();
				if (activeEvent == null || string.IsNullOrEmpty(activeEvent.ID))
				{
					return false;
				}

				DateTime? endTime = activeEvent.parsedEndTime;
				if (endTime.HasValue == false)
				{
					LogIt.Error(this, "activeEvent " + activeEvent.ID + " but no parsedEndTime.");
					return false;
				}

				var localTime = ServerTime.GetCurrentServerDateTime();
				bool result = endTime.HasValue && endTime < localTime;
				return result;
			}
		}

		private void Update()
		{
			// Throttles the countdown text to one refresh per second of game time, while
			// UpdateLoop still runs every frame.
			if (nextSecondTimerUpdate < Time.time)
			{
				nextSecondTimerUpdate = Time.time + 1.0f;
				wheelSpinText.text = DailyWheelPopup.TimeTillNextDaily();
			}

			UpdateLoop();
		}

		/// <summary>
		/// Marks three stars as about to be shown and adds three to the chest count; reachable from
		/// the editor context menu and the debug three-star button.
		/// </summary>
		[ContextMenu ("Test Stars")]
		public void TestStars()
		{
			saveService.playerData.starsAboutToBeShown = 3;
			saveService.playerData.currentStarCountForChest += 3;
		}

		/// <summary>
		/// Reports how long the map took to load once the base has run. The first running load
		/// timer among title, game and cruise map is used; only game map loads carry a level index,
		/// the configured levelIndex plus one, so a missing value (default -2) reports -1, the same
		/// as the other load types. Both debug buttons are then hidden.
		/// </summary>
		public override void Init(BubbleShooter.PopupService popupService, SaveService saveService, BubbleShooter.ISocialService socialService, IGiftingService giftingService, ZALLAVANPurchaseService purchaseService, HeartReplenishTimer heartTimer, WorldMap2 worldMap)
		{
			base.Init(popupService, saveService, socialService, giftingService, purchaseService, heartTimer, worldMap);

			// Log Load - TITLE_MAP, GAME_MAP, CRUISE_MAP
			System.Nullable<Sony.LoadType> loadEvent = null;
			int levelIndex = -1;
			if (PerformanceCounter.IsTrackingLoadTime(Sony.LoadType.TITLE_MAP.ToString()))
			{
				loadEvent = Sony.LoadType.TITLE_MAP;
			} else if (PerformanceCounter.IsTrackingLoadTime(Sony.LoadType.GAME_MAP.ToString()))
			{
				loadEvent = Sony.LoadType.GAME_MAP;
				levelIndex = BubbleShooter.BaseGameInitializer.GetLevelConfiguration<int>("levelIndex",-2) + 1;
			} else if (PerformanceCounter.IsTrackingLoadTime(Sony.LoadType.CRUISE_MAP.ToString()))
			{
				loadEvent = Sony.LoadType.CRUISE_MAP;
			}

			if (loadEvent != null)
			{
				var result = PerformanceCounter.FinishTrackingLoadTime(loadEvent.Value.ToString());
				Sony.Analytics.Load_Track(loadEvent.Value, result.elapsedTime, levelIndex);
			}

			if(m_debugRandomMultiGiftButton)
			{
				m_debugRandomMultiGiftButton.gameObject.SetActive(false);
			}

			if (m_debugThreeStarButton)
			{
				m_debugThreeStarButton.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Sets HUD visibility from progress. The collection button is hidden outright when
		/// treasure levels are turned off, shown from highest completed index 8, and otherwise
		/// swapped for its disabled placeholder; the wheel button follows the same pattern from
		/// index 2.
		/// </summary>
		protected override void Initialize()
		{
			base.Initialize();
			if (GameConstants.ints["TURN_OFF_TREASURE_LEVELS"] > 0)
			{
				collectionButton.gameObject.SetActive(false);
				collectionDisabled.SetActive(false);
			}
			else if (saveService.playerData.highestLevelCompletedIndex >= 8)
			{
				collectionButton.gameObject.SetActive(true);
				collectionDisabled.SetActive(false);
			}
			else
			{
				collectionButton.gameObject.SetActive(false);
				collectionDisabled.SetActive(true);
			}

			if (saveService.playerData.highestLevelCompletedIndex >= 2)
			{
				wheelSpinButton.gameObject.SetActive(true);
				wheelSpinDisabled.SetActive(false);
			}
			else
			{
				wheelSpinButton.gameObject.SetActive(false);
				wheelSpinDisabled.SetActive(true);
			}
			
			// The star chest icon needs the enable flag and an index of at least one below
			// STARCHEST_UNLOCK_LEVEL; with an unlock level of 10 it appears once the index reaches
			// 9.
			if (m_starCollectionIcon != null)
			{
				if (saveService.playerData.highestLevelCompletedIndex >= GameConstants.ints["STARCHEST_UNLOCK_LEVEL"] - 1
				    && GameConstants.ints["STARCHEST_ENABLED_BOOL"] > 0)
				{
					m_starCollectionIcon.gameObject.SetActive(true);
				}
				else
				{
					m_starCollectionIcon.gameObject.SetActive(false);
				}
			}
			
		}

		/// <summary>
		/// Listeners added here are removed in Unbind, which checks each button first in case it is
		/// missing or destroyed.
		/// </summary>
		protected override void Bind()
		{
			base.Bind();
			collectionButton.onClick.AddListener(OnCollectionClicked);
			wheelSpinButton.onClick.AddListener(OpenDailyGiftWheelPopup);

			if(m_debugRandomMultiGiftButton)
			{
				m_debugRandomMultiGiftButton.onClick.AddListener(DebugRandomMultiGiftClicked);
			}

			if(m_debugThreeStarButton)
			{
				m_debugThreeStarButton.onClick.AddListener(TestStars);
			}
		}

		protected override void Unbind()
		{
			if (collectionButton != null)
				collectionButton.onClick.RemoveListener(OnCollectionClicked);

			if (wheelSpinButton)
				wheelSpinButton.onClick.RemoveListener(OpenDailyGiftWheelPopup);
			
			if(m_debugRandomMultiGiftButton)
			{
				m_debugRandomMultiGiftButton.onClick.RemoveListener(DebugRandomMultiGiftClicked);
			}

			base.Unbind();
		}

        /// <summary>
        /// Opens the star chest FTUE popup with its arrow on the star chest icon; its close handler
        /// then opens the star chest info popup.
        /// </summary>
        private void OpenStarChestFTUEPopup()
        {
	        CloseWithPointerPopup popup = popupService.GetPopup<CloseWithPointerPopup>("StarChestFTUE");
	        popup.CloseEvent += CloseStarChestFTUEPopup;
	        popup.PlaceArrow(m_starCollectionIcon.arrowPlacement);
	        popupService.OpenPopup(popup);
        }

        /// <summary>
        /// Detaches itself before closing so a later open does not add a second handler, then hands
        /// off to the star chest info popup.
        /// </summary>
        private void CloseStarChestFTUEPopup()
        {
	        var popup = popupService.GetPopup<BubbleShooter.ClosePopup>("StarChestFTUE");
	        popup.CloseEvent -= CloseStarChestFTUEPopup;
	        popupService.ClosePopup(popup);

	        m_starCollectionIcon.OpenStarChestInfoPopup();
        }
        
        /// <summary>
        /// Turns on the popup's below-arrow placement and points the arrow at the event tab; the
        /// close handler turns the placement off again.
        /// </summary>
        private void OpenEventTabFTUEPopup()
        {
	        var popup = popupService.GetPopup<CloseWithPointerPopup>("EventTabFTUE");
	        popup.CloseEvent += CloseEventTabFTUEPopup;
					
	        popup.GetBelowArrowPlacement.gameObject.SetActive(true);
	        popup.PlaceArrow(m_eventTabArrowPosition);

	        popupService.OpenPopup(popup);
        }

        /// <summary>
        /// Closes the event tab FTUE popup and then opens the event tab itself.
        /// </summary>
        private void CloseEventTabFTUEPopup()
        {
	        CloseWithPointerPopup popup = popupService.GetPopup<CloseWithPointerPopup>("EventTabFTUE");
	        popup.GetBelowArrowPlacement.gameObject.SetActive(false);
	        popup.CloseEvent -= CloseEventTabFTUEPopup;
	        popupService.ClosePopup(popup);

	        m_eventTabController.ExternalOpen();
        }

		protected override void OnSocialServiceLoginResult(bool success)
		{
            // On a successful login the map's last completed level is set before the base handler
            // runs.
            if (success)
            {
                worldMap.SetLastCompletedLevel();
            }
    
            base.OnSocialServiceLoginResult(success);
		}

		/// <summary>
		/// Once the base reset is done, shows the collection button whenever the player holds any
		/// valid treasure, even if Initialize hid it.
		/// </summary>
		protected override void ResetMap() 
		{
			base.ResetMap ();

			string[] treasureList = treasureItemDatabase.RemoveInvalidTreasures (saveService.playerData.GetTreasures ());
			if (collectionButton != null && treasureList.Length > 0)
			{
				collectionButton.gameObject.SetActive(true);
			}
		}

		/// <summary>
		/// Requests up to three IAMs in order: low coins, level complete, then world map. Each
		/// request clears doContinue and the coroutine yields every frame until the dismissal
		/// callback sets it again; if the callback reports the IAM was shown, the status becomes
		/// IDLE and the rest are skipped. Setting DISPLAYED first keeps the priority chain from
		/// starting this coroutine again while it runs.
		/// </summary>
		IEnumerator CheckForMapIAMsCR()
		{
			iamCheckStatus = Sony.IAMState.DISPLAYED;
			bool doContinue = true;
			bool doBreak = false;

			Action<bool> onIamDismissed = (wasShown) =>
			{
				if (wasShown)
				{
					iamCheckStatus = Sony.IAMState.IDLE;
					doBreak = true;
				}

				doContinue = true;
			};

			/*---------Low Coin IAM---------*/
			if (saveService.playerData.GetCoins() <= GameConstants.ints["LOW_COIN_THRESHOLD"])
			{
				// Done once-per-day.
				if (PlayerPrefs.GetInt("LAST_LOW_COIN_DAY", -1) != System.DateTime.Today.Day)
				{
					// Stores today's day of the month under LAST_LOW_COIN_DAY before requesting,
					// so while coins stay at or below the threshold this IAM is asked for at most
					// once on a given day.
					doContinue = false;
					PlayerPrefs.SetInt("LAST_LOW_COIN_DAY", System.DateTime.Today.Day);
					Sony.IAM.Request("iam.lowCoins", null, onIamDismissed);
				}
			}

			while (doContinue == false) yield return null;
			if (doBreak) yield break;

			/*---------Level Complete IAM---------*/
			if (worldMap.IsUnlockSequenceNeeded())
			{
				// Only requested while the map still has a level unlock sequence to play.
				doContinue = false;
				Sony.IAM.Request("iam.levelComplete", null, onIamDismissed);
			}

			while (doContinue == false) yield return null;
			if (doBreak) yield break;

			/*---------World Map IAM---------*/
			{
				// The world map IAM is requested every time no earlier IAM was shown.
				Sony.IAM.Request("iam.worldMap", null, onIamDismissed);

				doContinue = false;
			}

			while (doContinue == false) yield return null;
			if (doBreak) yield break;

			// Reached only when no IAM was shown; IDLE lets the priority chain go on to the
			// treasure and booster popups.
			iamCheckStatus = Sony.IAMState.IDLE;
		}
		
		/// <summary>
		/// Whether a mission reward popup may open now: map interactable, no active popup, no
		/// loading screen and no stars in flight. Unlike CanShowPopup it ignores whether the event
		/// tab is open.
		/// </summary>
		public bool CanShowMissionRewardPopup
		{
			get
			{
				if (mapCanvasGroup.interactable && popupService.activePopup == null && !BubbleShooter.LoadingScreen.isLoading
				    && m_starCollectionIcon.flyingStars == 0)
				{
					return true;
				}

				return false;
			}
		}

		/// <summary>
		/// Gate for the priority chain; the same checks as CanShowMissionRewardPopup plus the event
		/// tab being closed.
		/// </summary>
		private bool CanShowPopup
		{
			get
			{
				if (mapCanvasGroup.interactable && popupService.activePopup == null && !BubbleShooter.LoadingScreen.isLoading
				    && m_starCollectionIcon.flyingStars == 0 && !m_eventTabController.IsOpen)
				{
					return true;
				}

				return false;
			}
		}

		/// <summary>
		/// Per-frame work after the base loop: ends expired events, steps the popup priority chain,
		/// then refreshes the collection dot.
		/// </summary>
		protected override void UpdateLoop()
		{
			base.UpdateLoop();
			UpdateCruiseShip();
			UpdateWeeklyChallenge();

			var activeEvent = MinimapEventManager.Instance.GetActiveEvent();

			// An ended event is logged as failed and completed here, each frame it is still
			// active, unless its reward or ended popup is due (that popup completes it).
			if (activeEvent != null && ShouldShowEventHasEndedPopup && !m_minimapMetaViewModel.ShouldShowFtueOrPopup)
			{
				Sony.Analytics.CruiseShip_Event(Sony.CruiseShipEffector.FAILED, activeEvent.ID,
					saveService.playerData.MinimapLevelNumberCompleted); // Log Event
				LannodexMinimapEventService.Instance.CompleteEvent(activeEvent.ID);
			}

			IsShowingPrioritizedPopups();

			// The dot counts valid treasures the player has not yet seen in the collection: with 5
			// valid and 3 known it shows 2; OnCollectionClicked raises the known count and hides
			// it.
			string[] treasureList = treasureItemDatabase.RemoveInvalidTreasures(saveService.playerData.GetTreasures());
			if (treasureList.Length > saveService.playerData.playerPrefs.knownTreasures)
			{
				collectionDot.SetActive(true);
				collectionDotText.text = (treasureList.Length - saveService.playerData.playerPrefs.knownTreasures).ToString();
			}
			else
			{
				collectionDot.SetActive(false);
			}
		}

		/// <summary>
		/// Takes one step of the priority chain: the first branch whose condition holds runs, and
		/// lower branches wait for a later frame. It returns true when blocked by CanShowPopup or
		/// after a step, and false only when the chain was already done and the minimap view model
		/// has nothing pending; UpdateLoop ignores the result. One-time branches set their seen
		/// flag as they run so the next pass moves past them.
		/// </summary>
		private bool IsShowingPrioritizedPopups()
		{
			if (!CanShowPopup)
				return true;

			if (priorityPopupsDone && !m_minimapMetaViewModel.ShouldShowFtueOrPopup)
				return false; // return false so that we don't have to do this loop twice per frame

			string[] treasureList = treasureItemDatabase.RemoveInvalidTreasures(saveService.playerData.GetTreasures());

			if (!saveService.playerData.hasSeenFTUEForStarChest && saveService.playerData.highestLevelCompletedIndex >= (GameConstants.ints["STARCHEST_UNLOCK_LEVEL"] - 1)
			    && GameConstants.ints["STARCHEST_ENABLED_BOOL"] > 0)
			{
				OpenStarChestFTUEPopup();
				saveService.playerData.hasSeenFTUEForStarChest = true;
			}
			else if (m_starCollectionIcon.ShouldFlyStars())
			{
				m_starCollectionIcon.FlyStars(worldMap.GetLastSelectedLevelNode());
			}
			else if (m_starCollectionIcon.ShouldOpenChest())
			{
				m_starCollectionIcon.OpenStarChestRewardPopup();
			}
			else if (!saveService.playerData.hasSeenFTUEForEventTab && MissionManager.Instance.IsUnlocked)
			{
				OpenEventTabFTUEPopup();
				saveService.playerData.hasSeenFTUEForEventTab = true;
				// Showing the event tab FTUE also resets missions to their defaults.
				MissionManager.Instance.SetMissionsToDefault();
			}
			else if (Sony.Notifications.IsNotificationWaiting) 
			{
				Sony.Notifications.ProcessNotification(null);
			}
			else if (iamCheckStatus != Sony.IAMState.IDLE)
			{
				// While the IAM coroutine runs (DISPLAYED) this branch does nothing yet still
				// blocks every lower branch; only CHECKING starts the coroutine.
				if (iamCheckStatus == Sony.IAMState.CHECKING)
				{
					StartCoroutine(CheckForMapIAMsCR());
				}
			} else if (!saveService.playerData.hasShownCollectedTreasurePopup && treasureList.Length > 0) {
				OpenCollectionIntroPopup();
				saveService.playerData.hasShownCollectedTreasurePopup = true;
				saveService.Save();
			} else if (!saveService.playerData.hasShownMegaSpinPopup && saveService.playerData.highestLevelCompletedIndex >= 5) {
				// Booster FTUE popups come at highest completed index 5, 10 and 13, each opening
				// the gift popup with content 0, 1 or 2 and granting 4 of the matching booster
				// before saving.
				OpenBoosterFTUEPopup(0);
				saveService.playerData.hasShownMegaSpinPopup = true;
				saveService.playerData.ModifyTrackedBoosterQuantity(TrackedBoosterType.Ingame_MegaSpin, 4);
				saveService.Save();
			} else if (!saveService.playerData.hasShownVowelPopup && saveService.playerData.highestLevelCompletedIndex >= 10) {
				OpenBoosterFTUEPopup(1);
				saveService.playerData.hasShownVowelPopup = true;
				saveService.playerData.ModifyTrackedBoosterQuantity(TrackedBoosterType.Ingame_Vowel, 4);
				saveService.Save();
			} else if (!saveService.playerData.hasShownSolvePopup && saveService.playerData.highestLevelCompletedIndex >= 13) {
				OpenBoosterFTUEPopup(2);
				saveService.playerData.hasShownSolvePopup = true;
				saveService.playerData.ModifyTrackedBoosterQuantity(TrackedBoosterType.Ingame_Solve, 4);
				saveService.Save();
				// always the same so doesn't have to happen first (but still matters)
			} else if (worldMap.IsWorldUnlockSequenceNeeded()) {
				// A whole-world unlock sequence is played before any single-level unlock sequence.
				worldMap.DoWorldUnlockSequence();
				// always the same so doesn't have to happen first (but still matters)
			} else if (worldMap.IsUnlockSequenceNeeded()) {
				worldMap.DoUnlockingSequence();
			} else if(saveService.playerData.unlockedDaily && saveService.playerData.nextDailySpin < ServerTime.GetNetworkTimeOffset() && !saveService.playerData.hasSeenDailySpin) {
				// remember that we've already seen this
				saveService.playerData.hasSeenDailySpin = true;
				// Runs when the daily is unlocked and nextDailySpin is earlier than the network
				// time offset; hasSeenDailySpin is set just before, so this branch is not taken
				// again until that flag is cleared.
				OpenDailyGiftWheelPopup();
			} else if (m_minimapMetaViewModel.ShouldShowFtueOrPopup) {
				// The minimap view model's FTUE or popup comes last; when it has nothing pending
				// the chain marks itself done.
				m_minimapMetaViewModel.DoFtueOrPopup();
			} else {
				// we can do some minimal extra performance by not re-checking above once we've confirmed that we're done, but I don't expect it to be costly
				priorityPopupsDone = true;
			}

			return true;
		}

		private void UpdateCruiseShip()
		{
		}

		private void UpdateWeeklyChallenge()
		{
		}

		private void GoToCruiseMap()
		{
		}

		public void OnCruiseShipButtonClicked()
		{
			Sony.Analytics.SwrveNamedEvent("CruiseShip_button");
			Sony.Analytics.Basic_Event("cruiseShip_button"); // Log Event
			GoToCruiseMap();
		}
    
		/// <summary>
		/// Opens the collection and saves the current count of valid treasures as known, which
		/// clears the collection dot.
		/// </summary>
		void OnCollectionClicked() {
			LogIt.Tom ("Clicked COllection");
			OpenCollectionPopup();

			string[] treasureList = treasureItemDatabase.RemoveInvalidTreasures(saveService.playerData.GetTreasures());
			saveService.playerData.playerPrefs.knownTreasures = treasureList.Length;
			saveService.Save();
			collectionDot.SetActive (false);
		}
		
		/// <summary>
		/// On first use, stacks the daily spin tutorial and marks it seen; the wheel popup opens
		/// either way.
		/// </summary>
		public void OpenDailyGiftWheelPopup() 
		{
            if (saveService.playerData.hasSeenFTUEForDaily == false)
            {
                saveService.playerData.hasSeenFTUEForDaily = true;
                BubbleShooter.ConfirmPopup popup = popupService.GetPopup<BubbleShooter.ConfirmPopup>("DailySpinTutorialPopup");
                popup.ConfirmEvent += CloseFTUEDailyGiftWheelPopup;
                popupService.StackPopup(popup);
            }

				DailyWheelPopup popup2 = popupService.GetPopup<DailyWheelPopup>("DailyGiftWheelPopup");
				popup2.Open(false);
		}

		/// <summary>
		/// Same first-use tutorial as OpenDailyGiftWheelPopup, but opens the wheel with true and
		/// then tells it a free golden spin was redeemed.
		/// </summary>
		public void OpenFreeGoldenSpin()
		{
			if (saveService.playerData.hasSeenFTUEForDaily == false)
			{
				saveService.playerData.hasSeenFTUEForDaily = true;
				BubbleShooter.ConfirmPopup popup = popupService.GetPopup<BubbleShooter.ConfirmPopup>("DailySpinTutorialPopup");
				popup.ConfirmEvent += CloseFTUEDailyGiftWheelPopup;
				popupService.StackPopup(popup);
			}

			DailyWheelPopup popup2 = popupService.GetPopup<DailyWheelPopup>("DailyGiftWheelPopup");
			popup2.Open(true);
			popup2.OnFreeGoldenSpinRedeemed();
		}

		private void CloseFTUEDailyGiftWheelPopup()
		{
			BubbleShooter.ConfirmPopup popup = popupService.GetPopup<BubbleShooter.ConfirmPopup>("DailySpinTutorialPopup");
			popup.ConfirmEvent -= CloseFTUEDailyGiftWheelPopup;
			popupService.ClosePopup(popup);
		}

		/// <summary>
		/// Both handlers attached here are removed by CloseCollectionPopup when the confirm button
		/// fires.
		/// </summary>
		public void OpenCollectionPopup() {
			BubbleShooter.CollectionPopup popup = popupService.GetPopup<BubbleShooter.CollectionPopup>("CollectionPopup");
			popup.itemDatabase = treasureItemDatabase;
			popup.ConfirmEvent += OnCollectionPopupConfirmClicked;
			popup.CollectClickEvent += OnCollectionPopupCollectlicked;
			popupService.OpenPopup(popup);

			Sony.Analytics.Basic_Event("treasureHunt_collectionOpened"); // Log Event
		}

		void OnCollectionPopupConfirmClicked() {
			CloseCollectionPopup();
		}

		/// <summary>
		/// Keeps the chosen world for the chest-click handler, then waits 0.1 seconds of scaled
		/// game time before opening the treasure popup.
		/// </summary>
		void OnCollectionPopupCollectlicked(int worldIndex) {
			collectWorldIndex = worldIndex;
			StartCoroutine(WaitThenOpenChest());
		}

		IEnumerator WaitThenOpenChest() {
			yield return new WaitForSeconds(0.1f);
			OpenTreasurePopup();
		}

		void CloseCollectionPopup() {
			BubbleShooter.CollectionPopup popup = popupService.GetPopup<BubbleShooter.CollectionPopup>("CollectionPopup");
			popup.ConfirmEvent -= OnCollectionPopupConfirmClicked;
			popup.CollectClickEvent -= OnCollectionPopupCollectlicked;
			popupService.ClosePopup(popup);
			Sony.Analytics.Basic_Event("treasureHunt_collectionClosed"); // Log Event
		}

		/// <summary>
		/// Rolls the full-set treasure reward from the customizable config and grants it as the
		/// popup opens, before the chest is clicked; the roll is kept for analytics.
		/// </summary>
		void OpenTreasurePopup() {
			RewardChestPopup popup = popupService.GetPopup<RewardChestPopup>("RewardPopup");
			popup.ConfirmEvent += OnTreasurePopupConfirmClicked;
			popup.ChestClickedEvent += OnTreasurePopupChestClicked;

			// roll dice coins and power-ups
			treasureChestReward = GenericRewardJSONList.PerformRandomRoll(
				GameConstants.customizedRewards["TREASURE_CHEST_FULL_SET_REWARD_CUSTOMIZABLE"], true);
			popup.prizeLabel = treasureChestReward.coins.ToString();

			popup.SetAdditionalNonCoinRewards(treasureChestReward);
			GenericRewardManager.GivePlayerRewards(treasureChestReward);

			popupService.OpenPopup(popup);
		}

		void OnTreasurePopupConfirmClicked() {
			CloseTreasurePopup();
		}

		/// <summary>
		/// Logs the finished box with the seconds since the stored treasure timestamp (at least 1;
		/// with no stored timestamp it defaults to now and reports 1), the stored level number and
		/// the rolled coins, then collects that world's reward and saves.
		/// </summary>
		void OnTreasurePopupChestClicked() {
			DateTime start = Convert.ToDateTime (PlayerPrefs.GetString (Sony.Analytics.TREASURE_PREF_TIMESTAMP, DateTime.UtcNow.ToString()));
			DateTime now = DateTime.UtcNow;
			int gameTime = (int)(now-start).TotalSeconds;
			if(gameTime < 1) gameTime = 1;
			int levelNumber = PlayerPrefs.GetInt (Sony.Analytics.TREASURE_PREF_LEVELNUM, 0);
			var props = new Dictionary<string, object> 
			{
				{ "itemName", "treasureBox" + (collectWorldIndex + 1)},
				{ "itemAmount", levelNumber},
				{ "amount", gameTime},
				{ "virtualCurrencyAmount", treasureChestReward.coins}
			};
			Sony.Analytics.Custom_Event("treasureBoxCompleted", props); // Log Event
			saveService.playerData.CollectTreasureReward (collectWorldIndex);
			saveService.Save ();
		}

		void CloseTreasurePopup() {
			RewardChestPopup popup = popupService.GetPopup<RewardChestPopup>("RewardPopup");
			popup.ConfirmEvent -= OnTreasurePopupConfirmClicked;
			popup.ChestClickedEvent -= OnTreasurePopupChestClicked;
			popupService.ClosePopup(popup);
		}

		void OpenBoosterFTUEPopup(int typeIndex) {

			BoosterFTUEGiftPopup popup = popupService.GetPopup<BoosterFTUEGiftPopup>("BoosterFTUEGiftPopup");
			popup.ConfirmEvent += CloseBoosterFTUEPopup;
			popup.SwitchContents(typeIndex);
			popupService.OpenPopup (popup);
		}

		void CloseBoosterFTUEPopup() {
			BubbleShooter.ConfirmPopup popup = popupService.GetPopup<BubbleShooter.ConfirmPopup>("BoosterFTUEGiftPopup");
			popup.ConfirmEvent -= CloseBoosterFTUEPopup;
			popupService.ClosePopup(popup);
		}

		/// <summary>
		/// Opens the collection intro and puts a clone of the collection button on the popup attach
		/// point at the real button's position, so it can be pressed above the popup; pressing it
		/// closes the intro and opens the collection. The popup's arrow points at the same
		/// position.
		/// </summary>
		void OpenCollectionIntroPopup() {
			BubbleShooter.CollectionFTUEPopup popup = popupService.GetPopup<BubbleShooter.CollectionFTUEPopup>("CollectionFTUE");
			popupService.OpenPopup(popup);

			// create button copy
			buttonTarget = Instantiate(collectionButton.transform);
			buttonTarget.SetParent(popupService.attachPoint);
			buttonTarget.position = collectionButton.transform.position;
			buttonTarget.localScale = Vector3.one;

			// make sure pressing it takes you places
			buttonTarget.GetComponent<Button>().onClick.AddListener(CloseCollectionIntroPopup);

			// set arrow pos
			popup.SetArrowPosition(popupService.attachPoint, collectionButton.transform.position);
		}

		/// <summary>
		/// Destroys the clone held in buttonTarget, closes the intro, then opens the collection
		/// popup as the next step.
		/// </summary>
		void CloseCollectionIntroPopup() {
			Destroy(buttonTarget.gameObject); // button copy
			BubbleShooter.CollectionFTUEPopup popup = popupService.GetPopup<BubbleShooter.CollectionFTUEPopup>("CollectionFTUE");
			popupService.ClosePopup(popup);

			OpenCollectionPopup();
		}

		public BoosterDatabase GetBoosterDB()
		{
			return m_boosterDatabase;
		}

		/// <summary>
		/// Shows the given rewards; the confirm handler detaches itself and closes the popup.
		/// </summary>
		public void OpenMultiRewardPopup(GenericRewardGiftInfo[] rewardList) {
			MultiRewardPopup popup = popupService.GetPopup<MultiRewardPopup>("MultiRewardPopup");
			popup.ConfirmEvent += OnMultiRewardPopupConfirmClick;

			popup.Init(rewardList);

			popupService.OpenPopup(popup);
		}

		void OnMultiRewardPopupConfirmClick() {
			CloseMultiRewardPopup();
		}

		void CloseMultiRewardPopup() {
			MultiRewardPopup popup = popupService.GetPopup<MultiRewardPopup>("MultiRewardPopup");
			popup.ConfirmEvent -= OnMultiRewardPopupConfirmClick;
			popupService.ClosePopup(popup);
		}

		public void OnFacebookConnectDeeplinkClicked() {
			socialService.Login("DeepLinkPopup", null, false);
		}

		void OpenFreeCoinsPopup(int amount)
		{
			Sony.Analytics.Tutorial_Event(TutorialNames.freeCoins);
			PurchaseSuccessfulPopup popup = popupService.GetPopup<PurchaseSuccessfulPopup>("FreeCoinsPopup");
			popup.ConfirmEvent += OnFreeCoinsPopupConfirmClicked;
			Debug.LogError(amount);
			popup.prizeLabel = amount.ToString();
			popupService.OpenPopup(popup);
		}

		void OnFreeCoinsPopupConfirmClicked()
		{
			CloseFreeCoinsPopup();
		}

		void CloseFreeCoinsPopup()
		{
			PurchaseSuccessfulPopup popup = popupService.GetPopup<PurchaseSuccessfulPopup>("FreeCoinsPopup");
			popup.ConfirmEvent -= OnFreeCoinsPopupConfirmClicked;
			popupService.ClosePopup(popup);
		}

		/// <summary>
		/// Grants the reward as the popup opens; clicking the chest only saves, and confirming
		/// detaches both handlers and closes it.
		/// </summary>
		public void OpenMissionRewardPopup(GenericRewardJSONList reward)
		{
			RewardChestPopup popup = popupService.GetPopup<RewardChestPopup>("RewardPopup");
			popup.ConfirmEvent += OnMissionRewardPopupConfirmClick;
			popup.ChestClickedEvent += OnMissionRewardPopupChestClicked;

			popup.prizeLabel = reward.coins.ToString();
			popup.SetAdditionalNonCoinRewards(reward);
			GenericRewardManager.GivePlayerRewards(reward);

			popupService.OpenPopup (popup);
		}

		void OnMissionRewardPopupConfirmClick()
		{
			CloseMissionRewardPopup();
		}

		void OnMissionRewardPopupChestClicked()
		{
			saveService.Save();
		}

		void CloseMissionRewardPopup()
		{
			RewardChestPopup popup = popupService.GetPopup<RewardChestPopup>("RewardPopup");
			popup.ConfirmEvent -= OnMissionRewardPopupConfirmClick;
			popup.ChestClickedEvent -= OnMissionRewardPopupChestClicked;
			popupService.ClosePopup(popup);
		}

        /// <summary>
        /// Logs the attempt, then starts the purchase with a completion callback. On success the
        /// coins are added and saved; exactly one reward with a positive coin amount shows the
        /// purchase success popup, anything else shows all rewards in the multi-reward popup, so
        /// rewards must not be null. Initiated is ignored, Cancelled is only logged, and any other
        /// status is logged as failed with a failure popup. With the default coinAmount of 0,
        /// success always takes the multi-reward path.
        /// </summary>
        public void OnImpulsePurchaseClicked(string skuSuffix, GenericRewardGiftInfo[] rewards, int coinAmount = 0)
        {
            Sony.Analytics.SwrveNamedEvent("impulse_" + skuSuffix + "_purchaseAttempt_map");
            Sony.Analytics.Store_Event(Sony.StoreType.COINS, Sony.StoreEffector.PURCHASE_ATTEMPT, Sony.PurchaseType.MAP, coinAmount, skuSuffix);
			Action<TransactionInfo> onComplete = delegate (TransactionInfo transactionInfo)
			{
				switch (transactionInfo.status)
				{
				case TransactionStatus.Successful:
					Sony.Analytics.SwrveNamedEvent("impulse_" + skuSuffix + "_purchaseComplete_map");
					Sony.Analytics.Store_Event(Sony.StoreType.COINS, Sony.StoreEffector.PURCHASE_COMPLETE, Sony.PurchaseType.MAP, coinAmount, skuSuffix);
					saveService.playerData.PurchaseCoins(coinAmount, "Impulse IAP - " + skuSuffix, CoinEffector.IMPULSE_IAP);
					saveService.Save();
					if ((coinAmount > 0) && (rewards.Length == 1))
					{
						OpenPurchaseSuccessPopup(coinAmount);
					}
					else
					{
						OpenMultiRewardPopup(rewards);
					}
					break;
				case TransactionStatus.Initiated:
					break;
				case TransactionStatus.Cancelled:
					Sony.Analytics.SwrveNamedEvent("impulse_" + skuSuffix + "_purchaseCancelled_map");
					Sony.Analytics.Store_Event(Sony.StoreType.COINS, Sony.StoreEffector.PURCHASE_CANCEL, Sony.PurchaseType.MAP, coinAmount, skuSuffix);
					break;
				default:
					Sony.Analytics.SwrveNamedEvent("impulse_" + skuSuffix + "_purchaseFailed_map");
					Sony.Analytics.Store_Event(Sony.StoreType.COINS, Sony.StoreEffector.PURCHASE_FAIL, Sony.PurchaseType.MAP, coinAmount, skuSuffix);
					OpenPurchaseFailPopup();
					break;
				}
			};

			purchaseService.Purchase(skuSuffix, onComplete);
        }

		void DebugRandomMultiGiftClicked()
		{
		}
	}
}
