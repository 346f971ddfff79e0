/*
 * The board-side state of the selection tool: whether it is on, the world corners of the drag box
 * (null when there is no drag), the mouse and the clipboard.
 */
using UnityEngine;

namespace QuameVio.BubbleShooter.LevelEditor
{
	public interface ILevelEditorBoardViewModel
	{
		ILevelEditor LevelEditor { get; }
		bool SelectionToolActive { get; }
		bool PasteNegativeSpace { get; }
		Vector2? SelectionStartWorldPosition { get; }
		Vector2? SelectionLastWorldPosition { get; }
		Vector3 CurrentMouseWorldPosition { get; }
		LevelEditorSelection Clipboard { get; }
	}
}
