/*
 * Commands from the tool panel: toggle the selection tool, rotate or flip the clipboard, and
 * choose whether empty cells paste.
 */
namespace QuameVio.BubbleShooter.LevelEditor
{
	public interface IRightToolsPanelViewModel
	{
		bool SelectionToolActive { get; }
		bool PasteNegativeSpace { get; }

		void ToggleSelectionTool();
		void RotateSelectionClockwise();
		void RotateSelectionCounterClockwise();
		void FlipSelectionHorizontally();
		void FlipSelectionVertically();
		void SetPasteNegativeSpace(bool pasteNegativeSpace);
	}
}
