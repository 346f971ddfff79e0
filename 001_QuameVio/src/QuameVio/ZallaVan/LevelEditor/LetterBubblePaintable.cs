/*
 * A level-editor brush that turns a coloured bubble already in a cell into a letter bubble. The
 * new bubble keeps the old colour mask and randomisation settings, then takes this brush's letter
 * and wrongLetter flag. Empty cells and cells that don't hold a ColoredBubble are left unchanged.
 */
using UnityEngine;
using FullInspector;
using System;
using QuameVio.BubbleShooter;

namespace QuameVio.ZallaVan.LevelEditor{
	public class LetterBubblePaintable : QuameVio.BubbleShooter.LevelEditor.BubblePaintable {
		/// <summary>
		/// The letter is stored as an int character code.
		/// </summary>
		public int letter;
		public bool wrongLetter;
		
		public override void OnClick(QuameVio.BubbleShooter.LevelEditor.LevelEditor levelEditor, VectorHex gridPosition)
		{
			IBubble curBubble = levelEditor.board.GetCell(gridPosition);
			ColoredBubble colorInfo = curBubble as ColoredBubble;
			// Without a coloured bubble there is no colour to copy, so painting is ignored.
			if(colorInfo == null)
			{
				DebugLogger.Log(GetType() + "Colored Bubble NULL->Return Early" );
				return;
			}
			
			LetterBubble pLB = GetBubble(levelEditor) as LetterBubble;
            pLB.bubbleColorMask = colorInfo.bubbleColorMask;
			pLB.isRandomizable = colorInfo.isRandomizable;
			// Randomisation details are copied only when the source is randomizable, and Normalize
			// is then called on the new bubble.
			if( pLB.isRandomizable == true )
			{
				pLB.randomType = colorInfo.randomType;
				pLB.colorRandomizer = colorInfo.colorRandomizer;
				pLB.isRandomComplement = colorInfo.isRandomComplement;
				pLB.randomComplementMethod = colorInfo.randomComplementMethod;

				pLB.Normalize();
			}

			pLB.letter = letter;
			pLB.wrongLetter = wrongLetter;

			DebugLogger.Log(GetType() + "->Set Cell" );
			// SetCell replaces the coloured bubble with the new letter bubble at the same
			// position.
			SetCell(levelEditor.board, gridPosition, pLB);
		}
	}
}
