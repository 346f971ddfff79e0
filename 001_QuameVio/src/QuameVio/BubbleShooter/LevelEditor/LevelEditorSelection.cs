namespace QuameVio.BubbleShooter.LevelEditor
{
	// Cells are relative to the selection's top-left cell, which sits at VectorHex.Zero; the
	// "col"/"row" of each bubble's data are relative the same way.
	public struct LevelEditorSelection
	{
		public VectorHex[] SelectionPositions;
		public BubbleTypeBubbleDataPair[] BubbleData;

		public LevelEditorSelection(VectorHex[] selectionPositions, BubbleTypeBubbleDataPair[] bubbleData)
		{
			SelectionPositions = selectionPositions;
			BubbleData = bubbleData;
		}
	}
}
