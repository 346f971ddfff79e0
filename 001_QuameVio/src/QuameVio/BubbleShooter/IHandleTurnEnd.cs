/*
 * Implemented by objects that react when a shooter turn ends.
 */
namespace QuameVio.BubbleShooter
{
	public interface IHandleTurnEnd
	{
		void OnTurnEnd();
	}
}
