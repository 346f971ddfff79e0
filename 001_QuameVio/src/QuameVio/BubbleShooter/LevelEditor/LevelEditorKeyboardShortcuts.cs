/*
 * Polls the keyboard and mouse wheel every frame to drive level editor shortcuts. Holding Ctrl or
 * Left Alt swaps the editor's active paintable to a remove tool and restores the previous one on
 * release. Other keys toggle the grid or the background camera, or randomize, redraw or test the
 * level. W, S and the wheel scroll the board one row spacing per step, and held keys are throttled
 * by a short cooldown coroutine.
 */
using System.Collections;
using QuameVio.BubbleShooter;
using UnityEngine;
using Random = UnityEngine.Random;

namespace QuameVio.BubbleShooter.LevelEditor
{
	public class LevelEditorKeyboardShortcuts : MonoBehaviour
	{
		bool canScroll = true;

		public LevelEditor levelEditor;
		public SpriteRenderer background;

		bool holdingCtrl;
		bool holdingAlt;

		IPaintable lastPaintableBeforeCtrl;
		IPaintable lastPaintableBeforeAlt;

		public RemoveBubblePaintable m_removeBubblePaintable;
		public RemoveBubblePaintable removeBubblePaintable
		{
			get
			{
				if (!m_removeBubblePaintable)
				{
					m_removeBubblePaintable = FindObjectOfType<RemoveBubblePaintable>();
				}

				return m_removeBubblePaintable;
			}
		}

		public RemoveBubbleLayerPaintable m_removeBubbleLayerPaintable;
		public RemoveBubbleLayerPaintable removeBubbleLayerPaintable
		{
			get
			{
				if (!m_removeBubbleLayerPaintable)
				{
					m_removeBubbleLayerPaintable = FindObjectOfType<RemoveBubbleLayerPaintable>();
				}

				return m_removeBubbleLayerPaintable;
			}
		}

		void Update()
		{
			if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
			{
				// Remember the previous tool only when it is not already the remove tool, so later
				// frames with Ctrl still down don't overwrite it.
				if (levelEditor.activePaint1 != removeBubblePaintable)
				{
					lastPaintableBeforeCtrl = levelEditor.activePaint1;
				}

				levelEditor.activePaint1 = removeBubblePaintable;
				holdingCtrl = true;
			}
			else if (holdingCtrl)
			{
				levelEditor.activePaint1 = lastPaintableBeforeCtrl;
				holdingCtrl = false;
			}

			// Alt is ignored while Ctrl holds the remove tool, so Ctrl wins when both are pressed.
			if (!holdingCtrl)
			{
				if (Input.GetKey(KeyCode.LeftAlt))
				{
					if (levelEditor.activePaint1 != removeBubbleLayerPaintable)
					{
						lastPaintableBeforeAlt = levelEditor.activePaint1;
					}

					levelEditor.activePaint1 = removeBubbleLayerPaintable;
					holdingAlt = true;
				}
				else if (holdingAlt)
				{
					levelEditor.activePaint1 = lastPaintableBeforeAlt;
					holdingAlt = false;
				}
			}

			if (Input.GetKeyDown(KeyCode.R))
			{
				levelEditor.boardGridDrawer.isVisible = !levelEditor.boardGridDrawer.isVisible;
			}

			// Ctrl+V is excluded from the background camera toggle.
			if (!InputHelper.Ctrl && Input.GetKeyDown(KeyCode.V))
			{
				levelEditor.backgroundCamera.enabled = !levelEditor.backgroundCamera.enabled;
			}

			if (Input.GetKey(KeyCode.W) && canScroll)
			{
				ScrollBoardUp();
			}

			if (Input.GetKey(KeyCode.S) && canScroll)
			{
				ScrollBoardDown();
			}

			if (Input.GetKeyDown(KeyCode.Q))
			{
				levelEditor.Randomize();
			}

			if (Input.GetKeyDown(KeyCode.E))
			{
				levelEditor.Redraw();
			}

			if (Input.GetKeyDown(KeyCode.P))
			{
				levelEditor.Test();
			}

			float scroll = Input.GetAxis("Mouse ScrollWheel");
			// The wheel axis becomes whole steps of 0.1, clamped to two. For example 0.25 gives 2,
			// 0.5 gives 5 and then 2, and 0.05 gives 0. Wheel steps ignore canScroll.
			int mouseScrollDelta = (int)(scroll / 0.1f);
			mouseScrollDelta = Mathf.Clamp(mouseScrollDelta, -2, 2);
			if (mouseScrollDelta > 0)
			{
				for (int i = 0; i < mouseScrollDelta; i++)
				{
					ScrollBoardUp();
				}
			}
			if (mouseScrollDelta < 0)
			{
				mouseScrollDelta = Mathf.Abs(mouseScrollDelta);
				for (int i = 0; i < mouseScrollDelta; i++)
				{
					ScrollBoardDown();
				}
			}
		}

