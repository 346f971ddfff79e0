/*
 * Empty marker interface that adds no members to the types implementing it.
 */
namespace QuameVio.ServerService
{
	public interface IService
	{
	}
}
