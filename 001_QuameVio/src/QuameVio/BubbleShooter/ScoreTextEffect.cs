using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.BubbleShooter
{
    /// <summary>
    /// Script to be attached to a score effect prefab.
    /// This component needs the score effect object and all its children to have a single Animator with a single layer.
    /// </summary>
    public class ScoreTextEffect : MonoBehaviour, IPoolable, IScoreTextEffect
    {
        [SerializeField]
        private string playParameter;
        [SerializeField]
        private AudioClip sfx;

        private Animator animator;
        private Text textMesh;

        private int m_score;
        /// <summary>
        /// Setting the score before Awake only stores the value. The text shows it on the next
        /// assignment after Awake.
        /// </summary>
        public int score
        {
            get
            {
                return m_score;
            }
            set
            {
                m_score = value;
                //Can be null when instantiating the object but setting the score right before adding it to the scene to be able to directly set its text
                if (textMesh)
                {
                    textMesh.text = string.Empty + m_score;
                }
            }
        }

        /// <summary>
        /// Cleared on despawn, so listeners must subscribe again after each spawn.
        /// </summary>
        public event Action<IScoreTextEffect> AnimationEndEvent;


        #region Pool

        public bool shouldPersistInPool
        {
            get
            {
                // Returning false means pooled instances are not kept alive past a scene change.
                return false;
            }
        }

        public GameObject prefab { get; set; }

        public virtual void OnSpawn()
        {
        }

        public virtual void OnDespawn()
        {
            AnimationEndEvent = null;
            StopAllCoroutines();
        }

        #endregion

        void Awake()
        {
            textMesh = GetComponentInChildren<Text>();
            animator = GetComponentInChildren<Animator>();
        }

        public void Play()
        {
            StartCoroutine(WaitForAnimationEnd());
        }

        /// <summary>
        /// Reads layer 0 only. Right after SetTrigger it may still report the previous state, so
        /// the wait can end early if that state has already finished.
        /// </summary>
        IEnumerator WaitForAnimationEnd()
        {
            animator.SetTrigger(playParameter);
            AudioManager.instance.PlaySoundEffect(sfx);

            AnimatorStateInfo currentState = animator.GetCurrentAnimatorStateInfo(0);
            while (currentState.normalizedTime < 1)
            {
                yield return null;
                currentState = animator.GetCurrentAnimatorStateInfo(0);
            }

            if (AnimationEndEvent != null)
                AnimationEndEvent.Invoke(this);
        }

        #region IPoolable

        GameObject IPoolable.gameObject
        {
            get
            {
                return this.gameObject;
            }
        }

        #endregion
    }
}
