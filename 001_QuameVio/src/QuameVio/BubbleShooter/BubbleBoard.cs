namespace QuameVio.BubbleShooter
{
	/// <summary>
	/// Layer numbers of the board by the names the scrolling shooter uses.
	/// </summary>
	public static class BubbleBoard
	{
		public static class Layer
		{
			public const int BUBBLE_GRID = 0;
			public const int FAKE_BUBBLE_GRID = 1;
		}
	}
}
