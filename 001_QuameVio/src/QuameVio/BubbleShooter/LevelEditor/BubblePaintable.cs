using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using QuameVio.BubbleShooter;

namespace QuameVio.BubbleShooter.LevelEditor
{
	[SelectionBase]
	public class BubblePaintable : BasePaintable
	{
		public int bubbleType;

		public override void OnClick(LevelEditor levelEditor, VectorHex gridPosition)
		{
			IBubble bubble = GetBubble(levelEditor);

			IBubble existingBubble = levelEditor.board.GetCell(gridPosition, bubble.layer);

			// Clicking a cell that already holds this bubble type on the same layer toggles
			// nothing in. The fresh instance is thrown away and the board is left unchanged.
			if (existingBubble != null && existingBubble.bubbleType == bubble.bubbleType)
			{
				// If we are attempting to replace a non-colored bubble with the same bubble type, we should simply destroy the bubble instead.
				// This is consistant behaviour with ColoredBubblePaintable. The only difference is that colored bubbles are allowed to replace
				// themselves with a different color.
				Destroy(bubble.gameObject);
				return;
			}

			SetCell(levelEditor.board, gridPosition, bubble);
		}

		protected virtual void SetCell(IBoard board, VectorHex gridPosition, IBubble bubble)
		{
			// Type 1 replaces only the bubble on its own layer. Every other type clears every
			// layer of the cell and destroys those objects before placing itself.
			if (bubble.bubbleType == 1)
			{
				//remove preexisting cell
				IBubble existingCell = board.GetCell(gridPosition, bubble.layer);
				if (existingCell != null)
				{
					board.RemoveCell(gridPosition, bubble.layer);
					Destroy(existingCell.gameObject);
				}

				//set a cell
				board.SetCell(gridPosition, bubble, bubble.layer);
			}
			else
			{
				List<IBubble> existingBubbles = board.GetCells(gridPosition);

				if (existingBubbles != null)
				{
					board.RemoveCells(gridPosition);

					foreach (IBubble _bubble in existingBubbles)
					{
						Destroy(_bubble.gameObject);
					}
				}

				board.SetCell(gridPosition, bubble, bubble.layer);
			}
		}

		/// <summary>
		/// Each call instantiates a new scene object. Callers must place it on the board or destroy
		/// it.
		/// </summary>
		protected virtual IBubble GetBubble(LevelEditor levelEditor)
		{
			// Throws if the database has no prefab for the type, or if the prefab has no IBubble
			// component.
			GameObject bubbleSource = levelEditor.bubbleDatabase.GetBubblePrefab(bubbleType);
			GameObject bubbleObject = Instantiate(bubbleSource);
			IBubble bubble = bubbleObject.GetComponent<IBubble>();
			bubble.board = levelEditor.board;
			bubble.bubbleType = bubbleType;
			return bubble;
		}

		public static IBubble GetBubble(LevelEditor levelEditor, int bubbleType)
		{
			GameObject bubbleSource = levelEditor.bubbleDatabase.GetBubblePrefab(bubbleType);
			GameObject bubbleObject = Instantiate(bubbleSource);
			IBubble bubble = bubbleObject.GetComponent<IBubble>();
			bubble.board = levelEditor.board;
			bubble.bubbleType = bubbleType;
			return bubble;
		}
	}
}
