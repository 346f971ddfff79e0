/*
 * Visibility flag of a prize window and the command that flips it.
 */
namespace QuameVio.Minimap
{
	public interface IPrizeWindowViewModel
	{
		bool IsPrizeWindowVisible { get; }
		void TogglePrizeWindow();
	}
}
