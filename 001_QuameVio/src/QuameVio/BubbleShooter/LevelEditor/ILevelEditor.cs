/*
 * Gives editor tools access to the bubble prefab database.
 */
namespace QuameVio.BubbleShooter.LevelEditor
{
	public interface ILevelEditor
	{
		IBubbleDatabase bubbleDatabase { get; }
	}
}
