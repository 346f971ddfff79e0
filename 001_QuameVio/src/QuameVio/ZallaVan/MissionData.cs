/*
 * A serializable value type that holds one mission's id, category, difficulty, weight, type, goal
 * and reward kind. GetInstance is the single place where every field is set. GetClone and
 * GetDefault both build their results through GetInstance. ToString formats every field on one
 * line for logs.
 */
using System;

namespace QuameVio.ZallaVan
{

	[Serializable]
	public struct MissionData
	{
		// The Members
		public int MissionId;
		public MissionCategoryEnum Category;
		public MissionDifficultyEnum Difficulty;
		public int Weight;
		public MissionTypeEnum Type;
		public int Goal;
		public MissionRewardEnum RewardType;


		// STATIC

		public static MissionData GetInstance (
			int missionId,
			MissionCategoryEnum category,
			MissionDifficultyEnum difficulty,
			int weight,
			MissionTypeEnum type,
			int goal,
			MissionRewardEnum rewardType)
		{
			// Object initializer sets all seven fields, so nothing is left at its zero value.
			return new MissionData () { MissionId = missionId,
				Category = category,
				Difficulty = difficulty,
				Weight = weight,
				Type = type,
				Goal = goal,
				RewardType = rewardType
			};
		}

		/// <summary>
		/// Assigning a struct already copies its fields, so the result equals the input field for
		/// field; the copy is built through GetInstance like any other instance.
		/// </summary>
		public static MissionData GetClone (MissionData myClone)
		{
			return GetInstance (myClone.MissionId, myClone.Category, myClone.Difficulty,
				myClone.Weight, myClone.Type, myClone.Goal, myClone.RewardType);
		}

		public static MissionData GetDefault ()
		{
			// MissionDataJSON.GetDefault uses this record as the only mission in its fallback data
			// when a file is missing or fails validation.
			return GetInstance (
				-1,
				MissionCategoryEnum.Bubbles,
				MissionDifficultyEnum.Easy,
				1,
				MissionTypeEnum.PopOrDropAnyBubbles,
				10,
				MissionRewardEnum.EasyReward
			);
		}

		public override string ToString ()
		{
			return string.Format (@"[MissionData - MissionId={0}, Category={1}, Difficulty={2}, Weight={3}, Type={4}, Goal={5}, RewardType={6}]", MissionId,
				Category, Difficulty, Weight, Type, Goal, RewardType);
		}

	} // end MissionData


} // end namespace
