namespace QuameVio.ZallaVan
{
	// What became of the solve-the-puzzle attempt in the current level (UserLevelStats).
	public enum SolveStatus
	{
		NOT_ATTEMPTED,
		CORRECT,
		INCORRECT
	}
}
