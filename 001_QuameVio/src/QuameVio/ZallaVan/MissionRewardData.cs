/*
 * Describes one mission reward tier as six candidate rewards, each a quantity paired with a
 * weight, and picks one of them by a weighted random roll. GetInstance fills every field in
 * parameter order, GetClone rebuilds a copy through it, and GetDefault gives an easy tier offering
 * 50 coins at weight 35 or 30 unlimited-heart hours at weight 65. DoRewardRoll reads only the
 * quantity and weight fields, so RewardType just labels the tier.
 */
using UnityEngine;
using System.Collections.Generic;

namespace QuameVio.ZallaVan {
	public struct MissionRewardData
	{
		#region struct fields
		public MissionRewardEnum RewardType;
		/// <summary>
		/// Each quantity field is followed by its weight, and a candidate takes part in the roll
		/// only when both are above zero.
		/// </summary>
		public int Coins;
		public int CoinsWeight;
		public int GoldenSpins;
		public int GoldenSpinsWeight;
		public int PreGameSpin;
		public int PreGameSpinWeight;
		public int PreGameMoreBubbles;
		public int PreGameMoreBubblesWeight;
		public int PreGameSpellCheck;
		public int PreGameSpellCheckWeight;
		public int UnlimtiedHearts;
		public int UnlimtiedHeartsWeight;
		#endregion

		#region static instances 
		public static MissionRewardData GetInstance(MissionRewardEnum rewardType, int coins, int coinsWeight, int goldenSpins, int goldenSpinsWeight, int preGameSpin, int preGameSpinWeight, int preGameMoreBubbles, int preGameMoreBubblesWeight, int preGameSpellCheck, int preGameSpellCheckWeight, int unlimtiedHearts, int unlimtiedHeartsWeight) {
			MissionRewardData newMissionRewardData = new MissionRewardData ();
			newMissionRewardData.RewardType = rewardType;
			newMissionRewardData.Coins = coins;
			newMissionRewardData.CoinsWeight = coinsWeight;
			newMissionRewardData.GoldenSpins = goldenSpins;
			newMissionRewardData.GoldenSpinsWeight = goldenSpinsWeight;
			newMissionRewardData.PreGameSpin = preGameSpin;
			newMissionRewardData.PreGameSpinWeight = preGameSpinWeight;
			newMissionRewardData.PreGameMoreBubbles = preGameMoreBubbles;
			newMissionRewardData.PreGameMoreBubblesWeight = preGameMoreBubblesWeight;
			newMissionRewardData.PreGameSpellCheck = preGameSpellCheck;
			newMissionRewardData.PreGameSpellCheckWeight = preGameSpellCheckWeight;
			newMissionRewardData.UnlimtiedHearts = unlimtiedHearts;
			newMissionRewardData.UnlimtiedHeartsWeight = unlimtiedHeartsWeight;
			return newMissionRewardData;
		}
		/// <summary>
		/// A struct assignment already copies these fields; this builds the same copy through
		/// GetInstance.
		/// </summary>
		public static MissionRewardData GetClone(MissionRewardData myClone) {
			return GetInstance (myClone.RewardType, myClone.Coins, myClone.CoinsWeight, myClone.GoldenSpins, myClone.GoldenSpinsWeight, myClone.PreGameSpin, myClone.PreGameSpinWeight, myClone.PreGameMoreBubbles, myClone.PreGameMoreBubblesWeight, myClone.PreGameSpellCheck, myClone.PreGameSpellCheckWeight, myClone.UnlimtiedHearts, myClone.UnlimtiedHeartsWeight);
		}
		public static MissionRewardData GetDefault() {
			return GetInstance (MissionRewardEnum.EasyReward, 50, 35, 0, 0, 0, 0, 0, 0, 0, 0, 30, 65);
		}
		#endregion

