namespace QuameVio.BubbleShooter
{
	/// <summary>
	/// A board bubble told when any bubble starts and ends popping.
	/// </summary>
	public interface IHandleBubblePop
	{
		void OnBubblePopped(IBubble bubble);
		void OnBubblePopEnded(IBubble bubble);
	}
}
