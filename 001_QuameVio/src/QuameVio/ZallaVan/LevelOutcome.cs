namespace QuameVio.ZallaVan
{
	// How a level ended (UserLevelStats.FinishTracking).
	public enum LevelOutcome
	{
		WON,
		LOST,
		QUIT,
		ABANDON
	}
}
