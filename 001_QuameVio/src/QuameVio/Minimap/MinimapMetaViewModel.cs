/*
 * Backs the minimap HUD on the meta screens and decides which event popup, if any, to show there.
 * Start hands this object to its MinimapMetaView, which reads TimerString and HudIsVisible. Event
 * state comes from MinimapEventManager's active event compared with server time, while per-player
 * progress (FTUE seen, running-out seen, rewards given, stored event id, levels completed) is read
 * from and written to Model. DoFtueOrPopup starts at most one coroutine, chosen in the order
 * reward, FTUE, about-to-end, ended. Each coroutine holds IsShowingFtueOrPopup until its popup has
 * closed and finished transitioning out, so repeated calls start nothing new. Model must be
 * assigned before GoToMinimapScene or any popup flow runs.
 */
using System;
using System.Collections;
using Sony;
using QuameVio;
using QuameVio.Frameworks.FluentList;
using QuameVio.Lannodex;
using QuameVio.Windowing;
using UnityEngine;
using UnityEngine.Serialization;
using QuameVio.ZallaVan;
using QuameVio.BubbleShooter;

namespace QuameVio.Minimap
{
	/// <summary>
	/// The View Model for the Minimap Main Menu UI.
	/// </summary>
	public class MinimapMetaViewModel : MonoViewModel, IMinimapMetaViewModel
	{
		#region Serialized Fields
		/// <summary>
		/// Start assigns this view model to the view, so the reference must be set in the
		/// Inspector.
		/// </summary>
		[SerializeField] MinimapMetaView MinimapMetaView = null;
		/// <summary>
		/// Supplies, stacks, opens and closes every popup used below; only EventAboutToEndRoutine
		/// waits for it to be non-null.
		/// </summary>
		[SerializeField] private PopupService m_popupService;
		#endregion

		IMinimapMetaModel m_model = null;

		/// <summary>
		/// The data model.
		/// </summary>
		public IMinimapMetaModel Model
		{
			get
			{
				return m_model;
			}
			set
			{
				if (m_model != value)
				{
					m_model = value;
				}
			}
		}

		/// <summary>
		/// Gives "Expired" when there is no active event, when the parsed end time is missing (the
		/// span stays zero) or when the end is at or before server now. Example: end 20:00 and now
		/// 18:30 give a 1.5 h span formatted by ToColonSeparatedString.
		/// </summary>
		public string TimerString
		{
			get
			{
				MinimapEventData activeEvent = MinimapEventManager.Instance.GetActiveEvent();
				if (activeEvent == null)
				{
					return QuameVio.Frameworks.Localization.Localization.GetText("Expired");
				}

				TimeSpan timeRemaining = TimeSpan.Zero;
				if (activeEvent.parsedEndTime != null)
				{
					timeRemaining = (activeEvent.parsedEndTime.Value - ServerTime.GetCurrentServerDateTime());
				}
				if (timeRemaining <= TimeSpan.Zero)
				{
					return QuameVio.Frameworks.Localization.Localization.GetText("Expired");
				}

				return timeRemaining.ToColonSeparatedString();
			}
		}

		/// <summary>
		/// True only while the manager reports an active event; every read also logs that event's
		/// id.
		/// </summary>
		public bool HudIsVisible
		{
			get
			{
				MinimapEventData activeEvent = MinimapEventManager.Instance.GetActiveEvent();
				bool hasActiveEvent = activeEvent != null;
				if (hasActiveEvent)
				{
					LogIt.Garth(this, "HudIsVisible because we have activeEvent " + activeEvent.ID);
				}
				return activeEvent != null;
			}
		}

		#region Unity Life Cycle Methods
		void Start()
		{
			MinimapMetaView.ViewModel = this;
			return;
		}
		#endregion

		/// <summary>
		/// Marks the FTUE as seen, and also the running-out popup if the about-to-end window
		/// applies right now, so neither one shows for this event later. It stores the active event
		/// id (null when there is none) before the model changes scene, which lets
		/// ShouldShowEventHasEndedPopup spot a replaced event afterwards.
		/// </summary>
		public void GoToMinimapScene()
		{
			Model.FtuePopupShown = true;
			if (ShouldShowEventIsAboutToEndPopup)
			{
				Model.RunningOutOfTimeShown = true;
			}
			MinimapEventData activeEvent = MinimapEventManager.Instance.GetActiveEvent();
			Model.ActiveEventId = activeEvent != null ? activeEvent.ID : null;
			Model.GoToMinimapScene();
			return;
		}

		#region FTUE
		/// <summary>
		/// Shared guard for all four popup routines; it is cleared when a flow ends or when its
		/// popup cannot be fetched.
		/// </summary>
		public bool IsShowingFtueOrPopup { get; private set; }

