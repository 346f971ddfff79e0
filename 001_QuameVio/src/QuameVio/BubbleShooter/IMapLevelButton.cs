/*
 * A map button for one level index, which can be locked or unlocked.
 */
namespace QuameVio.BubbleShooter
{
	public interface IMapLevelButton
	{
		int levelIndex { get; }
		bool locked { get; set; }
	}
}
