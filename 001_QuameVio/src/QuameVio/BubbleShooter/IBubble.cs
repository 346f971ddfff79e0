/*
 * Declares what the board and the shooter need from a bubble: its Unity objects, its type and
 * colour mask, its cell and layer, its pop and drop state, and its lifecycle events. As an
 * ISaveable it is rebuilt from key/value data; the level editor sets Position, board and
 * bubbleType before it calls Load.
 */
using System;
using UnityEngine;

namespace QuameVio.BubbleShooter
{
	/// <summary>
	/// A bubble on the board, in the queue or in flight.
	/// </summary>
	public interface IBubble : ISaveable
	{
		GameObject gameObject { get; }
		GameObject bubbleArt { get; }
		Collider2D collider2d { get; }
		IBoard board { get; set; }

		int bubbleType { get; set; }
		BubbleColorMask bubbleColorMask { get; set; }

		/// <summary>
		/// Position and col/row name the same cell; when the editor pastes, it writes col and row
		/// into the data it loads as well.
		/// </summary>
		VectorHex Position { get; set; }
		int col { get; set; }
		int row { get; set; }
		int layer { get; }

		bool isAnchor { get; set; }
		bool isPoppable { get; }
		bool isPopped { get; }
		bool isDropped { get; }
		bool isScheduledToPop { get; }
		int popScore { get; }
		PopCondition wasPoppedBy { get; set; }

		event Action<IBubble> PopEvent;
		event Action<IBubble> PopEndEvent;
		event Action<IBubble> PopScheduledEvent;
		event Action<IBubble> DropEvent;
		event Action<IBubble> DropEndEvent;
		event Action<IBubble> LockEvent;
		event Action<IBubble> UnlockEvent;

		void SchedulePop(float delay, bool activateUponPop);
		void Pop();
		void Drop();
		void Activate();
		void AddLock();
		void RemoveLock();
	}
}
