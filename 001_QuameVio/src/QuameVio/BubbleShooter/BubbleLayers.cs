namespace QuameVio.BubbleShooter
{
	/// <summary>
	/// Board layer numbers.
	/// </summary>
	public static class BubbleLayers
	{
		public const int FrontBubble = 0;
	}
}
