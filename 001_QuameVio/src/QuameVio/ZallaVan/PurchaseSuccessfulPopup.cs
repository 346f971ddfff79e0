/*
 * Shows the shared purchase-success popup with a prize amount, a localized description and icons
 * for the reward and for any bonus booster. Open fetches the popup by name from PopupService,
 * fills it through prizeLabel, SetType and SetBooster, subscribes the static confirm handler, then
 * opens it. Confirming runs ClosePurchaseSuccessPopup, which removes that handler, raises
 * OnCloseEvent once and clears its listeners, then closes the popup.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using QuameVio.Frameworks.Localization;
using QuameVio.BubbleShooter;

namespace QuameVio.ZallaVan
{
    public class PurchaseSuccessfulPopup : QuameVio.BubbleShooter.ConfirmPopup
    {
		#region Inspector Variables
#pragma warning disable 649 // Unassigned via Inspector
        /// <summary>
        /// Localized text whose field 0 holds the prize amount.
        /// </summary>
        [SerializeField] private TextWithFieldLocalizer prizeLabelUI;
        /// <summary>
        /// Reward icons indexed by the switch in SetBooster; GOLDEN_SPINS uses index 7, so at least
        /// eight entries are needed.
        /// </summary>
        [SerializeField] private Image[] boosters;

        [SerializeField]
        protected GameObject bonusParent;

        /// <summary>
        /// Bonus icons indexed up to 5 by SetBooster, so at least six entries are needed.
        /// </summary>
        [SerializeField]
        protected Image[] bonusBoosters;

        public TextWithFieldLocalizer descriptionLable;
        
#pragma warning restore 649 // Unassigned via Inspector
		#endregion

		#region Public Static
        /// <summary>
        /// Static, so listeners stay registered across openings until the next close raises and
        /// clears them.
        /// </summary>
        public static event Action OnCloseEvent;
        /// <summary>
        /// Reads and writes field 0 of the prize localizer.
        /// </summary>
        public string prizeLabel { get { return prizeLabelUI.fields[0]; } set { if (prizeLabelUI == null) { Debug.LogError("THe FUK"); } prizeLabelUI.SetField(0, value); } }
        #endregion

        #region Public Member Functions
        /// <summary>
        /// Chooses the body's localization id: the prize text when winnings is true, otherwise the
        /// purchase-success body.
        /// </summary>
        public void SetType(bool winnings)
        {
            if (winnings)
            {
                descriptionLable.id = "PurchaseSuccessful - PrizeText";
            }
            else
            {
                // Buying just tells them the purchase worked
                descriptionLable.id = "Purchase Success Popup - Body";
            }
        }

        public void SetBooster(GenericRewardType reward, TrackedBoosterType booster)
        {
            //ALL BOOSTERS
            for (int i = 0; i < boosters.Length; i++)
            {
                // Hides every reward icon first so only the one chosen below stays visible; reward
                // types not listed leave all icons hidden.
                boosters[i].gameObject.SetActive(false);
            }

            switch (reward)
            {
                case GenericRewardType.COINS:
                    boosters[0].gameObject.SetActive(true);
                    break;
                case GenericRewardType.UNLIMITED_HEART_HOURS:
                    boosters[1].gameObject.SetActive(true);
                    break;
                // IN_GAME_MEGA_SPIN and PREMIUM_SPIN_BOOSTER share icon 6.
                case GenericRewardType.IN_GAME_MEGA_SPIN:
                    boosters[6].gameObject.SetActive(true);
                    break;
                case GenericRewardType.IN_GAME_SOLVE:
                    boosters[3].gameObject.SetActive(true);
                    break;
                case GenericRewardType.IN_GAME_VOWEL:
                    boosters[4].gameObject.SetActive(true);
                    break;
                case GenericRewardType.PLUS_BUBBLE_BOOSTER:
                    boosters[2].gameObject.SetActive(true);
                    break;
                case GenericRewardType.PREMIUM_SPIN_BOOSTER:
                    boosters[6].gameObject.SetActive(true);
                    break;
                case GenericRewardType.SPELL_CHECKER_BOOSTER:
                    boosters[5].gameObject.SetActive(true);
                    break;
                case GenericRewardType.GOLDEN_SPINS:
                    boosters[7].gameObject.SetActive(true);
                    break;
                default:
                    break;
            }

            LogIt.Tom("Booster : " + booster, null);

            // TrackedBoosterType.None hides the whole bonus area; any other value shows it and
            // clears every bonus icon before picking one.
            if (booster == TrackedBoosterType.None)
            {
                bonusParent.SetActive(false);
            }
            else
            {
                bonusParent.SetActive(true);

                for (int i = 0; i < bonusBoosters.Length; i++)
                {
                    bonusBoosters[i].gameObject.SetActive(false);
                }

                switch (booster)
                {
                    // Both mega spin types use bonus icon 2; a type not listed keeps the bonus
                    // area visible with no icon.
                    case TrackedBoosterType.Pregame_MegaSpin:
                        bonusBoosters[2].gameObject.SetActive(true);
                        break;
                    case TrackedBoosterType.Pregame_PlusBubbles:
                        bonusBoosters[1].gameObject.SetActive(true);
                        break;
                    case TrackedBoosterType.Pregame_SpellCheck:
                        bonusBoosters[3].gameObject.SetActive(true);
                        break;
                    case TrackedBoosterType.Ingame_MegaSpin:
                        bonusBoosters[2].gameObject.SetActive(true);
                        break;
                    case TrackedBoosterType.Ingame_Solve:
                        bonusBoosters[4].gameObject.SetActive(true);
                        break;
                    case TrackedBoosterType.Ingame_Vowel:
                        bonusBoosters[5].gameObject.SetActive(true);
                        break;
                }
            }
        }
        #endregion

        #region Public Static Members
        public static void Open(int coinAmount, bool winnings = false, GenericRewardType reward = GenericRewardType.COINS, TrackedBoosterType booster = TrackedBoosterType.None)
        {
            var popup = PopupService.instance.GetPopup<PurchaseSuccessfulPopup>("PurchaseSuccessfulPopup");
            // A coinAmount of 1 leaves the prize label empty; any other amount shows the number
            // from AddCommasToNumber with a leading "+".
            if (coinAmount == 1)
            {
                popup.prizeLabel = string.Empty;
            }
            else
            {
                popup.prizeLabel = "+" + Utils.MiscUtils.AddCommasToNumber(coinAmount);
            }
            
            if (reward == GenericRewardType.UNLIMITED_HEART_HOURS)
            {
                // For unlimited heart hours, "m" is appended to the label just set.
                popup.prizeLabel = popup.prizeLabel + "m";
            }

            // Subscribed on every Open and removed in ClosePurchaseSuccessPopup, so each
            // open-and-confirm pair adds and removes one handler.
            popup.ConfirmEvent += OnPurchaseSuccessPopupConfirmClicked;
            popup.SetType(winnings);

            // Content is set before OpenPopup, so the popup opens already filled.
            popup.SetBooster(reward, booster);

            PopupService.instance.OpenPopup(popup);
        }
		#endregion

		#region Private Member Functions
        private static void OnPurchaseSuccessPopupConfirmClicked()
        {
            ClosePurchaseSuccessPopup();
        }
        private static void ClosePurchaseSuccessPopup()
        {
            // Uses the same name as Open, so it acts on whichever instance PopupService returns
            // for that name.
            var popup = PopupService.instance.GetPopup<PurchaseSuccessfulPopup>("PurchaseSuccessfulPopup");
            popup.ConfirmEvent -= OnPurchaseSuccessPopupConfirmClicked;

            if (OnCloseEvent != null)
            {
                // Listeners fire once and the event is then cleared, so callers must subscribe
                // again for the next popup.
                OnCloseEvent();
                OnCloseEvent = null;
            }

            PopupService.instance.ClosePopup(popup);
        }
        #endregion // Private Member Functions
    }
}
