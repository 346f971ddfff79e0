/*
 * A colored bubble on its own layer whose spike switches on or off at the end of every turn while
 * it is still on the board. While on, it holds a lock on itself and pops any plain ColoredBubble
 * that touches it after activation. The art's animator "On" flag follows the state, and the state
 * can be loaded through the "isOn" key.
 */
using System.Linq.Expressions;
using System.Collections.Generic;
using UnityEngine;

namespace QuameVio.BubbleShooter
{
    public class RetractableSpikeBubble : ColoredBubble, IHandleTurnEnd, IHandleBubbleTouchAfterActivation
    {
        private bool m_isOn = false;

        public override bool isLayer
        {
            get
            {
                return true;
            }
        }

        public bool isOn
        {
            get
            {
                return m_isOn;
            }
            set
            {
                // The lock changes only on an actual off-to-on or on-to-off change, so setting the
                // same value twice never adds or removes a second lock.
                if (!m_isOn && value)
                {
                    AddLock();
                }
                else if (m_isOn && !value)
                {
                    RemoveLock();
                }

                m_isOn = value;

                if (bubbleArt)
                {
                    Animator animator = bubbleArt.GetComponent<Animator>();
                    if (animator)
                    {
                        animator.SetBool("On", m_isOn);
                    }
                }
            }
        }

        public virtual void OnTurnEnd()
        {
            if (isDropped || isScheduledToPop || isPopped) { return; }

            isOn = !isOn;
        }

        public virtual void OnBubbleTouchAfterActivation(IBubble bubble)
        {
            if (!isOn) { return; }

            if (bubble.isPopped || bubble.isScheduledToPop) { return; }

            // Exact type match: subclasses of ColoredBubble, this type included, are not popped.
            if (!object.ReferenceEquals(bubble.GetType(), typeof(ColoredBubble))) { return; }

            if (!isOn && !isPoppable) { return; }

            bubble.Pop();
        }

        protected override Dictionary<string, string> KeyAndPropertyNameMapping()
        {
            Dictionary<string, string> KeyAndPropertyNameMapping = base.KeyAndPropertyNameMapping();
            KeyAndPropertyNameMapping.Add("isOn", PropertyHelper<RetractableSpikeBubble>.GetProperty(x => x.isOn).Name);
            return KeyAndPropertyNameMapping;
        }

        protected override void SetArt(GameObject artPrefab, Transform artPlacement)
        {
            // New art is given the current state, since isOn may have been set before any art
            // existed.
            base.SetArt(artPrefab, artPlacement);

            if (bubbleArt)
            {
                Animator animator = bubbleArt.GetComponent<Animator>();
                if (animator)
                {
                    animator.SetBool("On", m_isOn);
                }
            }
        }
    }
}
