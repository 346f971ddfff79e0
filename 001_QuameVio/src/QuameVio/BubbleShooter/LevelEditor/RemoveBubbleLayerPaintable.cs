/*
 * Strips layered bubbles from a grid position. Each ColoredBubble marked as a layer is rebuilt as
 * a bubble from its save data, and the layered one is removed and destroyed. Anything still left
 * above layer 0 is then removed.
 */
namespace QuameVio.BubbleShooter.LevelEditor
{
    public class RemoveBubbleLayerPaintable : BubblePaintable
    {
        public override void OnClick(LevelEditor levelEditor, VectorHex gridPosition)
        {
            var cell = levelEditor.board.GetCells(gridPosition);

            if (cell != null)
            {
                foreach (var iCell in cell)
                {
                    ColoredBubble coloredBubbleOrJewel = null;

                    if (iCell != null)
                    {
                        coloredBubbleOrJewel = iCell as ColoredBubble;
                    }

                    if (coloredBubbleOrJewel != null && coloredBubbleOrJewel.isLayer)
                    {
                        // The replacement is loaded from the layer bubble's save data. Its
                        // randomizer reference is copied across separately, before Normalize runs.
                        var saveData = coloredBubbleOrJewel.GetSaveData();
                        var bubble = GetBubble(levelEditor) as ColoredBubble;
                        bubble.Load(saveData);

                        if (bubble.isRandomizable)
                        {
                            bubble.colorRandomizer = coloredBubbleOrJewel.colorRandomizer;
                            bubble.Normalize();
                        }

                        levelEditor.board.RemoveCell(gridPosition, coloredBubbleOrJewel.layer);
                        UnityEngine.Object.Destroy(coloredBubbleOrJewel.gameObject);

                        SetCell(levelEditor.board, gridPosition, bubble);
                    }
                }
            }

            // The cells are read again because the first pass removed and set cells, so the
            // earlier list may no longer match the board.
            cell = levelEditor.board.GetCells(gridPosition);

            if (cell != null)
            {
                foreach (var iCell in cell)
                {
                    // Entries on layer 0 are kept; every entry on a higher layer is removed from
                    // the board and its object destroyed.
                    if (iCell.layer > 0)
                    {
                        levelEditor.board.RemoveCell(iCell.col, iCell.row, iCell.layer);
                        UnityEngine.Object.Destroy(iCell.gameObject);
                    }
                }
            }
        }
    }
}
