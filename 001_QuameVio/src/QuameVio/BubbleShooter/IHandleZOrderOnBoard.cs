namespace QuameVio.BubbleShooter
{
	/// <summary>
	/// A bubble that sets its own sorting when it is placed on the board.
	/// </summary>
	public interface IHandleZOrderOnBoard
	{
		void HandleZOrderingOnBoard();
	}
}
