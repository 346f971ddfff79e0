namespace QuameVio.BubbleShooter
{
	/// <summary>
	/// A board bubble told about every shot that lands.
	/// </summary>
	public interface IHandleBubbleLanded
	{
		void OnBubbleLanded(IBubble bubble);
	}
}
