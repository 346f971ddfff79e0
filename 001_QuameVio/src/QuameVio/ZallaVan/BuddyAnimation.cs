/*
 * Drives a buddy's SmoothMoves bone animation. Initialize instantiates the prefab under a
 * placement, applies sorting settings, creates the queue and copies the idle weights, so it must
 * run before any Play method. Update then plays queued clips in FIFO order once the current clip
 * ends, or at once while an idle clip runs. When the queue is empty it picks an idle clip by
 * weighted random. After any idle other than the first, the next idle is forced back to the first
 * idle clip. A queued lose animation stops idles from restarting until the flag is cleared.
 */
using UnityEngine;
using System.Collections.Generic;
using SmoothMoves;

namespace QuameVio.ZallaVan
{
    /// <summary>
    /// Weights are relative and need not sum to 1.
    /// </summary>
    [System.Serializable]
    public class WeightAnimationPair
    {
        public float weight;
        public string clipName;
    }

    public class BuddyAnimation : MonoBehaviour
    {
        [SerializeField]
        protected WeightAnimationPair[] idleClips;
        [SerializeField]
        protected string swapClipName;
        [SerializeField]
        protected string excitedClipName;
        [SerializeField]
        protected string winClipName;
        [SerializeField]
        protected string loseClipName;

        [SerializeField]
        protected string sortingLayerName;
        [SerializeField]
        protected int sortingOrder;

        protected float[] idleWeights;

        protected List<string> animationQueue;

        protected BoneAnimation boneAnimation;

        /// <summary>
        /// While set, Update starts no idle once the queue empties; PlayIdleAnimation and
        /// PlayExcitedAnimation clear it.
        /// </summary>
        protected bool hasPlayedLoseAnimation = false;

        /// <summary>
        /// True when idleClips[0] was the last idle chosen.
        /// </summary>
        private bool isNormalIdleLastPlayed = true;

        public bool isInitialized { get; private set; }

        public virtual void Initialize(BoneAnimation boneAnimationPrefab, Transform animationPlacement)
        {
            isInitialized = true;

            // Local position, rotation and scale are reset so the instance sits exactly on the
            // placement transform.
            boneAnimation = Instantiate(boneAnimationPrefab) as BoneAnimation;
            boneAnimation.transform.parent = animationPlacement;
            boneAnimation.transform.localPosition = Vector3.zero;
            boneAnimation.transform.localRotation = Quaternion.identity;
            boneAnimation.transform.localScale = Vector3.one;

            Renderer[] renderers = boneAnimation.GetComponentsInChildren<Renderer>();
            foreach (Renderer rend in renderers)
            {
                // An empty layer name keeps each renderer's own sorting layer, but sortingOrder
                // and the GameObject layer are always overwritten.
                if (!string.IsNullOrEmpty(sortingLayerName))
                {
                    rend.sortingLayerName = sortingLayerName;
                }

                rend.sortingOrder = sortingOrder;
                rend.gameObject.layer = base.gameObject.layer;
            }

            animationQueue = new List<string>();

            idleWeights = new float[idleClips.Length];
            for (int i = 0; i < idleClips.Length; i++)
            {
                idleWeights[i] = idleClips[i].weight;
            }
        }

        public virtual void PlayIdleAnimation()
        {
            string clipName;
            if (isNormalIdleLastPlayed)
            {
                clipName = GetIdleClipName();
            }
            else
            {
                clipName = idleClips[0].clipName;
            }

            // Example with idles [A,B]: after A, a random pick of B clears this flag, so the next
            // call plays A and sets it again.
            isNormalIdleLastPlayed = (clipName == idleClips[0].clipName);

            boneAnimation.Play(clipName);
            // Once makes the clip end, which lets Update move on to the queue or a new idle.
            boneAnimation.clip.wrapMode = WrapMode.Once;
            hasPlayedLoseAnimation = false;
        }

        public virtual void PlaySwapAnimation()
        {
            // Clearing the queue drops any pending lose, excited or win clips.
            boneAnimation.Stop();
            boneAnimation.Play(swapClipName);
            animationQueue.Clear();
        }

        public virtual void PlayLoseAnimation()
        {
            AddAnimationToQueue(loseClipName);
            hasPlayedLoseAnimation = true;
        }

        public virtual void PlayExcitedAnimation()
        {
            hasPlayedLoseAnimation = false;
            AddAnimationToQueue(excitedClipName);
        }

        public virtual void PlayCelebrateAnimation()
        {
            AddAnimationToQueue(winClipName);
        }

        protected virtual string GetIdleClipName()
        {
            int newIndex = Randomize(idleWeights);
            string newCLip = idleClips[newIndex].clipName;

            return newCLip;
        }

        protected virtual void AddAnimationToQueue(string clipName)
        {
            animationQueue.Add(clipName);
        }

        /// <summary>
        /// Walks the weights, subtracting each until the point falls inside one. Example: weights
        /// [1,3] give a total of 4, and a point of 2.5 becomes 1.5 after the first weight, which is
        /// below 3, so the result is index 1. A zero total, or a point equal to the total, falls
        /// through and returns 0.
        /// </summary>
        protected virtual int Randomize(float[] weights)
        {
            float totalWeights = 0f;
            for (int i = 0; i < weights.Length; i++)
            {
                totalWeights += weights[i];
            }

            int result = 0;

            float randomPoint = Random.Range(0f, totalWeights);
            for (int i = 0; i < weights.Length; i++)
            {
                if (randomPoint < weights[i])
                {
                    result = i;
                    break;
                }
                else
                {
                    randomPoint -= weights[i];
                }
            }

            return result;
        }

        protected virtual bool PlayNextAnimationInQueue()
        {
            if (animationQueue.Count > 0)
            {
                boneAnimation.Play(animationQueue[0]);
                animationQueue.RemoveAt(0);
                return true;
            }
            return false;
        }

        public virtual bool IsIdling()
        {
            foreach (WeightAnimationPair weightAnimPair in idleClips)
            {
                if (boneAnimation.IsPlaying(weightAnimPair.clipName))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// A non-idle clip such as swap runs to its end before the queue is read, while an idle is
        /// interrupted by a queued clip at once.
        /// </summary>
        protected virtual void Update()
        {
            if (!isInitialized)
                return;

            if (!boneAnimation.isPlaying)
            {
                if (!PlayNextAnimationInQueue())
                {
                    if (!hasPlayedLoseAnimation)
                        PlayIdleAnimation();
                }
            }
            else if (IsIdling())
            {
                PlayNextAnimationInQueue();
            }
        }
    }
}