		/// <summary>
		/// Builds parallel lists of the eligible rewards, their quantities and their running weight
		/// totals, rolls an integer in [0, total), and returns the first reward whose running total
		/// is greater than the roll. With the default tier the totals are 35 and 100, so rolls 0 to
		/// 34 give 50 coins and rolls 35 to 99 give 30 unlimited-heart hours.
		/// </summary>
		public void DoRewardRoll(out GenericRewardType rewardType, out int rewardQuantity) {
			// This fallback result stays in place when no candidate is eligible.
			rewardType = GenericRewardType.COINS;
			rewardQuantity = 1;

			List<int> cumulativeWeights = new List<int> ();
			List<GenericRewardType> potentialRewards = new List<GenericRewardType>();
			List<int> potentialRewardQuantities = new List<int>();
			// Running sum: each eligible entry adds its weight and then appends the new sum, so
			// the list only increases.
			int curCumulativeWeight = 0;

			if (this.CoinsWeight > 0 && this.Coins > 0) {
				potentialRewards.Add (GenericRewardType.COINS);
				potentialRewardQuantities.Add (this.Coins);
				curCumulativeWeight += this.CoinsWeight;
				cumulativeWeights.Add (curCumulativeWeight);
			}
			if (this.GoldenSpinsWeight > 0 && this.GoldenSpins > 0) {
				potentialRewards.Add (GenericRewardType.GOLDEN_SPINS);
				potentialRewardQuantities.Add (this.GoldenSpins);
				curCumulativeWeight += this.GoldenSpinsWeight;
				cumulativeWeights.Add (curCumulativeWeight);
			}
			if (this.PreGameSpinWeight > 0 && this.PreGameSpin > 0) {
				potentialRewards.Add (GenericRewardType.PREMIUM_SPIN_BOOSTER);
				potentialRewardQuantities.Add (this.PreGameSpin);
				curCumulativeWeight += this.PreGameSpinWeight;
				cumulativeWeights.Add (curCumulativeWeight);
			}
			if (this.PreGameMoreBubblesWeight > 0 && this.PreGameMoreBubbles > 0) {
				potentialRewards.Add (GenericRewardType.PLUS_BUBBLE_BOOSTER);
				potentialRewardQuantities.Add (this.PreGameMoreBubbles);
				curCumulativeWeight += this.PreGameMoreBubblesWeight;
				cumulativeWeights.Add (curCumulativeWeight);
			}
			if (this.PreGameSpellCheckWeight > 0 && this.PreGameSpellCheck > 0) {
				potentialRewards.Add (GenericRewardType.SPELL_CHECKER_BOOSTER);
				potentialRewardQuantities.Add (this.PreGameSpellCheck);
				curCumulativeWeight += this.PreGameSpellCheckWeight;
				cumulativeWeights.Add (curCumulativeWeight);
			}
			if (this.UnlimtiedHeartsWeight > 0 && this.UnlimtiedHearts > 0) {
				potentialRewards.Add (GenericRewardType.UNLIMITED_HEART_HOURS);
				potentialRewardQuantities.Add (this.UnlimtiedHearts);
				curCumulativeWeight += this.UnlimtiedHeartsWeight;
				cumulativeWeights.Add (curCumulativeWeight);
			}
			// All three lists grow together, so this check comes down to having at least one
			// eligible candidate with a positive total.
			if (potentialRewards.Count > 0 && potentialRewardQuantities.Count > 0 && cumulativeWeights.Count > 0 && curCumulativeWeight > 0) {
				// UnityEngine's integer Random.Range leaves out its upper bound, so the roll is
				// always below the last running total and some entry matches.
				int rRollResult = Random.Range (0, curCumulativeWeight);
				for (int i = 0; i < cumulativeWeights.Count; i++) {
					if (rRollResult < cumulativeWeights [i]) {
						rewardType = potentialRewards[i];
						rewardQuantity = potentialRewardQuantities[i];
						i = cumulativeWeights.Count+1;	// break out of for-loop with weighted result.
					}
				}
			}

		}

		public override string ToString ()
		{
			return string.Format ("[MissionRewardData - RewardType={0}, Coins={1}, CoinsWeight={2}, GoldenSpins={3}, GoldenSpinsWeight={4}, PreGameSpin={5}, PreGameSpinWeight={6}, PreGameMoreBubbles={7}, PreGameMoreBubblesWeight={8}, PreGameSpellCheck={9}, PreGameSpellCheckWeight={10}, UnlimtiedHearts={11}, UnlimtiedHeartsWeight={12}]", RewardType, Coins, CoinsWeight, GoldenSpins, GoldenSpinsWeight, PreGameSpin, PreGameSpinWeight, PreGameMoreBubbles, PreGameMoreBubblesWeight, PreGameSpellCheck, PreGameSpellCheckWeight, UnlimtiedHearts, UnlimtiedHeartsWeight);
		}
	}
}
