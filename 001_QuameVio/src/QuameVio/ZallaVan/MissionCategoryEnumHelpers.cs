/*
 * Steps through mission categories in a fixed cycle: Social, Bubbles, Letters, Levels, Mastery,
 * Supers, then Missions. Missions has no case of its own, so it falls to the default and wraps
 * back to Social, as does any undefined value.
 */
namespace QuameVio.ZallaVan
{
	public static class MissionCategoryEnumHelpers
	{
		public static MissionCategoryEnum GetNextValue (MissionCategoryEnum currentValue)
		{
			switch (currentValue) {
			case MissionCategoryEnum.Social:
				return MissionCategoryEnum.Bubbles;

			case MissionCategoryEnum.Bubbles:
				return MissionCategoryEnum.Letters;

			case MissionCategoryEnum.Letters:
				return MissionCategoryEnum.Levels;

			case MissionCategoryEnum.Levels:
				return MissionCategoryEnum.Mastery;

			case MissionCategoryEnum.Mastery:
				return MissionCategoryEnum.Supers;

			case MissionCategoryEnum.Supers:
				return MissionCategoryEnum.Missions;

			default:
				return MissionCategoryEnum.Social;
			}
		}
	}
}
