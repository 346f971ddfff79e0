namespace QuameVio.BubbleShooter
{
	/// <summary>
	/// A board bubble told about every shot as it leaves the launcher.
	/// </summary>
	public interface IHandleBubbleThrown
	{
		void OnBubbleThrown(IBubble bubble);
	}
}
