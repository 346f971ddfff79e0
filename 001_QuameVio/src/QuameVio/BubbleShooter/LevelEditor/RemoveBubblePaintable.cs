/*
 * Clears every bubble at a grid position, both from the board and from the scene.
 */
namespace QuameVio.BubbleShooter.LevelEditor
{
    public class RemoveBubblePaintable : BasePaintable
    {
        public override void OnClick(LevelEditor levelEditor, VectorHex gridPosition)
        {
            // The cells are read before RemoveCells so their game objects can still be destroyed
            // after the board drops them.
            var cell = levelEditor.board.GetCells(gridPosition);

            levelEditor.board.RemoveCells(gridPosition);

            if (cell != null)
            {
                foreach (var iCell in cell)
                {
                    UnityEngine.Object.Destroy(iCell.gameObject);
                }
            }
        }
    }
}
