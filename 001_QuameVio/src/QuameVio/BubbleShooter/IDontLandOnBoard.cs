namespace QuameVio.BubbleShooter
{
	/// <summary>
	/// A shot that acts while flying and never lands; its flight ends once isDone is true.
	/// </summary>
	public interface IDontLandOnBoard
	{
		bool isDone { get; }
	}
}
