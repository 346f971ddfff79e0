/*
 * Named bubble type ids; NORMAL has the same value as BubbleType.Colored.
 */
namespace QuameVio.BubbleShooter
{
	public enum BubbleTypes
	{
		NORMAL = 1,
	}
}
