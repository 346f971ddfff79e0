/*
 * Shows a purchase reward as a chest the player opens. The intro resets the controls: the chest is
 * clickable, and the confirm button and treasure image are hidden. Clicking the chest locks it and
 * plays the "Open" trigger. It also raises ChestClickedEvent and starts a timed sequence that
 * reveals the treasure and then presses the confirm button itself. The treasureEarned setter
 * pushes the item's sprite into treasureImage. SetAdditionalNonCoinRewards fills the minutes label
 * and shows the heart icon only for unlimited-heart rewards.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;

namespace QuameVio.ZallaVan
{
    public class TreasureRewardPopup : PurchaseSuccessfulPopup
    {
        [SerializeField]
        protected Button chestButton;

        [SerializeField]
        protected Text infoText;

        [SerializeField]
        protected Animator chestAnimation;

        [SerializeField]
        AudioClip claimSfx;

        [SerializeField]
        protected Image treasureImage;

        [SerializeField]
        protected Text additionalRewardsText;

        [SerializeField]
        protected GameObject heartGameObject;

        TreasureData m_treasureEarned;

        [SerializeField]
        protected float fadeInTime = 1f;

        public TreasureData treasureEarned
        {
            get
            {
                return m_treasureEarned;
            }
            set
            {
                m_treasureEarned = value;

                // A null value keeps whatever sprite the image already had.
                if (m_treasureEarned != null)
                {
                    treasureImage.sprite = m_treasureEarned.itemTexture;
                }
            }
        }

        public void SetAdditionalNonCoinRewards(GenericRewardJSONList gifts) { SetAdditionalNonCoinRewards(GenericRewardJSONList.ToArrayList(gifts)); }

        public void SetAdditionalNonCoinRewards(List<GenericRewardGiftInfo> gifts)
        {
            // The heart stays hidden and the label empty unless an UNLIMITED_HEART_HOURS gift is
            // found. With several such gifts, the last one wins, so amounts 30 then 60 give "+60
            // Mins".
            heartGameObject.SetActive(false);
            string newText = string.Empty;

            if (gifts.Count > 0)
            {
                for (int i = 0; i < gifts.Count; i++)
                {
                    if (gifts[i].rewardType == GenericRewardType.UNLIMITED_HEART_HOURS)
                    {
                        newText = "+" + gifts[i].amount + " Mins";
                        heartGameObject.SetActive(true);
                    }
                }
            }

            additionalRewardsText.text = newText;
        }

        /// <summary>
        /// Net result: confirm button hidden, info text shown, treasure image hidden, chest button
        /// clickable and the chest animator back at its "Reset" state.
        /// </summary>
        protected void Reset()
        {
            if (confirmButton != null)
            {
                confirmButton.gameObject.SetActive(false);
            }

            if (infoText != null)
            {
                infoText.gameObject.SetActive(false);
            }

            if (treasureImage != null)
            {
                treasureImage.gameObject.SetActive(false);
            }

            if (chestButton != null)
            {
                chestButton.interactable = true;
            }

            if (chestAnimation != null)
            {
                chestAnimation.SetTrigger("Reset");
            }

            confirmButton.gameObject.SetActive(false);

            if (infoText != null)
            {
                infoText.gameObject.SetActive(true);
            }

            chestButton.interactable = true;
        }

        protected void OpenChest()
        {
            confirmButton.gameObject.SetActive(true);
            StartCoroutine(FadeInOkButton(fadeInTime));
        }

        protected IEnumerator FadeInOkButton(float fadeTime)
        {
            // With the default fadeInTime of 1, the image appears 0.75 s after the chest click and
            // the confirm click fires 2 s after that, about 2.75 s in total.
            yield return StartCoroutine(CoroutineUtil.WaitForRealSeconds(fadeInTime * .75f));
            treasureImage.gameObject.SetActive(true);
            yield return StartCoroutine(CoroutineUtil.WaitForRealSeconds(2f));
            // Invoking onClick runs the confirm button's listeners exactly as a player tap would.
            confirmButton.onClick.Invoke();
        }

        public event Action ChestClickedEvent;

        protected override void OnEnable()
        {
            base.OnEnable();

            // Adding here and removing in OnDisable keeps one listener per enable, so reopening
            // the popup doesn't stack chest handlers.
            if (chestButton)
            {
                chestButton.onClick.AddListener(OnChestClicked);
            }
        }

        protected override void OnDisable()
        {
            if (chestButton)
            {
                chestButton.onClick.RemoveListener(OnChestClicked);
            }

            // Hiding confirm on disable means the next showing starts without it.
            if (confirmButton)
            {
                confirmButton.gameObject.SetActive(false);
            }

            base.OnDisable();
        }

        protected override void OnIntroStart()
        {
            base.OnIntroStart();
            Reset();
        }

        protected virtual void OnChestClicked()
        {
            // Locking the chest first stops a second click from restarting the reveal sequence.
            chestButton.interactable = false;
            OpenChest();

            if (chestAnimation)
            {
                chestAnimation.SetTrigger("Open");
            }

            if (null != ChestClickedEvent)
            {
                ChestClickedEvent();
            }
        }
    }

}