		private void ScrollBoardDown()
		{
			float moveAmount = levelEditor.board.verticalDistanceBetweenBubbles;
			float boardHeight = levelEditor.board.rowCount * levelEditor.board.verticalDistanceBetweenBubbles;
			float boardMinY = levelEditor.board.minY;
			float boardMaxY = levelEditor.board.maxY;
			float boardMaxHeight = boardMaxY - boardMinY;
			float n_minY = levelEditor.board.bubbleContainer.position.y - boardHeight;
			float n_maxY = levelEditor.board.bubbleContainer.position.y;
			// If the board is taller than the minY to maxY band, scrolling stops once its bottom
			// edge (container y minus rows times spacing) is above minY. Otherwise it stops before
			// the top would pass maxY. With spacing 0.5, 10 rows and a band of -3 to 3, the height
			// of 5 fits, so a container at 2.8 can't move to 3.3.
			if (boardHeight > boardMaxHeight)
			{
				if (n_minY > boardMinY)
				{
					return;
				}
			}
			else
			{
				if (n_maxY + moveAmount > boardMaxY)
				{
					return;
				}
			}

			levelEditor.board.bubbleContainer.position += Vector3.up * moveAmount;

			StopCoroutine(ScrollCooldown());
			StartCoroutine(ScrollCooldown());
		}

		private void ScrollBoardUp()
		{
			float moveAmount = levelEditor.board.verticalDistanceBetweenBubbles;
			float boardMaxY = levelEditor.board.maxY;
			float maxY = levelEditor.board.bubbleContainer.position.y;
			// Below maxY, two rows are inserted at index 0 and the container is lifted by two
			// spacings. After the one-row drop below, the net move is one row up: with spacing
			// 0.5, +1.0 then -0.5.
			if (maxY < boardMaxY)
			{
				int n_rows = 2;
				int rowIndex = 0;
				levelEditor.board.InsertRows(rowIndex, 2);
				levelEditor.board.bubbleContainer.position += Vector3.up * (n_rows * levelEditor.board.verticalDistanceBetweenBubbles);
			}

			for (int i = 0; i < 1; i++)
			{
				levelEditor.board.bubbleContainer.position -= Vector3.up * moveAmount;
			}

			StopCoroutine(ScrollCooldown());
			StartCoroutine(ScrollCooldown());
		}

		IEnumerator ScrollCooldown()
		{
			canScroll = false;
			yield return StartCoroutine(Timer(0.08333333333333333333334f));
			canScroll = true;
		}

		/// <summary>
		/// Accumulates scaled Time.deltaTime one frame at a time, so the wait lasts at least one
		/// frame and stalls while the time scale is zero.
		/// </summary>
		IEnumerator Timer(float delay)
		{
			float elapsedTime = 0;
			while (elapsedTime < delay)
			{
				elapsedTime += Time.deltaTime;
				yield return null;
			}
		}
	}
}
