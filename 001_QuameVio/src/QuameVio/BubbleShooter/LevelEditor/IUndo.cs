/*
 * TakeSnapshot records a state that Undo and Redo then step back and forward between.
 */
namespace QuameVio.BubbleShooter.LevelEditor
{
	public interface IUndo
	{
		void TakeSnapshot();
		void Undo();
		void Redo();
	}
}
