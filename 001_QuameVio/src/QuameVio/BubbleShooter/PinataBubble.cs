/*
 * A bubble that pops itself when touched before activation, as long as it is poppable. When
 * dropped, it plays its pop animation instead of falling and then signals that the drop has ended.
 */
using System.Linq.Expressions;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace QuameVio.BubbleShooter
{
    // Pinata bubble
    public class PinataBubble : BaseBubble, IHandleBubbleTouchBeforeActivation
    {
        [SerializeField]
        private GameObject artPrefab;

        public virtual void OnBubbleTouchBeforeActivation(IBubble bubble)
        {
            if (!isPoppable)
            {
                return;
            }

            Pop();
        }

        public override void OnSpawn()
        {
            // The art is placed before base.OnSpawn runs.
            SetArt(artPrefab, artPlacement);
            base.OnSpawn();
        }

        protected override IEnumerator DropSequenceRoutine()
        {
            yield return StartCoroutine(PopAnimationSequence());
            DispatchDropEndEvent();
        }
    }
}
