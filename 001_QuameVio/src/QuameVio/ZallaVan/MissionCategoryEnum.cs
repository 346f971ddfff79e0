namespace QuameVio.ZallaVan
{
	// In the order MissionCategoryEnumHelpers.GetNextValue cycles through them.
	public enum MissionCategoryEnum
	{
		Social,
		Bubbles,
		Letters,
		Levels,
		Mastery,
		Supers,
		Missions
	}
}
