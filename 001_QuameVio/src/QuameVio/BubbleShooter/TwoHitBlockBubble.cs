/*
 * A blocker that takes two touches after activation. The first moves it to the damaged state: the
 * animator's "state" integer becomes 1, a hit sound plays and a pooled particle effect appears at
 * its position. The second touch pops it. Spawning resets it to normal, with the animator at 0.
 */
using UnityEngine;

namespace QuameVio.BubbleShooter
{
    public class TwoHitBlockBubble : BaseBubble, IHandleBubbleTouchAfterActivation
    {
        [SerializeField]
        private GameObject m_artPrefab;

        [SerializeField]
        private GameObject m_transitionVfxPrefab;

        [SerializeField]
        private AudioClip m_hitSfx;

        public enum TwiHitBlockBubbleState
        {
            normal,
            damaged
        }
        
        private TwiHitBlockBubbleState m_state;

        private Animator m_animator;
        
        private string stateParameter = "state";
        
        /// <summary>
        /// Any touching bubble counts; its kind is not checked.
        /// </summary>
        public virtual void OnBubbleTouchAfterActivation(IBubble bubble)
        {
            if (m_state == TwiHitBlockBubbleState.normal)
            {
                TransitionToDamaged();
            }
            else
            {
                Pop();
            }
        }

        public override void OnSpawn()
        {
            base.OnSpawn();

            SetArt(m_artPrefab, artPlacement);
            m_state = TwiHitBlockBubbleState.normal;
            m_animator = bubbleArt.GetComponentInChildren<Animator>();    
            m_animator.SetInteger(stateParameter, 0);


        }

        private void TransitionToDamaged()
        {
            m_state = TwiHitBlockBubbleState.damaged;
            m_animator.SetInteger(stateParameter, 1);
            AudioManager.instance.PlaySoundEffect(m_hitSfx);
            PlayTransitionVfx();
        }

        private void PlayTransitionVfx()
        {
            // The pooled effect is set to destroy itself and return to the pool, so no reference
            // is kept here.
            GameObject instance = PoolManager.GetInstance(m_transitionVfxPrefab);
            ParticleEffectPoolable effect = instance.GetComponentInChildren<ParticleEffectPoolable>();
            effect.autoDestroy = true;
            effect.poolOnDestroy = true;
            instance.transform.position = transform.position;
        }
    }
}
