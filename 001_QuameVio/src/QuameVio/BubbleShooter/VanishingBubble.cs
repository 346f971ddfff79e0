/*
 * A colored bubble that flips between on and off at the end of every turn while it remains on the
 * board. On puts it on layer 0 and off on layer 1, and the layer setter moves its board entry
 * between those layers. At turn start its collider is enabled only when it is on. A bubble landing
 * on it hands over its color mask, and one landing in the very same cell is removed from the board
 * and pooled.
 */
using System.Linq;
using System.Linq.Expressions;
using System.Collections.Generic;
using UnityEngine;

namespace QuameVio.BubbleShooter
{
    // Vanishing Bubble
    // Non-poppable but can be opened/closed every turn
    public class VanishingBubble : ColoredBubble, IHandleTurnStart, IHandleTurnEnd, IHandleBubbleLanded
    {
        public const int onLayer = 0;
        public const int offLayer = 1;

        private bool m_isOn = false;

        public override bool isLayer
        {
            get
            {
                return true;
            }
        }

        public override int layer
        {
            get
            {
                return base.layer;
            }
            protected set
            {
                // Example: switching off changes the layer from 0 to 1. If the board's layer-0
                // slot at this cell holds this bubble, it is removed there and set on layer 1. If
                // the slot holds something else, or the layer did not change, the board is left
                // alone.
                int oldLayer = base.layer;

                base.layer = value;

                // If it is on the board, update the board
                if (oldLayer != base.layer && board != null)
                {
                    if (board.GetCell(col, row, oldLayer) == this)
                    {
                        board.RemoveCell(col, row, oldLayer);
                        board.SetCell(col, row, this, base.layer);
                    }
                }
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
                m_isOn = value;

                // Every isOn assignment also rewrites the layer, which drives the board move in
                // the layer setter.
                layer = m_isOn ? onLayer : offLayer;

                if (bubbleArt)
                {
                    Animator animator = bubbleArt.GetComponent<Animator>();
                    if (animator)
                    {
                        animator.SetBool("IsOn", m_isOn);
                    }
                }
            }
        }

        public virtual void OnTurnEnd()
        {
            if (isDropped || isScheduledToPop || isPopped) { return; }

            isOn = !isOn;
        }

        public virtual void OnTurnStart()
        {
            // With the collider disabled, it takes part in no collisions while it is off.
            collider2d.enabled = isOn;
        }

        // When a bubble hits it, change its colour to the color mask of the bubble
        public virtual void OnBubbleLanded(IBubble bubble)
        {
            if (isDropped || isScheduledToPop || isPopped) { return; }

            // The color is taken even when the landed bubble sits in a different cell.
            bubbleColorMask = bubble.bubbleColorMask;

            // if the landed bubble is on top of it, remove it from board and pool it
            if (bubble.col == col && bubble.row == row)
            {
                board.RemoveCell(col, row);
                PoolManager.PoolObject(bubble.gameObject);
            }
        }

        protected override Dictionary<string, string> KeyAndPropertyNameMapping()
        {
            Dictionary<string, string> KeyAndPropertyNameMapping = base.KeyAndPropertyNameMapping();
            KeyAndPropertyNameMapping.Add("isOn", PropertyHelper<VanishingBubble>.GetProperty(x => x.isOn).Name);
            // The layer key is registered alongside isOn, so loaded data can set the layer
            // directly.
            KeyAndPropertyNameMapping.Add("layer", PropertyHelper<VanishingBubble>.GetProperty(x => x.layer).Name);
            return KeyAndPropertyNameMapping;
        }

        protected override void SetArt(GameObject artPrefab, Transform artPlacement)
        {
            base.SetArt(artPrefab, artPlacement);

            if (bubbleArt)
            {
                Animator animator = bubbleArt.GetComponent<Animator>();
                if (animator)
                {
                    animator.SetBool("IsOn", m_isOn);
                }
            }
        }
    }
}
