/*
 * Shows a reward chest that the player taps to reveal a currency reward and a confirm button. Each
 * intro resets the chest, its animator and the hidden reward. A chest click disables the chest,
 * shows the reward, fades the confirm button in, triggers the "Open" animation and raises
 * ChestClickedEvent. SetAdditionalNonCoinRewards fills the base popup's prize label and at most
 * one bonus slot from a gift list, through SetBooster, prizeLabel, bonusParent and bonusBoosters.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.ZallaVan
{
    public class RewardChestPopup : PurchaseSuccessfulPopup
    {
        public event System.Action ChestClickedEvent;
        [SerializeField] protected Button chestButton = default(Button);
        [SerializeField] protected Text infoText;
        [SerializeField] protected Animator chestAnimation = default(Animator);
        [SerializeField] protected GameObject currencyReward = default(GameObject);
        [SerializeField]
        private AudioClip claimSfx;
        [SerializeField] protected float fadeInTime = 1.0f;
        [SerializeField] private Text unlimitedHeartBonusBoosterText;

        public bool skipFade;

        public void SetAdditionalNonCoinRewards(GenericRewardJSONList gifts)
        {
            SetAdditionalNonCoinRewards(GenericRewardJSONList.ToArrayList(gifts));
        }
        /// <summary>
        /// The first gift is the main prize, and later gifts are only scanned for a booster type or
        /// an unlimited-heart amount; an empty list changes nothing.
        /// </summary>
        public void SetAdditionalNonCoinRewards(List<GenericRewardGiftInfo> gifts)
        {
            if (gifts.Count > 0)
            {
                // Every gift after the first is logged as a warning; index 0 is skipped.
                for (int i = 1; i < gifts.Count; i++)
                {
                    Debug.LogWarning(gifts[i].ToString());
                }

                int unlimitedHeartBonus = 0;
                TrackedBoosterType heartBoosterType = TrackedBoosterType.None;

                if (gifts.Count == 1)
                {
                    Debug.LogWarning(string.Empty);
                    SetBooster(gifts[0].rewardType, TrackedBoosterType.None);
                }
                else
                {
                    // Stops at the first extra gift whose GenericToTracked result is not None by
                    // pushing i past the end, and unlimitedHeartBonus keeps the last
                    // unlimited-heart amount seen up to that point. If no extra gift maps to a
                    // booster, heartBoosterType ends as None from the last gift checked.
                    for (int i = 1; i < gifts.Count; i++)
                    {
                        if (gifts[i].rewardType == GenericRewardType.UNLIMITED_HEART_HOURS)
                        {
                            unlimitedHeartBonus = gifts[i].amount;
                        }


                        heartBoosterType = TrackedBoosterTypeHelpers.GenericToTracked(gifts[i].rewardType);
                        if (heartBoosterType != TrackedBoosterType.None)
                        {
                            i = gifts.Count + 1;
                        }
                    }
                    SetBooster(gifts[0].rewardType, heartBoosterType);
                }

                if (gifts[0].rewardType == GenericRewardType.UNLIMITED_HEART_HOURS)
                {
                    // An unlimited-heart main prize is shown in minutes, so amount 30 gives "30
                    // Mins"; any other type shows the bare number.
                    prizeLabel = gifts[0].amount + " Mins";
                }
                else
                {
                    prizeLabel = gifts[0].amount.ToString();
                }

                // The heart bonus slot is used only when the scan found no tracked booster, so a
                // booster passed to SetBooster takes precedence over an unlimited-heart bonus.
                if (heartBoosterType == TrackedBoosterType.None)
                {
                    if (unlimitedHeartBonus > 0)
                    {
                        bonusParent.SetActive(true);
                        bonusBoosters[0].gameObject.SetActive(true);

                        unlimitedHeartBonusBoosterText.text = unlimitedHeartBonus + " Mins";
                    }
                }
            }
        }
        protected override void OnEnable()
        {
            base.OnEnable();
            if (chestButton)
            {
                chestButton.onClick.AddListener(OnChestClicked);
            }
        }

        /// <summary>
        /// Hiding the confirm button and reward on disable means a re-enabled popup does not start
        /// with them showing, even before ResetVisuals runs.
        /// </summary>
        protected override void OnDisable()
        {
            if (chestButton)
            {
                chestButton.onClick.RemoveListener(OnChestClicked);
            }
            if (confirmButton)
            {
                confirmButton.gameObject.SetActive(false);
            }
            if (currencyReward)
            {
                currencyReward.SetActive(false);
            }
            base.OnDisable();
        }

        protected override void OnIntroStart()
        {
            base.OnIntroStart();
            ResetVisuals();
        }

        protected override void OnOutroEnd()
        {
            base.OnOutroEnd();
            chestAnimation.gameObject.SetActive(false);
        }

        protected virtual void ResetVisuals()
        {
            confirmButton.gameObject.SetActive(false);
            currencyReward.SetActive(false);
            if (infoText != null)
            {
                infoText.gameObject.SetActive(true);
            }
            // Re-enabled here because OnChestClicked turns it off, so each showing allows one
            // chest click.
            chestButton.interactable = true;
            chestAnimation.gameObject.SetActive(true);
            chestAnimation.SetTrigger("Reset");
        }

        protected virtual void OnChestClicked()
        {
            // Disabled first so a second tap cannot open the chest again or raise
            // ChestClickedEvent twice.
            chestButton.interactable = false;
            OpenChest();
            if (chestAnimation)
            {
                chestAnimation.SetTrigger("Open");
            }
            if (ChestClickedEvent != null)
            {
                ChestClickedEvent();
            }
        }

        protected virtual void OpenChest()
        {
            confirmButton.gameObject.SetActive(true);
            currencyReward.SetActive(true);

            StartCoroutine(FadeInOkButton(fadeInTime));
            if(infoText!=null)
                infoText.gameObject.SetActive(false);

            if (claimSfx)
            {
                AudioManager.instance.PlaySoundEffect(claimSfx);
            }
        }

        protected virtual IEnumerator FadeInOkButton(float fadeTime)
        {
            // With skipFade set, the confirm button shown by OpenChest keeps its current colours
            // and interactable state.
            if(skipFade)
            {
                yield break;
            }
            confirmButton.interactable = false;
            Image okImage = confirmButton.GetComponent<Image>();
            Text okText = confirmButton.GetComponentInChildren<Text>();
            // Currency images are faded as plain white, so their own tint is replaced by white;
            // the currency text keeps its colour and only its alpha changes.
            Image[] currencyImages = currencyReward.GetComponentsInChildren<Image>();
            Text currencyText = currencyReward.GetComponentInChildren<Text>();

            Color imageColor = okImage.color;
            Color textColor = Color.black;
            if (okText != null)
            {
                textColor = okText.color;
            }
            Color currencyTextColor = currencyText.color;
            Color currencyColor = Color.white;

            float timeElapsed = 0;
            // One alpha, elapsed/fadeTime clamped to 0..1, drives every graphic, and the button
            // stays non-interactable until the loop ends.
            while (timeElapsed <= fadeTime)
            {
                float alpha = Mathf.Lerp(0, 1, Mathf.Clamp01(timeElapsed / fadeTime));
                imageColor.a = alpha;
                textColor.a = alpha;
                currencyColor.a = alpha;
                currencyTextColor.a = alpha;
                okImage.color = imageColor;
                if (okText != null)
                {
                    okText.color = textColor;
                }
                foreach (Image currencyImage in currencyImages)
                {
                    currencyImage.color = currencyColor;
                }
                currencyText.color = currencyTextColor;
                yield return new WaitForEndOfFrame();
                // Elapsed time advances by Time.fixedDeltaTime per rendered frame rather than by
                // the frame's real duration, so the fade counts frames: with fixedDeltaTime 0.02
                // and fadeTime 1 it lasts about 50 frames at any frame rate.
                timeElapsed += Time.fixedDeltaTime;
            }
            confirmButton.interactable = true;
        }
    }
}
