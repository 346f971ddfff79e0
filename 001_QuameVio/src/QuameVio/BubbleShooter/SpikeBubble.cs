/*
 * A spike that pops any colored bubble touching it after activation, unless that bubble is already
 * popped or scheduled to pop. Its lock count is set to 1 after base.OnSpawn has run.
 */
using System.Linq.Expressions;
using UnityEngine;

namespace QuameVio.BubbleShooter
{
    public class SpikeBubble : BaseBubble, IHandleBubbleTouchAfterActivation
    {
        [SerializeField]
        private GameObject artPrefab;

        public virtual void OnBubbleTouchAfterActivation(IBubble bubble)
        {
            if (bubble.isPopped || bubble.isScheduledToPop) { return; }
            if (bubble.bubbleType != BubbleType.Colored) { return; }

            bubble.Pop();
        }

        public override void OnSpawn()
        {
            SetArt(artPrefab, artPlacement);
            base.OnSpawn();

            // Always not poppable and not neighborable
            m_lockCount = 1;
        }
    }
}
