/*
 * A level editor brush that gets clicks and hover enter, stay and exit on grid cells, and exposes
 * clickOnly and isHovering flags.
 */
namespace QuameVio.BubbleShooter.LevelEditor
{
	public interface IPaintable : INeedLevelEditorIcon
	{
		bool clickOnly { get; }
		bool isHovering { get; }

		void OnClick(LevelEditor levelEditor, VectorHex gridPosition);
		void OnHoverEnter(LevelEditor levelEditor, VectorHex gridPosition);
		void OnHoverStay(LevelEditor levelEditor, VectorHex gridPosition);
		void OnHoverExit(LevelEditor levelEditor);
	}
}
