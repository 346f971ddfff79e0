/*
 * A level-editor brush that replaces a coloured bubble in a cell with a random-letter bubble. It
 * carries over the colour mask and randomisation settings and applies the brush's RandomIndex.
 * Cells without a ColoredBubble are ignored, and a message is logged.
 */
using UnityEngine;
using FullInspector;
using System;
using QuameVio.BubbleShooter;

namespace QuameVio.ZallaVan.LevelEditor
{
	public class RandomLetterBubblePaintable : QuameVio.BubbleShooter.LevelEditor.BubblePaintable
	{
		public int m_randomIndex;	

		public override void OnClick( QuameVio.BubbleShooter.LevelEditor.LevelEditor levelEditor, VectorHex gridPosition )
		{
			IBubble curBubble = levelEditor.board.GetCell(gridPosition);
			ColoredBubble colorInfo = curBubble as ColoredBubble;
			if(colorInfo == null)
			{
				DebugLogger.Log(GetType() + "Colored Bubble NULL->Return Early" );
				return;
			}

			RandomLetterBubble pLB = GetBubble(levelEditor) as RandomLetterBubble;
            pLB.bubbleColorMask = colorInfo.bubbleColorMask;
			pLB.isRandomizable = colorInfo.isRandomizable;
			// The remaining randomisation fields are copied only for randomizable sources,
			// followed by Normalize.
			if( pLB.isRandomizable == true )
			{
				pLB.randomType = colorInfo.randomType;
				pLB.colorRandomizer = colorInfo.colorRandomizer;
				pLB.isRandomComplement = colorInfo.isRandomComplement;
				pLB.randomComplementMethod = colorInfo.randomComplementMethod;

				pLB.Normalize();
			}

			pLB.RandomIndex = m_randomIndex;
			// The letter is always set to the code of 'A' (65), and wrongLetter is cleared,
			// whatever the old bubble held.
			pLB.letter = (int) 'A';
			pLB.wrongLetter = false;

			DebugLogger.Log(GetType() + "->Set Cell" );
			SetCell(levelEditor.board, gridPosition, pLB);
		}
	}
}
