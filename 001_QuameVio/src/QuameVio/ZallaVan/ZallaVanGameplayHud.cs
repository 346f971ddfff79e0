/*
 * Gameplay HUD that binds the super, vowel, solve and buy-more-bubbles buttons and a combo counter
 * to the bubble shooter. It re-raises button clicks as its own events for other code to handle.
 * Super fill changes from the booster manager flow into the SuperButton, which plays the matching
 * animation and sound. Every frame, Update recomputes from the board and launcher state whether
 * the booster buttons may be pressed, and maps Escape to pause. Init runs the base initialisation
 * first, then resets the super fill, hides the cheat buttons and unlocks the vowel button based on
 * progress.
 */
using System;
using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.ZallaVan {
    public class ZallaVanGameplayHud : GenericGameplayHUD<ZallaVanBubbleShooter> {
        [SerializeField]
        protected ComboCounter comboCounter;

        [SerializeField]
        SuperButton m_superButton;

        [SerializeField]
        Button m_superBuyCheatButton;

        [SerializeField]
        GameObject m_superLockedGO;

        [SerializeField]
        Button m_vowelButton;

        [SerializeField]
        Button m_vowelBuyCheatButton;

        [SerializeField]
        GameObject m_vowelLockedGO;

        [SerializeField]
        Button m_scaledSolveButton;

        [SerializeField]
        Button m_solveBuyCheatButton;

        [SerializeField]
        GameObject m_scaledSolveLockedGO;

        [SerializeField]
        Button m_buyMoreBubblesButton;

        [SerializeField]
        Text m_buyMoreBubblesCount;

        [SerializeField]
        Button m_boosterCheatButton;

        [SerializeField]
        Text m_boosterCheatButtonText;
        /// <summary>
        /// Set to −1 in Init, which shows the same label as 0.
        /// </summary>
        int m_boosterCheatButtonIndex;

        /// <summary>
        /// When true, Update keeps the super button's Button component disabled even where it would
        /// otherwise be enabled.
        /// </summary>
        public bool superButtonLocked = false;
        public event Action<float> SuperFillChangedEvent;
        public event Action SuperButtonClickEvent;
        public event Action VowelButtonClickEvent;
        public event Action ScaledSolveButtonClickEvent;
        public event Action BuyMoreBubblesButtonClickEvent;

        /// <summary>
        /// The as cast yields null when the base shooter is not an IZallaVanBubbleShooter, which
        /// UnBind checks for.
        /// </summary>
        public IZallaVanBubbleShooter bubbleShooter { get { return bShooter as IZallaVanBubbleShooter; } }

        public SuperButton superButton { get { return m_superButton; } }

        public Button vowelButton { get { return m_vowelButton; } }

        public Button scaledSolveButton { get { return m_scaledSolveButton; } }

        public BaseGameplayHUD gameplayHud { get { return this; } }

        public override void Init(Camera uiCamera, QuameVio.BubbleShooter.BubbleShooter bubbleShooter)
        {
            base.Init(uiCamera, bubbleShooter);

            // Starting from 0, the setter sees no change and plays nothing. A leftover value below
            // 1 would instead play the drain effect.
            m_superButton.fillAmount = 0.0f;

            if (m_boosterCheatButton)
            {
                m_boosterCheatButton.gameObject.SetActive(false);
            }

            if (m_vowelBuyCheatButton)
            {
                m_vowelBuyCheatButton.gameObject.SetActive(false);
            }

            if (m_superBuyCheatButton)
            {
                m_superBuyCheatButton.gameObject.SetActive(false);
            }

            if (m_solveBuyCheatButton)
            {
                m_solveBuyCheatButton.gameObject.SetActive(false);
            }

            m_boosterCheatButtonIndex = -1;
            UpdateBoosterCheatText();

            // The vowel button unlocks once the highest completed level index is 5 or more. Below
            // that, its locked placeholder shows.
            VowelButtonSetActive(SaveService.instance.playerData.highestLevelCompletedIndex > 4);

            // Shows the extra-bubble amount with a leading plus, so 5 displays as "+5".
            m_buyMoreBubblesCount.text = "+"+GameConstants.ints["PLUSBUBBLE_BEFORELOSE_AMOUNT"].ToString();
        }

        protected override void Bind()
        {
            // Base binding runs first. UnBind reverses this order, removing this class's handlers
            // before calling the base.
            base.Bind();
            bubbleShooter.ComboChangeEvent += OnComboChanged;
            bubbleShooter.boosterManager.SuperFillChangeEvent += OnSuperFillChanged;
            m_superButton.ClickEvent += OnSuperButtonClicked;
            m_vowelButton.onClick.AddListener(OnVowelButtonClicked);
            m_scaledSolveButton.onClick.AddListener(OnScaledSolveButtonClicked);

            if (m_boosterCheatButton)
            {
                m_boosterCheatButton.onClick.AddListener(BoosterCheatButtonClicked);
            }

            if (m_buyMoreBubblesButton)
            {
                m_buyMoreBubblesButton.onClick.AddListener(OnBuyMoreBubbblesClicked);
            }

            if (m_vowelBuyCheatButton)
            {
                m_vowelBuyCheatButton.onClick.AddListener(VowelBuyCheatButtonClicked);
            }

            if (m_superBuyCheatButton)
            {
                m_superBuyCheatButton.onClick.AddListener(SuperBuyCheatButtonClicked);
            }

            if (m_solveBuyCheatButton)
            {
                m_solveBuyCheatButton.onClick.AddListener(SolveBuyCheatButtonClicked);
            }
         
        }

        protected override void UnBind()
        {
            // Shooter-side handlers are removed only when the cast shooter exists. The button
            // listeners are removed in either case.
            if (bubbleShooter != null)
            {
                bubbleShooter.ComboChangeEvent -= OnComboChanged;
                bubbleShooter.boosterManager.SuperFillChangeEvent -= OnSuperFillChanged;
            }
            m_superButton.ClickEvent -= OnSuperButtonClicked;
            m_vowelButton.onClick.RemoveListener(OnVowelButtonClicked);
            m_scaledSolveButton.onClick.RemoveListener(OnScaledSolveButtonClicked);

            if (m_boosterCheatButton)
            {
                m_boosterCheatButton.onClick.RemoveListener(BoosterCheatButtonClicked);
            }

            if (m_buyMoreBubblesButton)
            {
                m_buyMoreBubblesButton.onClick.RemoveListener(OnBuyMoreBubbblesClicked);
            }
            base.UnBind();
        }

        void OnComboChanged(int newValue)
        {
            // The combo counter receives each new value directly.
            comboCounter.combo = newValue;
        }

        protected virtual void OnSuperFillChanged(float newValue)
        {
            // The SuperButton setter handles animation, sound and auto-activation before listeners
            // of SuperFillChangedEvent hear of the new value.
            m_superButton.fillAmount = newValue;

            if (SuperFillChangedEvent != null)
                SuperFillChangedEvent(newValue);
        }

        /// <summary>
        /// These handlers only forward clicks to subscribers. They are virtual so subclasses can
        /// act on the clicks themselves.
        /// </summary>
        protected virtual void OnSuperButtonClicked()
        {
            if (SuperButtonClickEvent != null)
                SuperButtonClickEvent();
        }

        protected virtual void OnVowelButtonClicked()
        {
            if (VowelButtonClickEvent != null)
                VowelButtonClickEvent();
        }

        protected virtual void OnScaledSolveButtonClicked()
        {
            if (ScaledSolveButtonClickEvent != null)
                ScaledSolveButtonClickEvent();
        }

        void Update()
        {
            m_superButton.interactable = bubbleShooter.boosterManager.isSuperActivatable && !bubbleShooter.bubbleShooter.bubbleLauncher.shooting;
            
            // The Button component is turned off while spin purchase is disabled and the fill is
            // below 1. Otherwise it is on unless superButtonLocked is set.
            if (!bubbleShooter.boosterManager.isSpinPurchaseEnabled && 
                bubbleShooter.boosterManager.superFill < 1.0f)
            {
                m_superButton.button.enabled = false;
                
            }
            else
            {
                m_superButton.button.enabled = !superButtonLocked;
            }

            // All three booster buttons share one rule, recomputed every frame.
            m_superButton.interactable = IsPurchaseAllowed();
            m_vowelButton.interactable = IsPurchaseAllowed();
            m_scaledSolveButton.interactable = IsPurchaseAllowed();

            // Escape, which Unity also reports for the Android back key, pauses only when the HUD
            // and its pause button are interactable and the game is not already paused.
            if (Input.GetKeyUp(KeyCode.Escape) && interactable && pauseButton.interactable && !bubbleShooter.bubbleShooter.paused)
                OnPauseClicked();
     
          

          
            
        }

        /// <summary>
        /// Purchases are blocked while letters are being revealed, after the board is cleared,
        /// while a bubble is being shot, or while shooter input is off. LetterSequenceController
        /// turns that input off while its banners play.
        /// </summary>
        bool IsPurchaseAllowed()
        {
            return !bubbleShooter.wordBoard.isRevealingLetters && !bubbleShooter.wordBoard.IsBoardCleared()
                   && !bubbleShooter.bubbleShooter.bubbleLauncher.shooting && bubbleShooter.bubbleShooter.inputEnabled;
        }

        /// <summary>
        /// Each of these SetActive methods shows either the real button or its locked placeholder,
        /// never both.
        /// </summary>
        public void ScaledSolveButtonSetActive(bool active)
        {
            m_scaledSolveButton.gameObject.SetActive(active);
            m_scaledSolveLockedGO.SetActive(!active);
        }

        public void SuperButtonSetActive(bool active)
        {
            m_superButton.gameObject.SetActive(active);
            m_superLockedGO.SetActive(!active);
            // Also switches the shooter's super fill effect on or off together with the button.
            bubbleShooter.SuperFillEffectActive = active;
        }

        public void VowelButtonSetActive(bool active)
        {
            m_vowelButton.gameObject.SetActive(active);
            m_vowelLockedGO.SetActive(!active);
        }

        public void BuyMoreBubblesButtonSetActive(bool active)
        {
            m_buyMoreBubblesButton.gameObject.SetActive(active);
        }

        /// <summary>
        /// Disables only the Button component, so the button stays visible but ignores clicks. The
        /// locked object is left as it is.
        /// </summary>
        public void VowelButtonSetLock(bool locked)
        {
            m_vowelButton.enabled = !locked;
        }

        /// <summary>
        /// Builds the cheat label from the index. Both −1 and 0 read Star 1, and any index outside
        /// −1 to 7 leaves just "Cheat - ".
        /// </summary>
        void UpdateBoosterCheatText()
        {
            string text = "Cheat - ";

            switch (m_boosterCheatButtonIndex)
            {
                case -1:
                case 0:
                    text += "Star 1";
                    break;

                case 1:
                    text += "Star 2";
                    break;

                case 2:
                    text += "Tiki 1";
                    break;

                case 3:
                    text += "Tiki 2";
                    break;

                case 4:
                    text += "Tiki 3";
                    break;

                case 5:
                    text += "BeachBall 1";
                    break;

                case 6:
                    text += "BeachBall 2";
                    break;

                case 7:
                    text += "Rainbow";
                    break;
            }

            // The label reference is optional. If it is missing, the built text is discarded.
            if (m_boosterCheatButtonText)
            {
                m_boosterCheatButtonText.text = text;
            }
        }

        void OnBuyMoreBubbblesClicked()
        {
            // Forwards to BuyMoreBubblesButtonClickEvent if anything has subscribed.
            if (BuyMoreBubblesButtonClickEvent != null)
                BuyMoreBubblesButtonClickEvent();
        }

        void BoosterCheatButtonClicked()
        {
        }

        void VowelBuyCheatButtonClicked()
        {
        }

        void SuperBuyCheatButtonClicked()
        {
        }

        void SolveBuyCheatButtonClicked()
        {
        }
    }
}
