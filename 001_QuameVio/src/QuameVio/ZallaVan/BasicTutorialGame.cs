/*
 * Runs a scripted tutorial on top of the bubble-shooter game. Init stores the Tutorial, applies
 * the inspector toggles to the booster manager and HUD, then subscribes to game events.
 * Turn-start, segment-loaded, aiming, super-fill, bubble-insert and win events become virtual
 * hooks, with turn and segment counters kept here, and LateUpdate turns mouse or first-touch input
 * into tap hooks. Subclasses override the hooks to show a speech tooltip, the three-panel popup or
 * a prefab under the tutorial's dim layer; the tooltip and popup block shooter input until closed.
 * OnDestroy calls Unbind to remove the subscriptions.
 */
using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.ZallaVan
{
    public class BaseTutorialController : MonoBehaviour
    {
        /// <summary>
        /// Copied into the game's skip-intro-spin setting in Initialize.
        /// </summary>
        public bool skipIntroSpin;
        /// <summary>
        /// The disable flags here are inverted when applied: true turns the matching purchase or
        /// HUD button off.
        /// </summary>
        public bool disableSpinPurchase;
        public bool disableSuper;
        public bool disableVowelPurchase;
        public bool m_disableScaleSolvedButton;

        /// <summary>
        /// Optional; when set, Initialize hands it to the three-panel popup as its content,
        /// otherwise SetContent is not called.
        /// </summary>
        public GameObject threePanelContentPrefab;

        protected Tutorial tutorial;

        /// <summary>
        /// Number of TurnStartEvent firings since Initialize; it is incremented before the hooks
        /// run, so the first turn is reported as 1.
        /// </summary>
        protected int turnCount;
        /// <summary>
        /// Number of segments entered, advanced only at the first turn start after a
        /// SegmentLoadedEvent.
        /// </summary>
        protected int segmentCount;

        private Transform currentPrefab;

		/// <summary>
		/// Set by SegmentLoadedEvent and consumed by the next TurnStart, so a segment change is
		/// reported together with the turn that follows it.
		/// </summary>
		private bool didChangeSegment;

        /// <summary>
        /// Entry point that must run before any event arrives, because Bind and every hook
        /// dereference tutorial; Initialize runs before Bind so the counters are reset before
        /// events can fire.
        /// </summary>
        public virtual void Init(Tutorial tutorial)
        {
            this.tutorial = tutorial;
            Initialize();
            Bind();
        }

        protected virtual void Initialize()
        {
            this.turnCount = 0;
            this.segmentCount = 0;

            tutorial.game.zallavanBubbleShooter.boosterManager.isSpinPurchaseEnabled = !disableSpinPurchase;
            tutorial.game.skipIntroSpin = skipIntroSpin;
            tutorial.game.zallaVanGameplayHud.ScaledSolveButtonSetActive(!m_disableScaleSolvedButton);
            tutorial.game.zallaVanGameplayHud.VowelButtonSetActive(!disableVowelPurchase);
            tutorial.game.zallaVanGameplayHud.SuperButtonSetActive(!disableSuper);

            if (threePanelContentPrefab)
            {
                tutorial.threePanelPopup.SetContent(threePanelContentPrefab);
            }
        }

        protected void LateUpdate()
        {
            bool didTap = false;
            bool isTapping = false;
            // Without a main camera no tap state is read and both tap hooks are skipped.
            if (Camera.main)
            {
                // A present mouse takes priority; touches are read only when no mouse is reported,
                // and then only the first touch.
                if (Input.mousePresent)
                {
                    isTapping = Input.GetMouseButton(0);
                    didTap = Input.GetMouseButtonUp(0);
                }
                else if (Input.touchCount > 0)
                {
                    Touch touch = Input.GetTouch(0);
                    // Held means the touch is neither ended nor cancelled, so the began, moved and
                    // stationary phases all count.
                    isTapping = Input.touchCount > 0 && (touch.phase != TouchPhase.Canceled && touch.phase != TouchPhase.Ended);
                    didTap = Input.touchCount > 0 && touch.phase == TouchPhase.Ended;
                }
            }

            // OnTapStart fires on every frame the button or touch is held, not once per press;
            // OnTapEnd fires on the release frame.
            if (isTapping)
            {
                OnTapStart();
            }
            if (didTap)
            {
                OnTapEnd();
            }
        }

        protected virtual void OnDestroy()
        {
            Unbind();
        }

        protected virtual void Bind()
        {
            tutorial.game.zallavanBubbleShooter.bubbleShooter.TurnStartEvent += TurnStart;
            tutorial.game.zallavanBubbleShooter.SegmentLoadedEvent += NextSegment;

            tutorial.game.zallavanBubbleShooter.bubbleShooter.bubbleLauncher.AimingStartEvent += AimingStart;
            tutorial.game.zallaVanGameplayHud.SuperFillChangedEvent += OnSuperFillChanged;
            tutorial.game.zallavanBubbleShooter.bubbleShooter.bubbleLauncher.bubbleQueue.BubbleInsertEvent += OnBubbleInserted;

            tutorial.game.WinEvent += OnWin;
        }

        protected virtual void Unbind()
		{
			// Checks the chain of references before removing handlers, so teardown after the game
			// objects are gone does not dereference null; if the chain is broken nothing is
			// removed.
			if (tutorial != null && tutorial.game != null && tutorial.game.zallavanBubbleShooter != null && tutorial.game.zallavanBubbleShooter.bubbleShooter != null)
			{
				tutorial.game.zallavanBubbleShooter.bubbleShooter.TurnStartEvent -= TurnStart;
				tutorial.game.zallavanBubbleShooter.SegmentLoadedEvent -= NextSegment;

				tutorial.game.zallavanBubbleShooter.bubbleShooter.bubbleLauncher.AimingStartEvent -= AimingStart;
				tutorial.game.zallaVanGameplayHud.SuperFillChangedEvent -= OnSuperFillChanged;
				tutorial.game.zallavanBubbleShooter.bubbleShooter.bubbleLauncher.bubbleQueue.BubbleInsertEvent -= OnBubbleInserted;
				tutorial.game.WinEvent -= OnWin;
			}
		}

        /// <summary>
        /// Only one prefab is shown at a time: any current one is destroyed first, so passing null
        /// just hides it. The copy is parented under the dim layer and its local position and scale
        /// are reset so it sits at the dim's origin at unit scale.
        /// </summary>
        protected void  ShowPrefab(Transform prefab)
        {
            HidePrefab();
            if (prefab == null)
            {
                return;
            }

            this.currentPrefab = Instantiate(prefab);
            this.currentPrefab.SetParent(tutorial.dim.transform);
            this.currentPrefab.localPosition = Vector3.zero;
            this.currentPrefab.localScale = Vector3.one;
        }

        protected void HidePrefab()
        {
            if(this.currentPrefab == null)
            {
                return;
            }
            // Unity defers Destroy to the end of the frame; HasPrefab relies on Unity reporting a
            // destroyed object as null, since the field itself is left as is.
            Destroy(this.currentPrefab.gameObject);
        }

        public virtual bool HasPrefab()
        {
            if (this.currentPrefab == null)
            {
                return false;
            }
            return true;
        }

        protected virtual void OnWin()
        {

        }

        protected virtual void OnBubbleInserted(IBubble bubble)
        {

        }

        protected virtual void OnSuperFillChanged(float fill)
        {

        }

        protected virtual void OnAimingStarted(int turn)
        {
        }

        protected virtual void OnTurnStart(int turn)
        {

        }

        protected virtual void OnNewSegment(int segment)
        {

        }

        protected virtual void OnTapStart()
        {

        }

        protected virtual void OnTapEnd()
        {

        }


        /// <summary>
        /// Blocks shooter input and shows popup and dim together; the CloseEvent handler added here
        /// is removed in CloseThreePanelPopup, which also restores input and hides both.
        /// </summary>
        protected virtual void OpenThreePanelPopup()
        {
            tutorial.game.zallavanBubbleShooter.bubbleShooter.inputEnabled = false;
            tutorial.threePanelPopup.isOn = true;
            tutorial.dim.isOn = true;

            tutorial.threePanelPopup.CloseEvent += OnThreePanelTap;
        }

        protected virtual void OnThreePanelTap()
        {
            CloseThreePanelPopup();
        }

        private void CloseThreePanelPopup()
        {
            tutorial.game.zallavanBubbleShooter.bubbleShooter.inputEnabled = true;
            tutorial.threePanelPopup.isOn = false;
            tutorial.dim.isOn = false;

            tutorial.threePanelPopup.CloseEvent -= OnThreePanelTap;
        }
			

		private void NextSegment()
		{
			didChangeSegment = true;
		}

		/// <summary>
		/// Example: on the first turn after the first segment loads, turnCount becomes 1 and
		/// segmentCount 1, and OnNewSegment(1) is called before OnTurnStart(1).
		/// </summary>
		private void TurnStart()
		{
			turnCount++;

			if (didChangeSegment)
			{
				didChangeSegment = false;

				segmentCount++;
				OnNewSegment(segmentCount);
			}

			OnTurnStart(turnCount);
		}

        private void AimingStart()
        {
            // Aiming reports the turn already in progress, as counted by TurnStart.
            OnAimingStarted(turnCount);
        }

    }

    /// <summary>
    /// Shows one localized tooltip at the first turn and keeps shooter input off until the tooltip
    /// raises CloseEvent.
    /// </summary>
    public class BasicSpeechBubbleTutorial : BaseTutorialController
    {
        public string speechBubbleText;

        protected override void OnTurnStart(int turn)
        {
            base.OnTurnStart(turn);

            if (turn == 1)
            {
                OpenTutorialBubble();
            }
        }

        protected virtual void OpenTutorialBubble()
        {
            tutorial.game.zallavanBubbleShooter.bubbleShooter.inputEnabled = false;
            // speechBubbleText is used as a localization key, not as display text.
            tutorial.tutorialTooltip.localizationKey = speechBubbleText;
            // Removed again in CloseTutorialBubble, which also restores shooter input and hides
            // the tooltip.
            tutorial.tutorialTooltip.CloseEvent += OnTutorialPopupClosed;
            tutorial.tutorialTooltip.isOn = true;
        }

        private void OnTutorialPopupClosed()
        {
            CloseTutorialBubble();
        }

        protected virtual void CloseTutorialBubble()
        {
            tutorial.game.zallavanBubbleShooter.bubbleShooter.inputEnabled = true;
            tutorial.tutorialTooltip.CloseEvent -= OnTutorialPopupClosed;
            tutorial.tutorialTooltip.isOn = false;
        }
    }

    /// <summary>
    /// Opens the three-panel popup at the first turn; closing it goes through the base class's
    /// OnThreePanelTap.
    /// </summary>
    public class BasicThreePanelTutorial : BaseTutorialController
    {
        protected override void OnTurnStart(int turn)
        {
            base.OnTurnStart(turn);

            if (turn == 1)
            {
                OpenThreePanelPopup();
            }
        }
    }
}
