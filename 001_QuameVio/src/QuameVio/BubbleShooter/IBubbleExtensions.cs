namespace QuameVio.BubbleShooter
{
	public static class IBubbleExtensions
	{
		/// <summary>
		/// Schedules a pop after delay seconds without activating the bubble when it pops.
		/// </summary>
		public static void SchedulePop(this IBubble bubble, float delay)
		{
			bubble.SchedulePop(delay, false);
		}

		public static void SchedulePop(this IBubble bubble)
		{
			bubble.SchedulePop(0f, false);
		}
	}
}