		/// <summary>
		/// Uses the same four checks as DoFtueOrPopup, so a true result means a call there would
		/// start a routine.
		/// </summary>
		public bool ShouldShowFtueOrPopup
		{
			get
			{
				return ShouldPerformRewardFlow
					|| ShouldShowFtue
					|| ShouldShowEventHasEndedPopup
					|| ShouldShowEventIsAboutToEndPopup;
			}
		}

		/// <summary>
		/// True when the event has started, has not yet ended, is within three hours of its end,
		/// and the running-out popup has not been recorded. Example: start 08:00, end 20:00, now
		/// 17:30 gives aboutToEndTime 17:00 ≤ 17:30 &lt; 20:00, so true; at 16:59 it is false.
		/// </summary>
		private bool ShouldShowEventIsAboutToEndPopup
		{
			get
			{
				MinimapEventData activeEvent = MinimapEventManager.Instance.GetActiveEvent();
				if (activeEvent == null)
				{
					return false;
				}
				else if (Model == null)
				{
					LogIt.Error(this, "Missing a model. ShouldShowEventIsAboutToEndPopup is returning false.");
					return false;
				}
				else if (Model.RunningOutOfTimeShown)
				{
					return false;
				}
				DateTime? endTime = activeEvent.parsedEndTime;
				DateTime? startTime = activeEvent.parsedStartTime;
				if (!endTime.HasValue || !startTime.HasValue)
				{
					LogIt.Error(this, "Imvalid startTime or endTime for activeEvent " + activeEvent.ID);
					return false;
				}
				TimeSpan aboutToEndPeriod = new TimeSpan(3, 0, 0);
				DateTime aboutToEndTime = activeEvent.parsedEndTime.Value - aboutToEndPeriod;
				DateTime currentTime = ServerTime.GetCurrentServerDateTime();

				return startTime != null
					&& startTime < currentTime
					&& aboutToEndTime <= currentTime
					&& endTime.HasValue && currentTime < endTime.Value;
			}
		}

		/// <summary>
		/// Yields to the reward flow. It is true when the stored event id is set but differs from
		/// the active event's id, or when the active event's end time is already before server now.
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
				else if (ShouldPerformRewardFlow)
				{
					return false;
				}
				else if (Model == null)
				{
					LogIt.Error(this, "Missing a model. ShouldShowEventHasEndedPopup is returning false.");
					return false;
				}

				if (!string.IsNullOrEmpty(Model.ActiveEventId) && Model.ActiveEventId != activeEvent.ID)
				{
					return true;
				}

				DateTime? endTime = activeEvent.parsedEndTime;
				if (endTime == null)
				{
					LogIt.Error(this, "activeEvent " + activeEvent.ID + " but no parsedEndTime.");
					return false;
				}

				DateTime currentTime = ServerTime.GetCurrentServerDateTime();

