/*
 * Merges reward lists and applies them to the active save's PlayerData. CombineRewards folds
 * duplicate types into one gift each. GivePlayerRewards sends each gift to one place: free coins,
 * lives, the unlimited-lives checker or tracked booster stock. It then saves once at the end. The
 * JSON overload first turns a package into gifts, leaving out zero amounts, and then takes the
 * same path.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QuameVio.ZallaVan
{
	// Grants rewards to the active save and saves it.
	public static class GenericRewardManager
	{
		// One gift per reward type, in order of first appearance, with the amounts added up.
		public static GenericRewardGiftInfo[] CombineRewards(GenericRewardGiftInfo[] rewards)
		{
			List<GenericRewardGiftInfo> combined = new List<GenericRewardGiftInfo>();
			if (rewards == null)
			{
				return combined.ToArray();
			}

			foreach (GenericRewardGiftInfo reward in rewards)
			{
				// The search is a linear scan of the types collected so far. For example, [COINS
				// 10, HEARTS 1, COINS 5] gives [COINS 15, HEARTS 1].
				int index = combined.FindIndex(g => g.rewardType == reward.rewardType);
				if (index < 0)
				{
					combined.Add(GenericRewardGiftInfo.GetClone(reward));
				}
				else
				{
					// The entry is swapped for a new instance holding the sum rather than edited
					// in place.
					combined[index] = GenericRewardGiftInfo.GetInstance(reward.rewardType, combined[index].amount + reward.amount);
				}
			}
			return combined.ToArray();
		}

		public static void GivePlayerRewards(GenericRewardJSONList rewards)
		{
			GivePlayerRewards(GenericRewardJSONList.ToArrayList(rewards).ToArray());
		}

		// Coins are free coins, unlimited hearts are given in minutes, boosters go to the tracked
		// booster inventory.
		public static void GivePlayerRewards(GenericRewardGiftInfo[] rewards)
		{
			SaveService saveService = SaveService.instance;
			if (rewards == null || saveService == null)
			{
				Debug.LogError("GenericRewardManager.GivePlayerRewards() - no rewards or no save service.");
				return;
			}

			PlayerData playerData = saveService.playerData;
			foreach (GenericRewardGiftInfo reward in rewards)
			{
				switch (reward.rewardType)
				{
				case GenericRewardType.NONE:
					break;
				case GenericRewardType.COINS:
					playerData.freeCoinsReceived += reward.amount;
					break;
				case GenericRewardType.HEARTS:
					playerData.life += reward.amount;
					break;
				case GenericRewardType.UNLIMITED_HEART_HOURS:
					if (UnlimitedLivesChecker.Instance != null)
					{
						// Minutes become hours as a double: 90 gives 1.5.
						UnlimitedLivesChecker.Instance.AddUnlimitedHeartsTime(reward.amount / 60.0);
					}
					else
					{
						Debug.LogError("GenericRewardManager.GivePlayerRewards() - no UnlimitedLivesChecker for " + reward);
					}
					break;
				default:
					// Every other type, GOLDEN_SPINS and the in-game items included, is mapped to
					// a tracked booster and added to its quantity.
					playerData.ModifyTrackedBoosterQuantity(TrackedBoosterTypeHelpers.GenericToTracked(reward.rewardType), reward.amount);
					break;
				}
			}
			// Save runs once, after all rewards are applied. The early return above skips it.
			saveService.Save();
		}
	}
}
