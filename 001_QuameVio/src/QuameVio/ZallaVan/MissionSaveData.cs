/*
 * Holds the saved state of one mission: its id, its progress, the rolled reward, whether that
 * reward was collected, and a start-time counter. AssignAsNewSave resets the entry for a mission
 * and rolls its reward from MissionManager's reward data for that mission's tier.
 * IsMissionComplete compares progress with the mission's goal, and GetRewardAsGenericReward turns
 * the stored reward into a reward package. GetDefault marks the entry as collected, so
 * IsMissionComplete reports false for it.
 */
using UnityEngine;
using System;

namespace QuameVio.ZallaVan {
	public struct MissionSaveData
	{
		#region struct fields
		public int MissionId;
		public int Progress;
		public GenericRewardType RewardType;
		public int RewardQuantity;
		public bool CollectedReward;
		public int MinsSinceStart;
		#endregion

		#region static instances 
		public static MissionSaveData GetInstance(int missionId, int progress, GenericRewardType rewardType, int rewardQuantity, bool collectedReward, int secondsSinceStart) {
			MissionSaveData newMissionSaveData = new MissionSaveData ();
			newMissionSaveData.MissionId = missionId;
			newMissionSaveData.Progress = progress;
			newMissionSaveData.RewardType = rewardType;
			newMissionSaveData.RewardQuantity = rewardQuantity;
			newMissionSaveData.CollectedReward = collectedReward;
			// The value is stored as given, with no unit conversion.
			newMissionSaveData.MinsSinceStart = secondsSinceStart;
			return newMissionSaveData;
		}
		public static MissionSaveData GetClone(MissionSaveData myClone) {
			return GetInstance(myClone.MissionId, myClone.Progress, myClone.RewardType, myClone.RewardQuantity, myClone.CollectedReward, myClone.MinsSinceStart);
		}
		public static MissionSaveData GetDefault() {
			return GetInstance(-1, -1, GenericRewardType.NONE, -1, true, 0);
		}
		#endregion

		/// <summary>
		/// MissionId must be set before RandomizeReward, which looks the mission up by it, and the
		/// analytics call runs after the roll so that it reports the new reward. Since this is a
		/// struct method, it changes only the copy it is called on.
		/// </summary>
		public void AssignAsNewSave(int missionId, bool reportAnalytics) {
			this.MissionId = missionId;
			this.Progress = 0;
			this.CollectedReward = false;
			this.MinsSinceStart = 0;
			RandomizeReward ();
			if (reportAnalytics) {
				MissionData curMissionData = MissionManager.Instance.GetMissionData (missionId);
				/* ANALYTICS CALL */
				Sony.Analytics.Mission_Event(Sony.Effector.STARTED, missionId, curMissionData.RewardType.ToString(), this.RewardQuantity + " " + this.RewardType.ToString(), this.MinsSinceStart, this.Progress, curMissionData.Goal);
			}
		}

		public bool IsMissionComplete() {
			MissionData curMissionData = MissionManager.Instance.GetMissionData (this.MissionId);
			// Returns false once CollectedReward is set, even when progress is past the goal.
			if (this.Progress >= curMissionData.Goal && !this.CollectedReward) {
				return true;
			}
			return false;
		}

		private void RandomizeReward() {
			MissionData curMissionData = MissionManager.Instance.GetMissionData (this.MissionId);
			// Checks that the lookup returned the requested mission; if not, it logs an error and
			// falls back to one coin.
			if (curMissionData.MissionId == this.MissionId) {
				// The roll writes straight into this struct's RewardType and RewardQuantity
				// through the out arguments.
				MissionManager.Instance.GetRewardData (curMissionData.RewardType).DoRewardRoll (out this.RewardType, out this.RewardQuantity);
			} else {
				Debug.LogError ( "RandomizeReward() - Failed.  Mission ID is invalid." );
				this.RewardType = GenericRewardType.COINS;
				this.RewardQuantity = 1;
			}
		}
		/// <summary>
		/// Starts from the default package and sets one field; reward types with no case, such as
		/// NONE, return the package unchanged.
		/// </summary>
		public GenericRewardJSONList GetRewardAsGenericReward() {
			GenericRewardJSONList rewardsPackage = GenericRewardJSONList.GetDefault ();
			switch (this.RewardType) {
			case GenericRewardType.COINS:
				rewardsPackage.coins = this.RewardQuantity;
				break;
			case GenericRewardType.GOLDEN_SPINS:
				rewardsPackage.goldenSpin = this.RewardQuantity;
				break;
			case GenericRewardType.HEARTS:
				rewardsPackage.hearts = this.RewardQuantity;
				break;
			case GenericRewardType.IN_GAME_MEGA_SPIN:
				rewardsPackage.inGameSpin = this.RewardQuantity;
				break;
			case GenericRewardType.IN_GAME_SOLVE:
				rewardsPackage.inGameSolve = this.RewardQuantity;
				break;
			case GenericRewardType.IN_GAME_VOWEL:
				rewardsPackage.inGameVowel = this.RewardQuantity;
				break;
			case GenericRewardType.PLUS_BUBBLE_BOOSTER:
				rewardsPackage.preGamePlusBubble = this.RewardQuantity;
				break;
			case GenericRewardType.PREMIUM_SPIN_BOOSTER:
				rewardsPackage.preGameSpin = this.RewardQuantity;
				break;
			case GenericRewardType.SPELL_CHECKER_BOOSTER:
				rewardsPackage.preGameSpellCheck = this.RewardQuantity;
				break;
			case GenericRewardType.UNLIMITED_HEART_HOURS:
				rewardsPackage.unlimitedHearts = this.RewardQuantity;
				break;
			}
			return rewardsPackage;	
		}

		public override string ToString ()
		{
			return string.Format ("[MissionSaveData - MissionId={0}, Progress={1}, RewardType={2}, RewardQuantity={3}, CollectedReward={4}, SecondsSinceStart={5}]", MissionId, Progress, RewardType, RewardQuantity, CollectedReward, MinsSinceStart);
		}
	}

}
