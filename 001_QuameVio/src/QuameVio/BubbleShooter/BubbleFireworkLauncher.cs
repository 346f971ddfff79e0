/*
 * Launches a burst of physics-driven bubbles from the queue's spawn point and pops each one after
 * a random delay. Init must supply the board and queue before StartBubbleFireworks is called. That
 * method empties the queue and runs a coroutine that spreads the launches over duration, then
 * waits until each launched bubble has reported the end of its pop. Start and end events bracket
 * the sequence, and isPlaying drives an animator bool while it runs.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.BubbleShooter
{
    public class BubbleFireworkLauncher : MonoBehaviour
    {
        public float verticalForce = 800f;

        public float minHorizontalForce = -150f;
        public float maxHorizontalForce = 150f;

        public float minTorque;
        public float maxTorque;

        public float minPopDelay = 4f;
        public float maxPopDelay = 4f;

        public float duration = 0.5f;

        [SerializeField] private Animator vfxAnimator;
        [SerializeField] private string vfxOnParameter;

        [SerializeField] private AudioClip bubbleFireSfx;

        public BubbleQueue bubbleQueue { get; private set; }
        public Board board { get; private set; }

        public event Action BubbleFireworkStartEvent;
        public event Action BubbleFireworkEndEvent;
        public event Action<IBubble> BubbleLaunchedEvent;
        public event Action<IBubble> BubblePopEndedEvent;

        private bool m_isPlaying;
        public bool isPlaying
        {
            get { return m_isPlaying; }
            private set
            {
                m_isPlaying = value;

                if (this.vfxAnimator)
                {
                    this.vfxAnimator.SetBool(this.vfxOnParameter, this.m_isPlaying);
                }
            }
        }

        private int launchedBubbleCount;
        private int poppedBubbleCount;

        public int bubbleCount { get; private set; }

        public void Init(Board board, BubbleQueue bubbleQueue)
        {
            this.board = board;
            this.bubbleQueue = bubbleQueue;
        }

        public void StartBubbleFireworks(int bubbleCount)
        {
            this.bubbleQueue.ClearQueue();
            this.bubbleCount = bubbleCount;

            this.StartCoroutine(this.BubbleFireworksSequence());
        }

        private IEnumerator BubbleFireworksSequence()
        {
            this.isPlaying = true;

            if (this.BubbleFireworkStartEvent != null)
            {
                this.BubbleFireworkStartEvent();
            }

            this.launchedBubbleCount = 0;
            this.poppedBubbleCount = 0;

            // Time between launches. For example, 0.5 s over 10 bubbles gives 0.05 s. With a count
            // of 0, the float division yields infinity, but the loop never runs and the sequence
            // ends at once.
            var interval = this.duration / this.bubbleCount;

            while (this.bubbleCount > 0)
            {
                if (this.bubbleFireSfx)
                {
                    AudioManager.instance.PlaySoundEffect(this.bubbleFireSfx);
                }

                IBubble bubble;
                // A null bubble still uses up one of the count but is not counted as launched, so
                // it does not hold up the final wait.
                this.bubbleQueue.GenerateNewBubble(this.board.levelBubbleColors.Split(), out bubble);
                this.bubbleCount--;

                if (bubble != null)
                {
                    bubble.gameObject.layer = 10;
                    bubble.gameObject.transform.position = this.bubbleQueue.bubbleFireworkSpawnPoint.position;
                    bubble.gameObject.transform.localScale = Vector3.one;

                    // A new non-kinematic body gets one impulse-like push. With the defaults, that
                    // is 800 upward plus a random sideways value between -150 and 150.
                    var rigidbody = bubble.gameObject.AddComponent<Rigidbody2D>();
                    rigidbody.isKinematic = false;
                    rigidbody.AddForce(Vector2.up * this.verticalForce +
                        Vector2.right *
                            UnityEngine.Random.Range(this.minHorizontalForce, this.maxHorizontalForce));
                    var torque = UnityEngine.Random.Range(this.minTorque, this.maxTorque);

                    rigidbody.AddTorque(torque);

                    // With the defaults (4 and 4), every bubble pops exactly 4 s after launch.
                    var delay = UnityEngine.Random.Range(this.minPopDelay, this.maxPopDelay);
                    this.StartCoroutine(this.SchedulePop(bubble, delay));

                    this.launchedBubbleCount++;

                    if (this.BubbleLaunchedEvent != null)
                    {
                        this.BubbleLaunchedEvent(bubble);
                    }
                }

                // Timer adds up frame deltas, so each wait lasts at least one frame. Any overshoot
                // is not carried into the next wait.
                yield return this.StartCoroutine(this.Timer(interval));
            }

            // The end event fires only after every launched bubble has raised PopEndEvent. If one
            // never does, isPlaying stays true.
            while (this.launchedBubbleCount != this.poppedBubbleCount)
            {
                yield return null;
            }

            this.isPlaying = false;

            if (this.BubbleFireworkEndEvent != null)
            {
                this.BubbleFireworkEndEvent();
            }
        }

        private IEnumerator Timer(float delay)
        {
            var elapsedTime = 0f;

            while (elapsedTime < delay)
            {
                elapsedTime += Time.deltaTime;
                yield return null;
            }
        }

        private IEnumerator SchedulePop(IBubble bubble, float delay)
        {
            yield return this.StartCoroutine(this.Timer(delay));

            // Subscribes before Pop so the end event is not missed. The body is removed so physics
            // no longer moves the bubble while it pops.
            bubble.PopEndEvent += this.OnBubblePopped;

            var rigidbody = bubble.gameObject.GetComponent<Rigidbody2D>();
            Destroy(rigidbody);

            bubble.Pop();
        }

        private void OnBubblePopped(IBubble bubble)
        {
            // Unsubscribes so that a later pop end from the same bubble object is not counted
            // again.
            bubble.PopEndEvent -= this.OnBubblePopped;

            this.poppedBubbleCount++;

            if (this.BubblePopEndedEvent != null)
            {
                this.BubblePopEndedEvent(bubble);
            }
        }
    }
}
