/*
 * Shows a popup that lists several rewards, granting them to the player as soon as Init runs.
 */
using UnityEngine;
using UnityEngine.UI;

using QuameVio.BubbleShooter.SaveData;
using QuameVio.BubbleShooter.Maps;
using QuameVio.BubbleShooter;


namespace QuameVio.ZallaVan
{
    public class MultiRewardPopup : ConfirmPopup
    {
        #region Inspector Variables
#pragma warning disable 649 // Assigned via Inspector
        [SerializeField] private Animator m_animator;
        [SerializeField] private Text[] m_text;
#pragma warning restore 649
        #endregion

        #region Public Members
        public void Init(GenericRewardGiftInfo[] boosterGifts)
        {
            // Null or empty input is replaced with a single coin, so the popup always grants and
            // shows something.
            if (boosterGifts == null || boosterGifts.Length == 0)
            {
                Debug.LogError("MutliRewardPopup::Init() called with invalid rewards.  Giving them 1 coin.");
                boosterGifts = new GenericRewardGiftInfo[]{ GenericRewardGiftInfo.GetInstance(GenericRewardType.COINS, 1) };
            }

            // The merged list is used both for granting and for display.
            boosterGifts = GenericRewardManager.CombineRewards(boosterGifts);
            GenericRewardManager.GivePlayerRewards(boosterGifts);
            string[] rewardStrings = boosterGifts.ToRewardStrings();
            if (rewardStrings == null)
            {
                rewardStrings = new string[0];
            }

            int rewardCount = rewardStrings.Length;
            // The text slots cap the count shown: five reward strings with three slots sends 3 to
            // the animator and fills slots 0 to 2, while all five rewards are still granted.
            if (rewardCount > m_text.Length)
            {
                rewardCount = m_text.Length;
            }

            m_animator.SetInteger("Rewards", rewardCount);
            for (int rewardIndex = 0; rewardIndex < rewardCount; rewardIndex++)
            {
                m_text[rewardIndex].text = rewardStrings[rewardIndex];
            }
        }
		#endregion
    }
}
