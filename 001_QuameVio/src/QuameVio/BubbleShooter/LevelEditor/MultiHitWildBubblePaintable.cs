/*
 * A level-editor brush that places a multi-hit wildcard bubble with the configured life count. If
 * the target cell's layer already holds one, it only resets that bubble's lives.
 */
using UnityEngine;
using FullInspector;

namespace QuameVio.BubbleShooter.LevelEditor{
	public class MultiHitWildBubblePaintable : BubblePaintable {
		public int liveStates;
		public override void OnClick(LevelEditor levelEditor, VectorHex gridPosition)
		{
			ZallaVan.MultiHitWildcardBubble wb = GetBubble(levelEditor) as ZallaVan.MultiHitWildcardBubble;

			// The cell is looked up on the new bubble's own layer, so bubbles on other layers
			// don't count as a match.
			IBubble gridBubble = levelEditor.board.GetCell( gridPosition, wb.layer );

			if( gridBubble == null || !(gridBubble is ZallaVan.MultiHitWildcardBubble ) )
			{
				wb.LivesLeft = liveStates;
				SetCell(levelEditor.board, gridPosition, wb);
			}
			else
			{
				ZallaVan.MultiHitWildcardBubble mhwb = gridBubble as ZallaVan.MultiHitWildcardBubble;
				mhwb.LivesLeft = liveStates;
				// In this branch the bubble from GetBubble is never placed, so its object is
				// destroyed.
				Destroy( wb.gameObject );

			}
		}
	}
}
