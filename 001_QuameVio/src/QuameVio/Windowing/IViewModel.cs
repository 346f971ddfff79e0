/*
 * Empty marker interface for view model types; it declares no members.
 */
namespace QuameVio.Windowing
{
	public interface IViewModel
	{
	}
}
