/*
 * Cycles difficulty Easy to Medium to Hard and back to Easy; any value outside those three also
 * returns Easy.
 */
namespace QuameVio.ZallaVan
{
	public static class MissionDifficultyEnumHelpers
	{
		public static MissionDifficultyEnum GetNextValue (MissionDifficultyEnum currentValue)
		{
			switch (currentValue) {
			case MissionDifficultyEnum.Easy:
				return MissionDifficultyEnum.Medium;

			case MissionDifficultyEnum.Medium:
				return MissionDifficultyEnum.Hard;

			case MissionDifficultyEnum.Hard:
			default:
				return MissionDifficultyEnum.Easy;
			}
		}
	}
}
