/*
 * A bubble with no colour of its own that takes the single colour of a bubble touching it,
 * swapping its art and, if configured, playing a colour-change effect and sound. The colour-to-art
 * and colour-to-effect maps are built lazily from the inspector arrays on first use, so every
 * colour the bubble can take needs an entry in artPrefabPairs. OnSpawn resets the colour to 0
 * before base spawning, which installs the colour-0 art when no art exists yet or the colour
 * differed. Its pop sequence plays a pooled particle effect, hides the art and collider, and pools
 * the effect once the particles stop.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace QuameVio.BubbleShooter
{
    public class WildcardBubble : BaseBubble, IHandleBubbleTouchBeforeActivation
    {
        [SerializeField]
        private ColorGameObjectPlacement[] artPrefabPairs;
        [SerializeField]
        private AudioClip transformSfx;

        private Dictionary<BubbleColorMask, ColorGameObjectPlacement> m_artPrefabs;
        /// <summary>
        /// Built on first access and then cached; a colour listed twice makes Add throw, and a
        /// colour not listed makes the indexer in the setter throw.
        /// </summary>
        private Dictionary<BubbleColorMask, ColorGameObjectPlacement> artPrefabs
        {
            get
            {
                if (m_artPrefabs == null)
                {
                    m_artPrefabs = new Dictionary<BubbleColorMask, ColorGameObjectPlacement>();
                    foreach (var o in artPrefabPairs)
                        m_artPrefabs.Add(o.color, o);
                }

                return m_artPrefabs;
            }
        }

        [SerializeField]
        private ColorGameObjectPair[] changeColorEffectPrefabPairs;
        private Dictionary<BubbleColorMask, GameObject> m_changeColorEffectPrefabs;
        private Dictionary<BubbleColorMask, GameObject> changeColorEffectPrefabs
        {
            get
            {
                if (m_changeColorEffectPrefabs == null)
                {
                    m_changeColorEffectPrefabs = new Dictionary<BubbleColorMask, GameObject>();
                    foreach (var e in changeColorEffectPrefabPairs)
                    {
                        m_changeColorEffectPrefabs.Add(e.color, e.gameObject);
                    }
                }

                return m_changeColorEffectPrefabs;
            }
        }

        public override BubbleColorMask bubbleColorMask
        {
            get
            {
                return m_bubbleColorMask;
            }
            set
            {
                var colorMaskBefore = m_bubbleColorMask;
                m_bubbleColorMask = value;

                // Art is rebuilt only when none exists yet or the colour actually changed, so
                // reassigning the same colour leaves it alone.
                if (bubbleArt == null || colorMaskBefore != m_bubbleColorMask)
                {
                    SetArt(artPrefabs[m_bubbleColorMask].gameObject, artPrefabs[m_bubbleColorMask].placement);
                }
            }
        }

        public virtual void OnBubbleTouchBeforeActivation(IBubble bubble)
        {
            if (!isPoppable)
                return;

            // Ignores colourless touches and multi-colour masks, so the wildcard only ever becomes
            // one definite colour.
            if (bubble.bubbleColorMask == 0 ||
                bubble.bubbleColorMask.HasMultipleColors())
                return;

            bubbleColorMask = bubble.bubbleColorMask;

            // Effect entries are optional: a missing key or null prefab skips both the effect and
            // transformSfx. The effect is instantiated rather than pooled and parented to this
            // bubble so it moves with it.
            if (changeColorEffectPrefabs.ContainsKey(bubbleColorMask))
            {
                GameObject effectPrefab = changeColorEffectPrefabs[bubbleColorMask];
                if (effectPrefab)
                {
                    GameObject popEffect = (GameObject)Instantiate(effectPrefab);
                    popEffect.transform.parent = gameObject.transform;
                    popEffect.transform.localPosition = Vector3.zero;
                    popEffect.transform.localScale = Vector3.one;
                    popEffect.transform.localRotation = Quaternion.identity;

                    var particleSystem = popEffect.GetComponentInChildren<ParticleSystem>();

                    particleSystem.Play(true);

                    AudioManager.instance.PlaySoundEffect(transformSfx);
                }
            }
        }

        protected override IEnumerator PopAnimationSequence()
        {
            if (popEffectPrefab == null)
                yield break;

            GameObject popEffect = PoolManager.GetInstance(popEffectPrefab);
            popEffect.transform.parent = this.gameObject.transform;
            popEffect.transform.localPosition = Vector3.zero;
            popEffect.transform.localScale = Vector3.one;
            popEffect.transform.localRotation = Quaternion.identity;

            // The effect starts as a child of the bubble, and if the bubble still sits on the grid
            // and was not dropped it moves to bubbleContainer; setting transform.parent keeps
            // world position, so it stays at the cell.
            if (row != -1 && col != -1 && !isDropped)
            {
                popEffect.transform.parent = board.bubbleContainer;
            }

            var particleSystem = popEffect.GetComponentInChildren<ParticleSystem>();

            particleSystem.Play(true);

            // Collider and art switch off once playback starts; with no popEffectPrefab the
            // coroutine ends before this and neither is hidden.
            collider2d.enabled = false;

            bubbleArt.SetActive(false);

            while (particleSystem.isPlaying)
            {
                yield return null;
            }

            PoolManager.PoolObject(popEffect);
        }

        public override void OnSpawn()
        {
            bubbleColorMask = 0;

            base.OnSpawn();
        }
    }
}
