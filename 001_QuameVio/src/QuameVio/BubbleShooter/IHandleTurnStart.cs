/*
 * Implemented by objects that react when a shooter turn starts.
 */
namespace QuameVio.BubbleShooter
{
	public interface IHandleTurnStart
	{
		void OnTurnStart();
	}
}
