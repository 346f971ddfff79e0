namespace QuameVio.BubbleShooter
{
	/// <summary>
	/// Bubble type ids of the BubbleDatabase that the code compares against.
	/// </summary>
	public static class BubbleType
	{
		public const int Colored = 1;
	}
}