				return endTime != null
					&& endTime < currentTime;
			}
		}

		/// <summary>
		/// True for an active event with an id when the FTUE flag is unset or no event id has been
		/// stored yet; FtueRoutine's close handler sets both.
		/// </summary>
		bool ShouldShowFtue
		{
			get
			{
				MinimapEventData activeEvent = MinimapEventManager.Instance.GetActiveEvent();
				if (activeEvent == null || string.IsNullOrEmpty(activeEvent.ID))
				{
					return false;
				}
				else if (Model == null)
				{
					LogIt.Error(this, "Missing a model. ShouldShowFtue is returning false.");
					return false;
				}

				bool newEvent = string.IsNullOrEmpty(Model.ActiveEventId);

				return !Model.FtuePopupShown
					|| newEvent;
			}
		}

		/// <summary>
		/// Rewards are due once LevelNumberCompleted reaches the number of level files, for example
		/// 5 of 5. RewardsGivenForActiveEvent is set by ShowRewardsAndUpdateInventory and stops the
		/// flow from repeating.
		/// </summary>
		private bool ShouldPerformRewardFlow
		{
			get
			{
				MinimapEventData activeEvent = MinimapEventManager.Instance.GetActiveEvent();
				if (activeEvent == null)
				{
					return false;
				}
				else if (Model == null)
				{
					LogIt.Error(this, "Missing a model. ShouldPerformRewardFlow is returning false.");
					return false;
				}
				else if (Model.RewardsGivenForActiveEvent)
				{
					return false;
				}
				else if (activeEvent.levelsFileList == null)
				{
					LogIt.Error(this, "null levelFilesList");
					return false;
				}

				return Model.LevelNumberCompleted >= activeEvent.levelsFileList.Length;
			}
		}

		/// <summary>
		/// Returns at once while a flow is running; otherwise starts only the first routine whose
		/// condition holds and warns when none does.
		/// </summary>
		public void DoFtueOrPopup()
		{
			if (IsShowingFtueOrPopup)
			{
				return;
			}
			else if (ShouldPerformRewardFlow)
			{
				StartCoroutine(RewardFlowRoutine());
			}
			else if (ShouldShowFtue)
			{
				StartCoroutine(FtueRoutine());
			}
			else if (ShouldShowEventIsAboutToEndPopup)
			{
				StartCoroutine(EventAboutToEndRoutine());
			}
			else if (ShouldShowEventHasEndedPopup)
			{
				StartCoroutine(EventEndedRoutine());
			}
			else
			{
				LogIt.Warn(this, "Reached unexpected code.");
			}
		}

		/// <summary>
		/// The close handler closes the popup, then sends a failed analytics event and completes
		/// the event stored in Model. The wait loop ends only after that handler has run and the
		/// popup is neither on nor transitioning out, so the guard covers the closing animation.
		/// </summary>
		private IEnumerator EventEndedRoutine()
		{
			if (IsShowingFtueOrPopup)
			{
				yield break;
			}
			IsShowingFtueOrPopup = true;
			ClosePopup endPopup = m_popupService.GetPopup<ClosePopup>("MinimapMetaEventEnded");
			if (endPopup == null)
			{
				LogIt.Error(this, "Error getting endPopup");
				IsShowingFtueOrPopup = false;
				yield break;
			}
			bool popupIsClosing = false;
			Action handlePopupClosingAction = null;
			handlePopupClosingAction = new Action(
				() =>
				{
					m_popupService.ClosePopup(endPopup);
					popupIsClosing = true;
              			Analytics.CruiseShip_Event(CruiseShipEffector.FAILED, Model.ActiveEventId, Model.LevelNumberCompleted);
              			Lannodex.LannodexMinimapEventService.Instance.CompleteEvent(Model.ActiveEventId);
					return;
				}
			);
			endPopup.CloseEvent += handlePopupClosingAction;
			m_popupService.StackPopup(endPopup);
			while (!popupIsClosing || endPopup.isOn || endPopup.isTransitioningOut)
			{
				yield return null;
			}
			endPopup.CloseEvent -= handlePopupClosingAction;
			IsShowingFtueOrPopup = false;
			yield break;
		}

		/// <summary>
		/// The close handler records RunningOutOfTimeShown, so ShouldShowEventIsAboutToEndPopup
		/// stays false after this popup.
		/// </summary>
		private IEnumerator EventAboutToEndRoutine()
		{
			if (IsShowingFtueOrPopup)
			{
				yield break;
			}
			// Polls once per frame, logging each time, until the service is assigned; the guard is
			// not yet set during this wait.
			while (m_popupService == null)
			{
				LogIt.Garth(this, "Missing PopupService.");
				yield return null;
			}
			IsShowingFtueOrPopup = true;
			MinimapMetaTimeRunningOutPopup aboutToEndPopup = m_popupService.GetPopup<MinimapMetaTimeRunningOutPopup>("MinimapMetaTimeRunningOutPopup");
			if (aboutToEndPopup == null)
			{
				LogIt.Error(this, "Error getting aboutToEndPopup");
				IsShowingFtueOrPopup = false;
				yield break;
			}
			aboutToEndPopup.Init(this);
			bool popupIsClosing = false;
			Action handlePopupClosingAction = null;
			handlePopupClosingAction = new Action(
				() =>
				{
					m_popupService.ClosePopup(aboutToEndPopup);
					Model.RunningOutOfTimeShown = true;
					popupIsClosing = true;
					return;
				}
			);
			aboutToEndPopup.CloseEvent += handlePopupClosingAction;
			m_popupService.StackPopup(aboutToEndPopup);
			while (!popupIsClosing || aboutToEndPopup.isOn || aboutToEndPopup.isTransitioningOut)
			{
				yield return null;
			}
			aboutToEndPopup.CloseEvent -= handlePopupClosingAction;
			IsShowingFtueOrPopup = false;
			yield break;
		}

		/// <summary>
		/// Uses OpenPopup instead of StackPopup. On close it records the FTUE as shown and stores
		/// the active event id, which clears both conditions of ShouldShowFtue.
		/// </summary>
		private IEnumerator FtueRoutine()
		{
			if (IsShowingFtueOrPopup)
			{
				yield break;
			}
			LogIt.Garth(this, "Starting FtueRoutine");
			IsShowingFtueOrPopup = true;
			MinimapMetaFtuePopup ftuePopup = m_popupService.GetPopup<MinimapMetaFtuePopup>("MinimapMetaFtuePopup");
			if (ftuePopup == null)
			{
				LogIt.Error(this, "Error getting ftuePopup");
				IsShowingFtueOrPopup = false;
				yield break;
			}
			string parentName = ftuePopup.transform.parent == null ? "null" : ftuePopup.transform.parent.name;
			LogIt.Garth(this, "parent of MinimapMetaFtuePopup is " + parentName);
			ftuePopup.Init(this);
			bool popupIsClosing = false;
			Action handlePopupClosingAction = null;
			handlePopupClosingAction = new Action(
				() =>
				{
					m_popupService.ClosePopup(ftuePopup);
					Model.FtuePopupShown = true;
					MinimapEventData activeEvent = MinimapEventManager.Instance.GetActiveEvent();
					Model.ActiveEventId = activeEvent != null ? activeEvent.ID : null;
					popupIsClosing = true;
					return;
				}
			);
			ftuePopup.CloseEvent += handlePopupClosingAction;
			m_popupService.OpenPopup(ftuePopup);
			while (!popupIsClosing || ftuePopup.isOn || ftuePopup.isTransitioningOut)
			{
				yield return null;
			}
			ftuePopup.CloseEvent -= handlePopupClosingAction;
			IsShowingFtueOrPopup = false;
			yield break;
		}

		/// <summary>
		/// Runs the congratulations popup to the end and then the reward popup, keeping the guard
		/// set across both so no other flow can start in between.
		/// </summary>
		private IEnumerator RewardFlowRoutine()
		{
			if (IsShowingFtueOrPopup)
			{
				yield break;
			}
			IsShowingFtueOrPopup = true;

			yield return StartCoroutine(ShowCongratsPopup());
			yield return StartCoroutine(ShowRewardsAndUpdateInventory());

			IsShowingFtueOrPopup = false;

			yield break;
		}

		/// <summary>
		/// Rolls a reward from the "CRUISE_REWARD_CUSTOMIZABLE" table and marks rewards as given,
		/// and the event as complete, before the popup opens, so ShouldPerformRewardFlow is already
		/// false while it is on screen.
		/// </summary>
		IEnumerator ShowRewardsAndUpdateInventory()
		{
			GenericRewardJSONList reward = GenericRewardJSONList.PerformRandomRoll(GameConstants.customizedRewards["CRUISE_REWARD_CUSTOMIZABLE"], true);
			MultiRewardPopup popup = m_popupService.GetPopup<MultiRewardPopup>("MultiRewardPopup");
			popup.Init(GenericRewardJSONList.ToArrayList(reward).ToArray());
			Model.RewardsGivenForActiveEvent = true;
			MinimapEventData activeEvent = MinimapEventManager.Instance.GetActiveEvent();
			if (activeEvent != null && !string.IsNullOrEmpty(activeEvent.ID))
			{
				Analytics.CruiseShip_Event(CruiseShipEffector.REWARDED, activeEvent.ID, Model.LevelNumberCompleted);
				Model.RecordEventIdAsComplete(activeEvent.ID);
			}
			bool closed = false;
			Action closeAction = new Action(
				() =>
				{
					m_popupService.ClosePopup(popup);
					closed = true;
					return;
				}
			);
			popup.ConfirmEvent += closeAction;
			m_popupService.OpenPopup(popup);
			// Ends when the popup is confirmed or when this component or its GameObject is
			// destroyed.
			while (this != null && gameObject != null && !closed)
			{
				yield return null;
			}
			popup.ConfirmEvent -= closeAction;

			while (popup != null && popup.isTransitioningOut)
			{
				yield return null;
			}

			yield break;
		}

		/// <summary>
		/// Unlike the other popups, this one is closed by the routine itself after CloseEvent
		/// fires; the routine then waits for its transition out.
		/// </summary>
		IEnumerator ShowCongratsPopup()
		{
			LannodexMinimapEventCollectPrizePopup collectPrizePopup = m_popupService.GetPopup<LannodexMinimapEventCollectPrizePopup>("LannodexMinimapEventCollectPrizePopup");
			bool collectPopupClosed = false;
			Action waitForCloseAction = new Action(
				() =>
				{
					collectPopupClosed = true;
					return;
				}
			);
			collectPrizePopup.CloseEvent += waitForCloseAction;
			m_popupService.OpenPopup(collectPrizePopup);
			while (!collectPopupClosed)
			{
				yield return null;
			}
			collectPrizePopup.CloseEvent -= waitForCloseAction;
			m_popupService.ClosePopup(collectPrizePopup);
			while (collectPrizePopup != null && collectPrizePopup.isTransitioningOut)
			{
				yield return null;
			}

			yield break;
		}

		#endregion
	}
}
