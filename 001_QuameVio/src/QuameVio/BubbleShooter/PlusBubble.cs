/*
 * A bubble that adds extra shots to the player's queue when popped and raises the on-screen
 * counter after a delay. Pop runs the base pop and then AwardAdditionalBubbles, unless
 * awardBubbleOnPop is off. The pop effect switches to the drop effect when the bubble was dropped
 * or gives no award. The queue and the counter label are each found once and shared by all
 * instances through static fields.
 */
using System.Collections;
using UnityEngine;

namespace QuameVio.BubbleShooter
{
    public class PlusBubble : BaseBubble, IHandleBubbleTouchBeforeActivation
    {
        [SerializeField]
        private GameObject artPrefab;

        [SerializeField]
        protected GameObject dropEffectPrefab;

        [SerializeField]
        protected GameObject actualPopEffectPrefab;

        public int additionalBubble = 3;
        public float addionalBubbleDelay = 0;

        private static BubbleQueue s_bubbleQueue;
        private static BubbleCounterLabel s_bubbleCounterLabel;

        public bool awardBubbleOnPop = true;

        private BubbleQueue bubbleQueue
        {
            get
            {
                // The lookup runs again whenever the cached reference is null, which in Unity also
                // covers a destroyed object.
                if(s_bubbleQueue == null)
                {
                    s_bubbleQueue = FindObjectOfType<BubbleQueue>();
                }
                return s_bubbleQueue;
            }
        }

        private BubbleCounterLabel bubbleCounterLabel
        {
            get
            {
                if(s_bubbleCounterLabel == null)
                {
                    s_bubbleCounterLabel = FindObjectOfType<BubbleCounterLabel>();
                }
                return s_bubbleCounterLabel;
            }
        }

        public virtual void OnBubbleTouchBeforeActivation(IBubble bubble)
        {
            if (!isPoppable)
            {
                return;
            }

            Pop();
        }

        public override void Pop()
        {
            base.Pop();

            if (awardBubbleOnPop)
            {
                AwardAdditionalBubbles();
            }
        }

        private int oldValue = 0;

        private void AwardAdditionalBubbles()
        {
            // The label is set back to its old value after the queue count rises. The displayed
            // number therefore only goes up when UpdateText adds the same amount after the delay.
            oldValue = bubbleCounterLabel.bubbleCount;
            bubbleQueue.bubbleCount += additionalBubble;
            bubbleCounterLabel.bubbleCount = oldValue;

            // With at least two shots left, the queue is topped up until it holds two bubbles. A
            // failed generation is logged and ends the loop, so it cannot spin forever.
            if (bubbleQueue.bubbleCount >= 2)
            {
                while (bubbleQueue.bubbles.Length < 2)
                {
                    bool generated = bubbleQueue.GenerateNextBubble(false);
                    if (!generated)
                    {
                        LogIt.Error(this, "Failed to generate bubble");
                        break;
                    }
                }
                bubbleQueue.Reposition();
            }

            StartCoroutine(UpdateText(addionalBubbleDelay));
        }

        /// <summary>
        /// Waits by summing frame times. With a delay of 0, the loop body never runs and the count
        /// is added at once, before the coroutine first yields.
        /// </summary>
        private IEnumerator UpdateText(float delay)
        {
            var elapsedTime = 0f;
            while(elapsedTime < delay)
            {
                elapsedTime += Time.deltaTime;
                yield return null;
            }
            bubbleCounterLabel.bubbleCount += additionalBubble;
        }

        protected override IEnumerator PopAnimationSequence()
        {
            if (isDropped || !awardBubbleOnPop)
            {
                popEffectPrefab = dropEffectPrefab;
            }
            else
            {
                popEffectPrefab = actualPopEffectPrefab;
            }
            return base.PopAnimationSequence();
        }

        public override void OnSpawn()
        {
            SetArt(artPrefab, artPlacement);
            // Reset on every spawn, since a pooled instance may have had it turned off.
            awardBubbleOnPop = true;
            base.OnSpawn();
        }

    }
}
