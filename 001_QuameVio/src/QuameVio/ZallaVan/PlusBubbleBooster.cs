/*
 * Extends the bubble booster with a timed refill. On activation it tops the visible queue up to
 * two bubbles, then keeps doing so for a computed number of delayed steps. The special bubble
 * insertion and its animation happen only when giveSpecialBubble is set; in that case
 * additionalBubble copies of bubbleType are inserted.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using QuameVio.BubbleShooter;

namespace QuameVio.ZallaVan
{
	public class PlusBubbleBooster : BubbleBooster
	{
		public float percent;
		public int additionalBubble;
		public bool giveSpecialBubble;
		public float delay = 0.1f;

		public override void Activate(bool skipAnimation = false)
		{
			StartCoroutine(AddBubblesOverTime());

			// The queue is topped up only while at least two bubbles remain. A generation failure
			// is logged and stops the loop.
			if (bubbleShooter.bubbleShooter.bubbleQueue.bubbleCount >= 2)
			{
				while (bubbleShooter.bubbleShooter.bubbleQueue.bubbles.Length < 2)
				{
					if (!bubbleShooter.bubbleShooter.bubbleQueue.GenerateNextBubble(false))
					{
						LogIt.Error(this, "Failed to generate bubble");
						break;
					}
				}
				
				bubbleShooter.bubbleShooter.bubbleQueue.Reposition();
				(bubbleShooter.bubbleShooter.bubbleLauncher as ZallaVanBubbleLauncher).SetBubbleAimLineForBubble(bubbleShooter.bubbleShooter.bubbleQueue.activeBubble.bubbleType); //GROSS
			}

			// Base Activate runs the overridden ReplaceBubbleInQueue and AnimationSequence below.
			base.Activate(skipAnimation);
		}

		protected IEnumerator AddBubblesOverTime()
		{
			//Add a couple more after
			int final = Mathf.CeilToInt((bubbleShooter.bubbleShooter.bubbleQueue.bubbleCount * percent / 100.0f)) + additionalBubble;
			
			for (int i = 0; i < final; i++)
			{
				yield return new WaitForSeconds(delay);
			
				if (bubbleShooter.bubbleShooter.bubbleQueue.bubbleCount >= 2)
				{
					while (bubbleShooter.bubbleShooter.bubbleQueue.bubbles.Length < 2)
					{
						if (!bubbleShooter.bubbleShooter.bubbleQueue.GenerateNextBubble(false))
						{
							LogIt.Error(this, "Failed to generate bubble");
							break;
						}
					}
					
					bubbleShooter.bubbleShooter.bubbleQueue.Reposition();
					
					(bubbleShooter.bubbleShooter.bubbleLauncher as ZallaVanBubbleLauncher).SetBubbleAimLineForBubble(bubbleShooter.bubbleShooter.bubbleQueue.activeBubble.bubbleType); //GROSS
				}
			}
		}

		protected override void ReplaceBubbleInQueue()
		{
			if (!giveSpecialBubble)
				return;

			base.ReplaceBubbleInQueue();

			//Add one more tutorial bubble.
			for (int i = 1; i < additionalBubble; i++)
			{
				bubbleShooter.bubbleShooter.bubbleQueue.InsertBubbleInQueue(bubbleType);
				(bubbleShooter.bubbleShooter.bubbleLauncher as ZallaVanBubbleLauncher).SetBubbleAimLineForBubble(bubbleType); //GROSS

				bubbleShooter.bubbleShooter.bubbleQueue.bubbleCount += 1;
				bubbleShooter.bubbleShooter.bubbleQueue.bubbleCount -= 1;
			}
		}

		protected override IEnumerator AnimationSequence()
		{
			if (!giveSpecialBubble)
				yield break;

			yield return StartCoroutine(base.AnimationSequence());
		}
	}
}
