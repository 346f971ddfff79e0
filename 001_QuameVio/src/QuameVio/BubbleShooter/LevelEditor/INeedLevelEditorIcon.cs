/*
 * Anything the level editor shows with an icon looked up by iconKey.
 */
namespace QuameVio.BubbleShooter.LevelEditor
{
	public interface INeedLevelEditorIcon
	{
		string iconKey { get; }
	}
}
