namespace QuameVio.ZallaVan
{
	/// <summary>
	/// How a level is played; level files store it by name.
	/// </summary>
	public enum GameMode
	{
		regular,
		bonusMode,
		scrolling,
		treasureHunt,
		treasureBonus,
		treasureScrolling,
	}
}
