/*
 * Empty marker interface for model types; it declares no members.
 */
namespace QuameVio.Windowing
{
	public interface IModel
	{
	}
}
