/*
 * Holds a reward as a type plus an amount, and turns an array of such rewards into display lines.
 * The struct is a plain value pair: GetInstance builds one, and GetClone rebuilds one from
 * another's fields. ToRewardStrings is an extension on arrays of the struct. It first reorders the
 * input into a fixed type order, keeping one entry per type. It then formats each entry with a
 * singular or plural template chosen by its amount, and each template wraps the number in a Unity
 * rich-text color tag before the reward name.
 */
using System;
using System.Collections.Generic;

namespace QuameVio.ZallaVan
{

    /// <summary>
    /// Serializable lets serializers store the two public fields; because this is a struct, every
    /// assignment or argument pass copies both fields.
    /// </summary>
    [Serializable]
    public struct GenericRewardGiftInfo 
    {
       public GenericRewardType rewardType;
        public int amount;


        /// <summary>
        /// Instance the specified boosterType and amount.
        /// </summary>
        /// <param name="boosterType">Booster type.</param>
        /// <param name="amount">Amount.</param>
        public static GenericRewardGiftInfo GetInstance(GenericRewardType boosterType, int amount)
        {
            // Starts from the default struct, with both fields zero, and sets both fields, so the
            // result depends only on the two arguments.
            GenericRewardGiftInfo g = new GenericRewardGiftInfo();
            g.rewardType = boosterType;
            g.amount = amount;
            return g;
        }

        /// <summary>
        /// Gets a clone of the specified gift info.
        /// </summary>
        /// <returns>The clone.</returns>
        /// <param name="myClone">My clone.</param>
        public static GenericRewardGiftInfo GetClone(GenericRewardGiftInfo myClone)
        {
            // Builds a new value from the source's two fields; because the type is a struct, this
            // gives the same result as a plain copy.
            return GenericRewardGiftInfo.GetInstance(
                myClone.rewardType,
                myClone.amount);
        }


        public override string ToString()
        {
            // Example: COINS with amount 50 prints "[GenericRewardGiftInfo] - rewardType=COINS,
            // amount=50".
            return string.Format("[GenericRewardGiftInfo] - rewardType={0}, amount={1}", this.rewardType, this.amount);
        }
    }


    public static class GenericRewardGiftInfoExtensions
    {
		/// <summary>
		/// Each pair of templates takes the amount as {0}, and the plural one is used when the
		/// amount is above 1. For example, COIN_KEY_PLURAL with 250 gives 250 inside the color tag
		/// followed by " coins".
		/// </summary>
		private const string COIN_KEY 					= "<color=#ffff00ff>+{0}</color> coin";
		private const string COIN_KEY_PLURAL			= "<color=#ffff00ff>+{0}</color> coins";
		private const string UNLIMITED_HEARTS_KEY 		= "<color=#ffff00ff>+{0} minute</color> Unlimited Lives Timer";
		private const string UNLIMITED_HEARTS_KEY_PLURAL= "<color=#ffff00ff>+{0} minutes</color> Unlimited Lives Timer";
		private const string MEAGSPIN_KEY 				= "<color=#ffff00ff>+{0}</color> Mega Spin";
		private const string MEAGSPIN_KEY_PLURAL 		= "<color=#ffff00ff>+{0}</color> Mega Spins";
		private const string PLUSBUBBLE_KEY 			= "<color=#ffff00ff>+{0}</color> Plus Bubble";
		private const string PLUSBUBBLE_KEY_PLURAL 		= "<color=#ffff00ff>+{0}</color> Plus Bubbles";
		private const string SPELLCHECK_KEY 			= "<color=#ffff00ff>+{0}</color> Star Blast";
		private const string SPELLCHECKS_KEY_PLURAL 	= "<color=#ffff00ff>+{0}</color> Star Blasts";
		private const string INGAMESPIN_KEY 			= "<color=#ffff00ff>+{0}</color> In Game Spin";
		private const string INGAMESPIN_KEY_PLURAL 		= "<color=#ffff00ff>+{0}</color> In Game Spins";
		private const string SOLVETHEPUZZLE_KEY 		= "<color=#ffff00ff>+{0}</color> Solve The Puzzle";
		private const string SOLVETHEPUZZLE_KEY_PLURAL 	= "<color=#ffff00ff>+{0}</color> Solve The Puzzles";
		private const string BUYAVOWEL_KEY 				= "<color=#ffff00ff>+{0}</color> Buy A Vowel";
		private const string BUYAVOWEL_KEY_PLURAL 		= "<color=#ffff00ff>+{0}</color> Buy A Vowels";
		private const string HEARTS_KEY 				= "<color=#ffff00ff>+{0}</color> Heart";
		private const string HEARTS_KEY_PLURAL 			= "<color=#ffff00ff>+{0}</color> Hearts";
		private const string GOLDENSPINS_KEY 			= "<color=#ffff00ff>+{0}</color> Golden Spin";
		private const string GOLDENSPINS_KEY_PLURAL 	= "<color=#ffff00ff>+{0}</color> Golden Spins";
        
