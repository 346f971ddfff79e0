/*
 * Value type that names a difficulty for each of three mission slots, together with an integer
 * weight. GetInstance fills the fields, GetClone copies them, and GetDefault gives Easy, Easy,
 * Hard with weight 1.
 */
using UnityEngine;

namespace QuameVio.ZallaVan {
	public struct MissionSlotConfig
	{
		#region struct fields
		public MissionDifficultyEnum Slot1Difficulty;
		public MissionDifficultyEnum Slot2Difficulty;
		public MissionDifficultyEnum Slot3Difficulty;
		/// <summary>
		/// Nothing in this struct reads the weight; it is only stored, copied and printed.
		/// </summary>
		public int Weight;
		#endregion

		#region static instances 
		public static MissionSlotConfig GetInstance(MissionDifficultyEnum slot1Difficulty, MissionDifficultyEnum slot2Difficulty, MissionDifficultyEnum slot3Difficulty, int weight) {
			MissionSlotConfig newMissionSlotConfig = new MissionSlotConfig ();
			newMissionSlotConfig.Slot1Difficulty = slot1Difficulty;
			newMissionSlotConfig.Slot2Difficulty = slot2Difficulty;
			newMissionSlotConfig.Slot3Difficulty = slot3Difficulty;
			newMissionSlotConfig.Weight = weight;
			return newMissionSlotConfig;
		}
		/// <summary>
		/// A struct assignment already copies these fields; this rebuilds the same values through
		/// GetInstance.
		/// </summary>
		public static MissionSlotConfig GetClone(MissionSlotConfig myClone) {
			return GetInstance(myClone.Slot1Difficulty, myClone.Slot2Difficulty, myClone.Slot3Difficulty, myClone.Weight);
		}
		public static MissionSlotConfig GetDefault() {
			return GetInstance(MissionDifficultyEnum.Easy, MissionDifficultyEnum.Easy, MissionDifficultyEnum.Hard, 1);
		}
		#endregion

		public override string ToString ()
		{
			return string.Format ("[MissionSlotConfig] - Slot1Difficulty={0}, Slot2Difficulty={1}, Slot3Difficulty={2}, Weight={3}", Slot1Difficulty, Slot2Difficulty, Slot3Difficulty, Weight);
		}
	}

}
