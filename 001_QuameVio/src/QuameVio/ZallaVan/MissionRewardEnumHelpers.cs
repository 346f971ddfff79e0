/*
 * Maps between mission reward tiers. GetNextValue steps from Easy to Medium, Hard and Meta, and
 * sends any other value, Meta included, back to Easy. GetRewardBasedOnDiffculty maps Easy and
 * Medium to their own tiers and every other difficulty to HardReward.
 */
using UnityEngine;

namespace QuameVio.ZallaVan {
	public static class MissionRewardEnumHelpers 
	{	
		public static MissionRewardEnum GetNextValue(MissionRewardEnum currentValue) {
			switch (currentValue) {
			case MissionRewardEnum.EasyReward:
			return MissionRewardEnum.MediumReward;
			case MissionRewardEnum.MediumReward:
				return MissionRewardEnum.HardReward;
			case MissionRewardEnum.HardReward:
				return MissionRewardEnum.MetaReward;
			default:
				return MissionRewardEnum.EasyReward;
			}
		}
		public static MissionRewardEnum GetRewardBasedOnDiffculty(MissionDifficultyEnum curDiffculty) {
			switch (curDiffculty) {
			case MissionDifficultyEnum.Easy:
				return MissionRewardEnum.EasyReward;
			case MissionDifficultyEnum.Medium:
				return MissionRewardEnum.MediumReward;
			default:
				return MissionRewardEnum.HardReward;
			}
		}
	}

}
