namespace QuameVio.BubbleShooter
{
	/// <summary>
	/// What made a bubble pop.
	/// </summary>
	public enum PopCondition
	{
		None,
		BubbleThrown,
	}
}