        /// <summary>
        /// To the reward strings.
        /// </summary>
        /// <returns>The reward strings.</returns>
        public static string[] ToRewardStrings(this GenericRewardGiftInfo[] rewards)
        {
            // A null or empty input gives null rather than an empty array, so callers must handle
            // null.
            if (rewards == null || rewards.Length <= 0)
                return null;

            // Output order follows this list whatever the input order is, and a reward whose type
            // is not listed here is left out of the result.
            GenericRewardType[] rewardOrder = new GenericRewardType[] { 
                GenericRewardType.COINS, 
                GenericRewardType.UNLIMITED_HEART_HOURS,
                GenericRewardType.HEARTS,
				GenericRewardType.GOLDEN_SPINS,
                GenericRewardType.IN_GAME_VOWEL,
                GenericRewardType.IN_GAME_MEGA_SPIN,
                GenericRewardType.PREMIUM_SPIN_BOOSTER,
                GenericRewardType.PLUS_BUBBLE_BOOSTER,
                GenericRewardType.IN_GAME_SOLVE,
                GenericRewardType.SPELL_CHECKER_BOOSTER
            };

            List<GenericRewardGiftInfo> grgiL = new List<GenericRewardGiftInfo>();
            for(int i = 0; i < rewardOrder.Length; i++)
            {
                // Takes only the first reward of the current type, so several rewards of one type
                // yield a single line. Example: input [HEARTS 2, COINS 100, HEARTS 5] gives COINS
                // 100 and then HEARTS 2.
                for (int j = 0; j < rewards.Length; j++)
                {
                    if (rewardOrder[i] != rewards[j].rewardType)
                        continue;
                    grgiL.Add(GenericRewardGiftInfo.GetClone(rewards[j]));
                    // break, so it doesn't check same element again
                    j = rewards.Length + 1;
                }
            }

            // Replaces only the local parameter; the caller's array keeps its order and contents.
            rewards = grgiL.ToArray();

            int rewardCount = rewards.Length;
            string[] strArr = new string[rewardCount];
            for (int i = 0; i < rewardCount; ++i)
            {
                // Amounts above 1 pick the plural template, while 1, 0 or a negative amount pick
                // the singular. Example: HEARTS 1 gives the "Heart" text and HEARTS 3 gives the
                // "Hearts" text.
                bool isMoreThanOne = rewards[i].amount > 1;

                string str = "NOT FOUND ?";
                switch (rewards[i].rewardType)
                {
                case GenericRewardType.COINS:
                    str = ((isMoreThanOne) ? string.Format(COIN_KEY_PLURAL, rewards[i].amount) : string.Format(COIN_KEY, rewards[i].amount));
                    break;
                case GenericRewardType.HEARTS:
                        str = ((isMoreThanOne) ? string.Format(HEARTS_KEY_PLURAL, rewards[i].amount) : string.Format(HEARTS_KEY, rewards[i].amount));
                    break;
                // IN_GAME_MEGA_SPIN is shown with the In Game Spin templates, while
                // PREMIUM_SPIN_BOOSTER below uses the Mega Spin templates.
                case GenericRewardType.IN_GAME_MEGA_SPIN:
                        str = ((isMoreThanOne) ? string.Format(INGAMESPIN_KEY_PLURAL, rewards[i].amount) : string.Format(INGAMESPIN_KEY, rewards[i].amount));
                    break;
                case GenericRewardType.IN_GAME_SOLVE:
                        str = ((isMoreThanOne) ? string.Format(SOLVETHEPUZZLE_KEY_PLURAL, rewards[i].amount) : string.Format(SOLVETHEPUZZLE_KEY, rewards[i].amount));
                    break;
                case GenericRewardType.IN_GAME_VOWEL:
                        str = ((isMoreThanOne) ? string.Format(BUYAVOWEL_KEY_PLURAL, rewards[i].amount) : string.Format(BUYAVOWEL_KEY, rewards[i].amount));
                    break;
                case GenericRewardType.PLUS_BUBBLE_BOOSTER:
                        str = ((isMoreThanOne) ? string.Format(PLUSBUBBLE_KEY_PLURAL, rewards[i].amount) : string.Format(PLUSBUBBLE_KEY, rewards[i].amount));
                    break;
                case GenericRewardType.PREMIUM_SPIN_BOOSTER:
                        str = ((isMoreThanOne) ? string.Format(MEAGSPIN_KEY_PLURAL, rewards[i].amount) : string.Format(MEAGSPIN_KEY, rewards[i].amount));
                    break;
                case GenericRewardType.SPELL_CHECKER_BOOSTER:
                        str = ((isMoreThanOne) ? string.Format(SPELLCHECKS_KEY_PLURAL, rewards[i].amount) : string.Format(SPELLCHECK_KEY, rewards[i].amount));
                    break;
                case GenericRewardType.UNLIMITED_HEART_HOURS:
                        str = ((isMoreThanOne) ? string.Format(UNLIMITED_HEARTS_KEY_PLURAL, rewards[i].amount): string.Format(UNLIMITED_HEARTS_KEY, rewards[i].amount));
                    break;
                case GenericRewardType.GOLDEN_SPINS:
                        str = ((isMoreThanOne) ? string.Format(GOLDENSPINS_KEY_PLURAL, rewards[i].amount): string.Format(GOLDENSPINS_KEY, rewards[i].amount));
                    break;
                }
                // Each output index matches the reordered reward at the same index, so the array
                // length equals the number of distinct listed types found.
                strArr[i] = str;
            }
            return strArr;
        }
    }
}
