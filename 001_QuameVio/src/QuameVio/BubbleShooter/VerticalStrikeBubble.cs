/*
 * A special bubble that, when activated, pops a band of cells running from its own row through
 * decreasing row indices until a cell's y position passes board.maxY. Activate fills layers, which
 * maps the distance in rows to that row's cell positions, and PopBubbles then schedules each
 * layer's effects and pops with a delay that grows by intervalBetweenPop per layer, so the strike
 * travels row by row. layers is created in OnSpawn and cleared in OnDespawn, so Activate relies on
 * the bubble having been spawned. A touching bubble activates it directly when it is poppable.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace QuameVio.BubbleShooter
{
    public class VerticalStrikeBubble : BaseBubble, IHandleBubbleTouchBeforeActivation
    {
        [SerializeField]
        private GameObject artPrefab;
        [SerializeField]
        private GameObject effectPrefab;
        [SerializeField]
        private AudioClip activateSfx;

        private Dictionary<int, List<VectorHex>> layers;

        public bool popUnpoppableBubble = true;
        public int power = 1;
        [SerializeField]
        private float popDelayUponPlayingEffect = 0.25f;
        [SerializeField]
        private float intervalBetweenPop = 0.1f;

        public override void Activate()
        {
            // When the bubble itself already lies beyond maxY, its own cell alone forms layer 0.
            if (board.GetLocalPosition(Position).y + board.bubbleContainer.position.y > board.maxY)
            {
                List<VectorHex> positions = new List<VectorHex>();
                positions.Add(this.Position);
                layers.Add(0, positions);
            }
            else
            {
                // columns holds 2*power entries for odd layers: with power 1 and col 5, an even
                // row gives 4 and 5 and an odd row gives 5 and 6, following the half-cell shift of
                // odd rows.
                List<int> columns = new List<int>();
                if (row % 2 == 0) //even
                {
                    for (int i = col - power; i < col - power + (power * 2); i++)
                    {
                        columns.Add(i);
                    }
                }
                else//odd, bubble in odd rows position start from one unit left of even rows
                {
                    for (int i = col - (power - 1); i < col - (power - 1) + (power * 2); i++)
                    {
                        columns.Add(i);
                    }
                }

                bool reachMax = false;
                int count = 0;

                while (!reachMax)
                {
                    int r = row - count;
                    List<VectorHex> positions = new List<VectorHex>();

                    if (count % 2 == 0)
                    {
                        // Even layers, including the bubble's own row at count 0, span 2*power-1
                        // columns centred on col, so power 1 gives col alone. The maxY test uses
                        // col rather than i, so the layer that crosses the limit breaks before
                        // adding any cell.
                        for (int i = col - (power - 1); i <= col + (power - 1); i++)
                        {
                            if (board.GetLocalPosition(VectorHex.FromColumnRowCoordinates(col, r)).y + board.bubbleContainer.position.y > board.maxY)
                            {
                                reachMax = true;
                                break;
                            }
                            positions.Add(VectorHex.FromColumnRowCoordinates(i, r));
                        }
                    }
                    else
                    {
                        for (int i = 0; i < columns.Count; i++)
                        {
                            int c = columns[i];

                            if (board.GetLocalPosition(VectorHex.FromColumnRowCoordinates(c, r)).y + board.bubbleContainer.position.y > board.maxY)
                            {
                                reachMax = true;
                                break;
                            }
                            positions.Add(VectorHex.FromColumnRowCoordinates(c, r));
                        }
                    }

                    // The layer where maxY was crossed is still added: empty for an even layer,
                    // and for an odd layer holding the columns checked before the first one beyond
                    // the limit. The loop ends only once some cell passes maxY.
                    layers.Add(count, positions);
                    count++;
                }
            }

            PopBubbles(layers);

            if (activateSfx)
                AudioManager.instance.PlaySoundEffect(activateSfx);

            base.Activate();
        }

        /// <summary>
        /// Each cell's effect starts after layerCount*intervalBetweenPop and its bubbles pop
        /// popDelayUponPlayingEffect later; with the defaults, layer 2 shows its effect at 0.2s and
        /// pops at 0.45s. Bubbles already scheduled, popped or dropped are skipped, as are
        /// unpoppable ones when popUnpoppableBubble is false.
        /// </summary>
        protected virtual void PopBubbles(Dictionary<int, List<VectorHex>> pattern)
        {
            foreach (var pair in layers)
            {
                int layerCount = pair.Key;
                List<VectorHex> positions = pair.Value;
                foreach (var pos in positions)
                {
                    StartCoroutine(ScheduleEffect(layerCount * intervalBetweenPop, pos.col, pos.row));

                    List<IBubble> bubbles = board.GetCells(pos);
                    if (bubbles == null)
                        continue;

                    foreach (var b in bubbles)
                    {
                        if (b == null || b.isScheduledToPop || b.isPopped || b.isDropped || (!b.isPoppable && !popUnpoppableBubble))
                            continue;

                        b.SchedulePop(popDelayUponPlayingEffect + (layerCount * intervalBetweenPop));
                    }
                }
            }
        }

        /// <summary>
        /// Counts elapsed frame time, so a delay of 0 spawns the effect at once inside
        /// StartCoroutine; the pooled effect is placed at that cell in bubbleContainer space and
        /// set to return itself to the pool.
        /// </summary>
        IEnumerator ScheduleEffect(float delay, int col, int row)
        {
            float elapsedTime = 0;
            while (elapsedTime < delay)
            {
                yield return null;
                elapsedTime += Time.deltaTime;
            }

            GameObject scratchEffect = PoolManager.GetInstance(effectPrefab);

            scratchEffect.transform.parent = this.board.bubbleContainer;
            scratchEffect.transform.localPosition = board.GetLocalPosition(new VectorHex(col, row));
            scratchEffect.transform.localScale = Vector3.one;
            scratchEffect.transform.localRotation = Quaternion.identity;

            var effectPoolable = scratchEffect.GetComponent<ParticleEffectPoolable>();
            effectPoolable.autoDestroy = true;
            effectPoolable.poolOnDestroy = true;

            var particleSystem = scratchEffect.GetComponentInChildren<ParticleSystem>();
            particleSystem.Play(true);
        }

        public virtual void OnBubbleTouchBeforeActivation(IBubble bubble)
        {
            if (!isPoppable)
                return;

            Activate();
        }

        public override void OnSpawn()
        {
            base.OnSpawn();

            // A fresh map per spawn, so layers from a previous life are not reused.
            layers = new Dictionary<int, List<VectorHex>>();

            SetArt(artPrefab, artPlacement);
        }

        public override void OnDespawn()
        {
            layers = null;
            base.OnDespawn();
        }
    }
}
