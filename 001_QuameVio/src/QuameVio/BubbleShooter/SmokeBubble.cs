/*
 * A bubble whose smoke radius cycles through stateCount steps, advancing by one at each turn end
 * and wrapping to 0. The state is sent to the art's animator as an integer parameter. The bubble
 * pops when touched before activation if poppable; when dropped, it plays its pop animation and
 * then signals the drop end.
 */
using System.Linq.Expressions;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace QuameVio.BubbleShooter
{
    public class SmokeBubble : BaseBubble, IHandleTurnStart, IHandleTurnEnd, IHandleBubbleTouchBeforeActivation, IHandleZOrderOnBoard, IHandleOnOffScreen
    {
        private int m_state = 0;

        [SerializeField]
        private GameObject artPrefab;

        [SerializeField]
        private int stateCount = 3;

        [SerializeField]
        private string radiusParameter = "Radius";

        [SerializeField]
        private string resetParameter = "Reset";

        private Animator smokeAnimator;

        public int state
        {
            get
            {
                return m_state;
            }
            set
            {
                m_state = value;

                // The animator is only assigned in OnSpawn; before that, the value is stored but
                // not shown.
                if(smokeAnimator != null)
                {
                    smokeAnimator.SetInteger(radiusParameter, m_state);
                }
            }
        }

        protected override Dictionary<string, string> KeyAndPropertyNameMapping()
        {
            Dictionary<string, string> keyAndPropertyNameMapping = base.KeyAndPropertyNameMapping();
            keyAndPropertyNameMapping.Add("state", PropertyHelper<SmokeBubble>.GetProperty(x => x.state).Name);
            return keyAndPropertyNameMapping;
        }

        protected override IEnumerator DropSequenceRoutine()
        {
            yield return StartCoroutine(PopAnimationSequence());
            DispatchDropEndEvent();
        }

        public override void OnSpawn()
        {
            SetArt(artPrefab, artPlacement);
            // The art must contain an Animator. It is fetched after SetArt so it belongs to the
            // new art, and the reset trigger clears animation left from a previous use.
            smokeAnimator = bubbleArt.GetComponentInChildren<Animator>();
            smokeAnimator.SetTrigger(resetParameter);
            base.OnSpawn();
        }

        public void OnTurnEnd()
        {
            // With stateCount 3 the sequence is 0, 1, 2, 0, and so on.
            state = (state + 1) % stateCount;
        }

        public void OnTurnStart()
        {
            // The self-assignment only runs the setter, which pushes the current state to the
            // animator again.
            state = state;
        }

        public virtual void OnBubbleTouchBeforeActivation(IBubble bubble)
        {
            if (isPoppable == false)
            {
                return;
            }

            Pop();
        }

        public virtual void HandleZOrderingOnBoard()
        {
        }

        public virtual void HandleOnScreenEnter()
        {

        }

        public virtual void HandleOnScreenExit()
        {

        }
    }
}
