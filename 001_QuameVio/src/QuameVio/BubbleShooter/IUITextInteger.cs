namespace QuameVio.BubbleShooter
{
	/// <summary>
	/// A text that shows a whole number.
	/// </summary>
	public interface IUITextInteger
	{
		int amount { get; set; }
	}
}
