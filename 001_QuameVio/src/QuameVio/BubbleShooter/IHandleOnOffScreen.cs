namespace QuameVio.BubbleShooter
{
	/// <summary>
	/// Told when the object scrolls into or out of the camera's view.
	/// </summary>
	public interface IHandleOnOffScreen
	{
		void HandleOnScreenEnter();
		void HandleOnScreenExit();
	}
}
