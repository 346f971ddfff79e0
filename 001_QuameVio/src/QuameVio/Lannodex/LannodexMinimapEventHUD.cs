/*
 * Drives the minimap event HUD. It shows or hides its visuals, bounces them into view, fills a
 * progress meter and keeps a countdown label updated. On Init it reads the active event from
 * MinimapEventManager and the progress from LannodexMinimapEventService. It then either dispatches
 * the done callback at once or opens one popup whose close handler dispatches the callback later.
 * The popup handlers record through the service which popups were shown, and closing the ended
 * popup completes the event there. A coroutine started in Start refreshes the timer text and
 * colours five times a second.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Collections;
using QuameVio.BubbleShooter;
using QuameVio.Minimap;
using QuameVio.TicTacToe;
using DG.Tweening;
using QuameVio.Popups;
using UnityEngine.Networking;
using GameSceneData;
using QuameVio.ServerService;
using QuameVio.Audio;
using QuameVio.Bubbles.ProbabilityBag;
using UnityEngine.UI;
using QuameVio.Frameworks.Localization;
using QuameVio.Services.GalacticEvents;
using QuameVio.ZallaVan;

namespace QuameVio.Lannodex
{
    public class LannodexMinimapEventHUD : MonoBehaviour
    {
        [SerializeField]
        private Transform m_visualElements;
        [SerializeField]
        private Transform m_timerBar;
        [SerializeField]
        private Text m_timerText;
        [SerializeField]
        private GradientColor m_timerTextGrade;
        [SerializeField]
        private Outline m_timerTextOutline;
        [SerializeField]
        private Color m_timerTextTopColor;
        [SerializeField]
        private Color m_timerTextBottomColor;
        [SerializeField]
        private Color m_timerTextOutColor;
        [SerializeField]
        private Color m_timerTextTopAlertColor;
        [SerializeField]
        private Color m_timerTextBottomAlertColor;
        [SerializeField]
        private Color m_timerTextOutAlertColor;
        [SerializeField]
        private GameObject m_completeText;
        [SerializeField]
        private ImageFillMeter m_progressMeter;

        [SerializeField]
        private GameObject m_mainIconObject;

        [SerializeField]
        private GameObject m_comingSoonObject;

        /// <summary>
        /// Each Awake overwrites this static field, so the most recently woken HUD is the one
        /// stored.
        /// </summary>
        private static LannodexMinimapEventHUD instance;
        /// <summary>
        /// Set only by Init; while it is null, the timer coroutine skips its work.
        /// </summary>
        private MinimapEventData m_currentMinimapEvent;
        /// <summary>
        /// True when progress had reached the level count at the last Init; the coroutine then
        /// hides the timer bar instead of updating it.
        /// </summary>
        bool completed = false;
        private IPopupService PopupService { get { return NewPopupService.Instance; } }

        /// <summary>
        /// Holds only the callback passed to the latest Init call, which replaces any earlier one.
        /// </summary>
        private event Action m_minimapEventInitHudCompleteCallback;

        public void Awake()
        {
            instance = this;
            // Starts at zero scale so that GrowToExist can later bounce it up to full size.
            transform.localScale = Vector3.zero;

            // The visuals stay hidden until Init finds an active event and server time is
            // available.
            if (m_currentMinimapEvent == null || !ServerTime.isServerTimeFetched)
            {
                HideHUD();
            }

        }
        void Start()
        {
            StartCoroutine(HudUpdateRoutine());
        }

        /// <summary>
        /// Loops for as long as the coroutine runs, waking every 0.2 seconds; the coroutine stops
        /// when this object is destroyed or deactivated.
        /// </summary>
        IEnumerator HudUpdateRoutine()
        {
            while (true)
            {
                if (m_currentMinimapEvent != null)
                {
                    if (completed)
                    {
                        m_timerBar.gameObject.SetActive(false);
                    }
                    else
                    {
                        m_timerText.text = MinimapEventManager.TimeRemainingText;
                        if (MinimapEventManager.timeRemaining.HasValue)
                        {
                            // Under three hours the text, gradient and outline all switch to the
                            // alert colours: 2 h 59 min left is alert, while 3 h 0 min is normal.
                            if (MinimapEventManager.timeRemaining.Value.TotalHours < 3)
                            {
                                m_timerText.color = m_timerTextTopAlertColor;
                                m_timerTextGrade.firstColor = m_timerTextTopAlertColor;
                                m_timerTextGrade.secondColor = m_timerTextBottomAlertColor;
                                m_timerTextOutline.effectColor = m_timerTextOutAlertColor;
                            }
                            else
                            {
                                m_timerText.color = m_timerTextTopColor;
                                m_timerTextGrade.firstColor = m_timerTextTopColor;
                                m_timerTextGrade.secondColor = m_timerTextBottomColor;
                                m_timerTextOutline.effectColor = m_timerTextOutColor;
                            }
                        }

                        // An empty timer string from the manager is replaced with the localized
                        // Expired text.
                        if (m_timerText.text == string.Empty)
                        {
                            m_timerText.text = Localization.GetText("Expired");
                        }
                    }

                }
                yield return new WaitForSeconds(.2f);
            }
        }

        public void Update()
        {

        }

        /// <summary>
        /// Deactivates the visual elements; the scale and the stored event are left as they are.
        /// </summary>
        public void HideHUD()
        {
            LogIt.Mukul("Hiding Minimap event HUD");
            m_visualElements.gameObject.SetActive(false);
        }

        private void DispatchInitCompleteEvent()
        {
            if (m_minimapEventInitHudCompleteCallback != null)
            {
                m_minimapEventInitHudCompleteCallback();
            }
        }

        /// <summary>
        /// Both MinimapEventManager.Instance and LannodexMinimapEventService.Instance must exist,
        /// as both are used here without null checks.
        /// </summary>
        public void Init(Action doneCallback = null)
        {
            m_minimapEventInitHudCompleteCallback = doneCallback;

            m_currentMinimapEvent = MinimapEventManager.Instance.GetActiveEvent();

            if(m_currentMinimapEvent != null && ServerTime.isServerTimeFetched)
            {
                if (m_completeText)
                {
                    m_completeText.GetComponent<Text>().text = Localization.GetText("Minimap_IconText");
                }


                m_visualElements.gameObject.SetActive(true);
                GrowToExist();

                // The meter is reset to zero first, so a repeated Init starts from empty; progress
                // of zero leaves it there without dividing.
                m_progressMeter.SetInitialValue(0f);
                m_progressMeter.fillAmount = 0f;

                if (LannodexMinimapEventService.Instance.GetCurrentEventProgress() != 0)
                {
                    // Float division gives the fraction of levels done; for example, 3 of 10
                    // levels gives a fill of 0.3.
                    float levelProgress = (float)LannodexMinimapEventService.Instance.GetCurrentEventProgress() / (float)MinimapEventManager.numberOfLevels;
                    m_progressMeter.fillAmount = levelProgress;
                }

                // Completion uses >=, so progress past the level count also counts as done.
                if (LannodexMinimapEventService.Instance.GetCurrentEventProgress() >= MinimapEventManager.numberOfLevels)
                {
                    completed = true;
                }
                else
                {
                    completed = false;
                    m_mainIconObject.SetActive(true);
                    m_comingSoonObject.SetActive(false);
                }

                // An inactive event skips every popup and finishes at once. Each popup branch
                // below returns without dispatching, and that popup's close handler dispatches
                // instead.
                if(!MinimapEventManager.isActive)
                {
                    DispatchInitCompleteEvent();
                    return;
                }

                // The first-time popup takes priority over the ended and running-out popups; a
                // missing model in the service reads as not shown.
                if (!LannodexMinimapEventService.Instance.IsFtuePopupShown())
                {
                    ShowFTUEPopup();
                    return;
                }

                if (MinimapEventManager.timeRemaining.HasValue)
                {
                    // The ended popup opens only when time is up and all levels are done. If time
                    // is up with levels left, control falls to the running-out check, where
                    // negative hours count as under three.
                    if (MinimapEventManager.timeRemaining.Value.TotalSeconds <= 0 && LannodexMinimapEventService.Instance.GetCurrentEventProgress() >= MinimapEventManager.numberOfLevels)
                    {
                        OpenEventEndedPopup();
                        return;
                    }

                    // Shown once per event: the flag is set when this popup closes and is cleared
                    // again by CompleteEvent in the service.
                    if (!LannodexMinimapEventService.Instance.IsTimeRunningOutPopupShown())
                    {
                        if (MinimapEventManager.timeRemaining.Value.TotalHours < 3)
                        {
                            OpenTimeRunningOutPopup();
                            return;
                        }
                    }
                }
                DispatchInitCompleteEvent();
            }
            else
            {
                // Without an event or server time the HUD hides, but the callback still fires.
                HideHUD();
                DispatchInitCompleteEvent();
            }
        }

        private void ShowFTUEPopup()
        {
            var popup = PopupService.GetPopup<MinimapMetaFtuePopup>("LannodexMinimapEventFTUEPopup");

            if (popup != null)
            {
                // Removing each handler before adding it stops repeated opens from stacking
                // duplicate subscriptions.
                popup.CloseEvent -= CloseFTUEPopup;
                popup.CloseEvent += CloseFTUEPopup;
                popup.PlayEvent -= HandleFTUEPlayClicked;
                popup.PlayEvent += HandleFTUEPlayClicked;
                PopupService.OpenAndCloseOthers(popup);
            }
        }

        /// <summary>
        /// Also serves as the popup's close handler. It unsubscribes both handlers and closes the
        /// popup, records the first-time popup as seen, and then dispatches the init callback.
        /// </summary>
        private void CloseFTUEPopup()
        {
            var popup = PopupService.GetPopup<MinimapMetaFtuePopup>("LannodexMinimapEventFTUEPopup");

            if (popup != null)
            {
                popup.CloseEvent -= CloseFTUEPopup;
                popup.PlayEvent -= HandleFTUEPlayClicked;
                PopupService.ClosePopup(popup);
            }

            // This is recorded even if the popup lookup fails, so the first-time popup is not
            // offered again.
            LannodexMinimapEventService.Instance.SetFtuePopupShownToUserToTrue();
            DispatchInitCompleteEvent();
        }

        private void OpenEventEndedPopup()
        {
            ClosePopup timeRunningOutPopup = PopupService.GetPopup<ClosePopup>("MinimapMetaEventEnded");

            if (timeRunningOutPopup != null)
            {
                timeRunningOutPopup.CloseEvent -= LannodexMinimapEventEndedPopupOnCloseEvent;
                timeRunningOutPopup.CloseEvent += LannodexMinimapEventEndedPopupOnCloseEvent;
                PopupService.OpenAndCloseOthers(timeRunningOutPopup);
            }
        }

        /// <summary>
        /// Detaches the ended handler and closes the popup; it is called from that same handler.
        /// </summary>
        private void CloseEventEndedPopup()
        {
            ClosePopup timeRunningOutPopup = PopupService.GetPopup<ClosePopup>("MinimapMetaEventEnded");

            if (timeRunningOutPopup != null)
            {
                timeRunningOutPopup.CloseEvent -= LannodexMinimapEventEndedPopupOnCloseEvent;
                PopupService.ClosePopup(timeRunningOutPopup);
            }
        }

        private void OpenTimeRunningOutPopup()
        {
            MinimapMetaTimeRunningOutPopup timeRunningOutPopup = PopupService.GetPopup<MinimapMetaTimeRunningOutPopup>("LannodexMinimapEventTimeRunningOutPopup");

            if (timeRunningOutPopup != null)
            {
                timeRunningOutPopup.CloseEvent -= CloseTimeRunningOutPopup;
                timeRunningOutPopup.CloseEvent += CloseTimeRunningOutPopup;
                LogIt.Error(this, "This class is from Lannodex! Please do not use this class, it was only being used for reference.");

                PopupService.OpenAndCloseOthers(timeRunningOutPopup);
            }
        }

        private void LannodexMinimapEventTimeRunningOutPopupOnPlayEvent()
        {
            CloseTimeRunningOutPopup();
            OnClick();
        }

        /// <summary>
        /// Close handler for the running-out popup. It closes the popup, records through the
        /// service that it was shown, and dispatches the init callback.
        /// </summary>
        private void CloseTimeRunningOutPopup()
        {
            MinimapMetaTimeRunningOutPopup timeRunningOutPopup = PopupService.GetPopup<MinimapMetaTimeRunningOutPopup>("LannodexMinimapEventTimeRunningOutPopup");

            if (timeRunningOutPopup != null)
            {
                timeRunningOutPopup.CloseEvent -= LannodexMinimapEventEndedPopupOnCloseEvent;
                LogIt.Error(this, "This class is from Lannodex! Please do not use this class, it was only being used for reference.");
                PopupService.ClosePopup(timeRunningOutPopup);
            }

            LannodexMinimapEventService.Instance.SetTimeRunningOutPopupShownToTrue();
            DispatchInitCompleteEvent();
        }

        /// <summary>
        /// Ends the event in the service first, which resets the saved progress and flags. It then
        /// closes the popup, reports init as done and hides the HUD.
        /// </summary>
        private void LannodexMinimapEventEndedPopupOnCloseEvent()
        {
            LannodexMinimapEventService.Instance.CompleteCurrentEvent();
            CloseEventEndedPopup();
            DispatchInitCompleteEvent();
            HideHUD();
        }

        /// <summary>
        /// Closes the first-time popup, which dispatches the init callback, before running the
        /// click checks.
        /// </summary>
        private void HandleFTUEPlayClicked()
        {
            CloseFTUEPopup();
            OnClick();
        }

        /// <summary>
        /// An expired timer opens the ended popup even when progress is incomplete, and an inactive
        /// event only logs. Otherwise nothing more happens here.
        /// </summary>
        public void OnClick()
        {
            if (MinimapEventManager.timeRemaining.HasValue)
            {
                if (MinimapEventManager.timeRemaining.Value.TotalSeconds <= 0)
                {
                    OpenEventEndedPopup();
                    return;
                }
            }

            if(!MinimapEventManager.isActive)
            {
                LogIt.Mukul("The event is not active...so you cant play it");
                return;
            }
        }

        /// <summary>
        /// Shakes the position for one second with strength 1 and vibrato 10.
        /// </summary>
        public void StartVibrating()
        {
            transform.DOShakePosition(1, 1, 10);
        }

        /// <summary>
        /// Resets the scale to zero before tweening, so a call in mid-animation restarts the bounce
        /// from nothing. The context menu lets it be run from the inspector.
        /// </summary>
        [ContextMenu("Grow HUD into existance")]
        public void GrowToExist()
        {
            transform.localScale = Vector3.zero;
            transform.DOScale(Vector3.one, 1).SetEase(Ease.OutBounce);
        }

    }
}
