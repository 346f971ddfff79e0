/*
 * Keeps an ordered list of bubble objects waiting to be fired, where the front entry is the active
 * bubble and the second is the one shown beside it, and animates changes between the two.
 * GenerateNextBubble pulls bubbles from the pool and colors them through GetNextColor, which first
 * follows a scripted starting sequence. After that it avoids a third repeat of one color, favors
 * colors left unpicked for several draws, and otherwise draws by weight through GetRandomColor.
 * Swap and NextBubbleSequence move the first two bubbles under spawn point transforms, fire an
 * animator trigger, wait for the clip to end and then return them to the root; isAnimating lets
 * only one run at a time. Init must run before anything else, and SetBubbleWeights before any
 * color is drawn.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

namespace QuameVio.BubbleShooter
{
    public class BubbleQueue : MonoBehaviour
    {
        /// <summary>
        /// Raised when a bubble joins the list: a freshly created one in GenerateNextBubble, or any
        /// bubble passed to InsertBubbleInQueue.
        /// </summary>
        public event Action<IBubble> BubbleAddedEvent;
        /// <summary>
        /// Raised only by the bubbleCount setter, and only when the value really changes.
        /// </summary>
        public event Action<int> BubbleCountChangeEvent;
        public event Action BubbleSwapEvent;
        /// <summary>
        /// Raised only by the int overload of InsertBubbleInQueue, after BubbleAddedEvent has
        /// already fired for the same bubble.
        /// </summary>
        public event Action<IBubble> BubbleInsertEvent;

        public BubbleDatabase bubbleDatabase;
        public Transform firstBubbleSpawnPoint;
        public Transform secondBubbleSpawnPoint;
        public Transform newBubbleSpawnPoint;
        public Transform bubbleFireworkSpawnPoint;
        public Animator bubbleQueueAnimator;
        /// <summary>
        /// Bubble type handed to the database for every bubble that GenerateNewBubble creates.
        /// </summary>
        public int normalBubbleType = 1;
        /// <summary>
        /// Trigger names on bubbleQueueAnimator; the two sequences wait on layer 0 until the
        /// triggered clip reaches normalized time 1, then set idleParameter.
        /// </summary>
        public string swapParameter = "swap";
        public string newBubbleParameter = "newBubble";
        public string idleParameter = "idle";

        /// <summary>
        /// GenerateNextBubble compares this with the list length, so it counts bubbles already
        /// queued as well as those still to come; Dequeue lowers it by one.
        /// </summary>
        [SerializeField] private int m_bubbleCount;

        public AudioClip swapSfx;

        public Board board { get; set; }
        /// <summary>
        /// Set true for the whole of either coroutine. Swap and PlayNextBubbleSequence refuse to
        /// start while it is set.
        /// </summary>
        public bool isAnimating { get; private set; }
        public bool isBubbleInfinite { get; set; }
        /// <summary>
        /// Swap refuses when swappingLocked is true or swappingEnabled is false; the two flags are
        /// checked independently.
        /// </summary>
        public bool swappingLocked { get; set; }
        public bool swappingEnabled { get; set; }

        private Dictionary<BubbleColorMask, float> bubbleWeights;
        private List<IBubble> bubbleQueue;
        /// <summary>
        /// Read by position, indexed by bubblesGenerated, so entry n colors the n-th color drawn as
        /// long as that color is in the pool at the time.
        /// </summary>
        private BubbleColorMask[] startingBubbles;
        private Collider2D collider2d;
        /// <summary>
        /// The last two colors GetNextColor returned. When both match, that color is left out of
        /// the next ordinary draw.
        /// </summary>
        private BubbleColorMask? previousColorGenerated;
        private BubbleColorMask? previousPreviousColorGenerated;
        /// <summary>
        /// Per color, how many draws in a row it was in the pool but not chosen. Created lazily by
        /// the property below.
        /// </summary>
        private Dictionary<BubbleColorMask, int> m_bubbleTracker;
        private Dictionary<BubbleColorMask, int> bubbleTracker
        {
            get
            {
                if (m_bubbleTracker == null)
                {
                    m_bubbleTracker = new Dictionary<BubbleColorMask, int>();
                }
                return m_bubbleTracker;
            }
        }
        [SerializeField] private Transform bubbleQueueRootTransform;
        /// <summary>
        /// Armed when a press or touch begins over this object's collider. A swap happens only if
        /// it is still armed when the pointer is released over the collider.
        /// </summary>
        private bool didTouchSwapColliderOnTouchStart;

        public IBubble[] bubbles
        {
            // Returns a new array, so callers can't reorder the list through it.
            get { return bubbleQueue.ToArray(); }
        }

        public int bubbleCount
        {
            get { return m_bubbleCount; }

            set
            {
                // Assigning the current value again raises no event.
                int previousCount = m_bubbleCount;
                m_bubbleCount = value;
                if (previousCount != m_bubbleCount)
                {
                    if (BubbleCountChangeEvent != null)
                    {
                        BubbleCountChangeEvent(m_bubbleCount);
                    }
                }
            }
        }

        /// <summary>
        /// Counts every GetNextColor call, including recolors from ReplaceInvalidBubblesOnQueue, so
        /// those recolors also use up starting-sequence entries.
        /// </summary>
        public int bubblesGenerated { get; private set; }

        public IBubble activeBubble
        {
            get
            {
                // Null on an empty list instead of throwing.
                if (bubbleQueue.Count == 0)
                {
                    return null;
                }
                return bubbleQueue[0];
            }
        }

        /// <summary>
        /// Must be called before Update or any queue method runs, because they all use the list and
        /// collider created here.
        /// </summary>
        public void Init(Board board)
        {
            this.board = board;
            bubbleQueue = new List<IBubble>();
            collider2d = GetComponent<BoxCollider2D>();
            bubblesGenerated = 0;
            swappingLocked = false;
            swappingEnabled = true;

            // Without an assigned root, bubbles are returned under this object's own transform
            // after each animation.
            if (bubbleQueueRootTransform == null)
            {
                bubbleQueueRootTransform = transform;
            }
        }

        /// <summary>
        /// Space swaps at once. For the mouse, a press over the collider arms the swap, every held
        /// frame checks again, and the release swaps only if it is still over the collider.
        /// </summary>
        void Update()
        {
            if (Input.GetKeyUp(KeyCode.Space))
            {
                Swap();
                return;
            }

            // With no main camera, pointer input is ignored; only the Space key can swap.
            if (Camera.main)
            {
                if (Input.mousePresent)
                {
                    if (Input.GetMouseButtonDown(0))
                    {
                        // Each new press disarms first, so a press outside the collider can't
                        // reuse an earlier arm.
                        didTouchSwapColliderOnTouchStart = false;
                        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                        RaycastHit2D[] hits = Physics2D.RaycastAll(ray.origin, ray.direction);
                        for (int i = 0; i < hits.Length; i++)
                        {
                            RaycastHit2D hit = hits[i];
                            if (hit.collider == collider2d)
                            {
                                didTouchSwapColliderOnTouchStart = true;
                                return;
                            }
                        }
                    }
                    else if (didTouchSwapColliderOnTouchStart && Input.GetMouseButton(0))
                    {
                        // Dragging off the collider while held disarms the swap. Staying over it
                        // re-arms it on the next hit, so releasing elsewhere does nothing.
                        didTouchSwapColliderOnTouchStart = false;
                        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                        RaycastHit2D[] hits = Physics2D.RaycastAll(ray.origin, ray.direction);
                        for (int i = 0; i < hits.Length; i++)
                        {
                            RaycastHit2D hit = hits[i];
                            if (hit.collider == collider2d)
                            {
                                didTouchSwapColliderOnTouchStart = true;
                                return;
                            }
                        }
                    }
                    else if (didTouchSwapColliderOnTouchStart && Input.GetMouseButtonUp(0))
                    {
                        // On the release frame GetMouseButton is already false, so control reaches
                        // this branch instead of the held-button branch above.
                        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                        RaycastHit2D[] hits = Physics2D.RaycastAll(ray.origin, ray.direction);
                        for (int i = 0; i < hits.Length; i++)
                        {
                            RaycastHit2D hit = hits[i];
                            if (hit.collider == collider2d)
                            {
                                Swap();
                                didTouchSwapColliderOnTouchStart = false;
                                return;
                            }
                        }
                    }
                }
                else
                {
                    // Used when no mouse is present. Touches run through the same begin, move and
                    // end steps as the mouse. The first touch that hits the collider returns, so
                    // later touches in that frame are not examined.
                    for (int j = 0; j < Input.touchCount; j++)
                    {
                        Touch touch = Input.GetTouch(j);
                        if (touch.phase == TouchPhase.Began)
                        {
                            didTouchSwapColliderOnTouchStart = false;
                            Ray ray = Camera.main.ScreenPointToRay((Vector3)touch.position);
                            RaycastHit2D[] hits = Physics2D.RaycastAll(ray.origin, ray.direction);
                            for (int i = 0; i < hits.Length; i++)
                            {
                                RaycastHit2D hit = hits[i];
                                if (hit.collider == collider2d)
                                {
                                    didTouchSwapColliderOnTouchStart = true;
                                    return;
                                }
                            }
                        }
                        else if (didTouchSwapColliderOnTouchStart && touch.phase == TouchPhase.Moved)
                        {
                            // A moved touch that leaves the collider disarms the swap. A
                            // stationary touch matches no branch and keeps its state.
                            didTouchSwapColliderOnTouchStart = false;
                            Ray ray = Camera.main.ScreenPointToRay((Vector3)touch.position);
                            RaycastHit2D[] hits = Physics2D.RaycastAll(ray.origin, ray.direction);
                            for (int i = 0; i < hits.Length; i++)
                            {
                                RaycastHit2D hit = hits[i];
                                if (hit.collider == collider2d)
                                {
                                    didTouchSwapColliderOnTouchStart = true;
                                    return;
                                }
                            }
                        }
                        else if (didTouchSwapColliderOnTouchStart && touch.phase == TouchPhase.Ended)
                        {
                            Ray ray = Camera.main.ScreenPointToRay((Vector3)touch.position);
                            RaycastHit2D[] hits = Physics2D.RaycastAll(ray.origin, ray.direction);
                            for (int i = 0; i < hits.Length; i++)
                            {
                                RaycastHit2D hit = hits[i];
                                if (hit.collider == collider2d)
                                {
                                    Swap();
                                    didTouchSwapColliderOnTouchStart = false;
                                    return;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the caller's array itself, not a copy.
        /// </summary>
        public void SetStartingBubbles(BubbleColorMask[] colors)
        {
            startingBubbles = colors;
        }
        public void SetStartingBubbles(List<BubbleColorMask> colors)
        {
            SetStartingBubbles(colors.ToArray());
        }

        /// <summary>
        /// Replaces all earlier weights. For a duplicate color it logs a warning and the later
        /// weight wins.
        /// </summary>
        public void SetBubbleWeights(ColorWeightPair[] colorWeightPairs)
        {
            bubbleWeights = new Dictionary<BubbleColorMask, float>();
            for (int i = 0; i < colorWeightPairs.Length; i++)
            {
                ColorWeightPair colorWeightPair = colorWeightPairs[i];
                if (bubbleWeights.ContainsKey(colorWeightPair.color))
                {
                    LogIt.Warn(this, "Double adding " + colorWeightPair.color);
                }
                bubbleWeights[colorWeightPair.color] = colorWeightPair.weight;
            }
        }

        public void LockSwapping()
        {
            swappingLocked = true;
        }

        public void UnlockSwapping()
        {
            swappingLocked = false;
        }

        /// <summary>
        /// Places the first two bubbles at the two spawn points and hides the rest.
        /// </summary>
        public void Reposition()
        {
            Transform[] spawnPoints = { firstBubbleSpawnPoint, secondBubbleSpawnPoint };
            for (int i = 0; i < bubbleQueue.Count && i < 2; i++)
            {
                IBubble b = bubbleQueue[i];
                b.gameObject.transform.position = spawnPoints[i].position;
                b.gameObject.transform.rotation = spawnPoints[i].rotation;
                // The parent setter keeps the world transform. Briefly using the spawn point's
                // parent makes localScale equal the spawn point's in that space, and the world
                // scale then stays the same when the old parent comes back.
                Transform parent = b.gameObject.transform.parent;
                b.gameObject.transform.parent = spawnPoints[i].parent;
                b.gameObject.transform.localScale = spawnPoints[i].localScale;
                b.gameObject.transform.parent = parent;
                b.gameObject.SetActive(true);
            }
            // Only two bubbles are ever shown; any extra ones wait hidden until they move up.
            for (int i = 2; i < bubbleQueue.Count; i++)
            {
                IBubble b = bubbleQueue[i];
                b.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Does nothing if the bubble isn't queued. It leaves bubbleCount unchanged.
        /// </summary>
        public void RemoveBubble(IBubble bubble)
        {
            if (bubbleQueue.Contains(bubble))
            {
                bubbleQueue.Remove(bubble);
                PoolManager.PoolObject(bubble.gameObject);
            }
        }

        /// <summary>
        /// Recolors queued bubbles whose color is no longer on the board. Colorless bubbles are
        /// skipped. If the board has no colors left, the pool is empty, GetRandomColor yields 0,
        /// and GetNextColor falls back to a level color.
        /// </summary>
        public void ReplaceInvalidBubblesOnQueue()
        {
            BubbleColorMask[] colorsOnBoard = board.GetBubbleColorsOnBoard().Split();
            for (int i = 0; i < bubbleQueue.Count; i++)
            {
                IBubble b = bubbleQueue[i];
                if (!b.bubbleColorMask.HasColor())
                {
                    continue;
                }

                bool containsColor = false;
                for (int j = 0; j < colorsOnBoard.Length; j++)
                {
                    if (b.bubbleColorMask.IsColor(colorsOnBoard[j]))
                    {
                        containsColor = true;
                        break;
                    }
                }

                if (!containsColor)
                {
                    bubbleQueue[i].bubbleColorMask = GetNextColor(colorsOnBoard);
                    Renderer[] renderers = bubbleQueue[i].gameObject.GetComponentsInChildren<Renderer>();
                    for (int j = 0; j < renderers.Length; j++)
                    {
                        // Only recolored bubbles get this sorting layer; those already matching
                        // the board keep theirs.
                        renderers[j].sortingLayerName = "BubbleQueueMiddle";
                    }
                }
            }
        }

        public void ReplaceActiveBubble(IBubble bubble)
        {
            ReplaceBubbleInQueue(bubble, 0);
        }

        /// <summary>
        /// Gets a fresh bubble of the given type from the pool, puts it in the front slot and
        /// returns it; the old front bubble goes back to the pool.
        /// </summary>
        public IBubble ReplaceActiveBubble(int bubbleType)
        {
            IBubble bubble = GetBubble(bubbleType);
            Renderer[] renderers = bubble.gameObject.GetComponentsInChildren<Renderer>();
            for (int j = 0; j < renderers.Length; j++)
            {
                renderers[j].sortingLayerName = "BubbleQueueMiddle";
            }
            ReplaceBubbleInQueue(bubble, 0);
            return bubble;
        }

        /// <summary>
        /// The new bubble copies the old one's parent, local transform and layer before the old one
        /// is pooled. The list length and bubbleCount stay the same, and index must already be in
        /// range.
        /// </summary>
        public void ReplaceBubbleInQueue(IBubble bubble, int index)
        {
            bubble.gameObject.transform.SetParent(bubbleQueue[index].gameObject.transform.parent);
            bubble.gameObject.transform.localPosition = bubbleQueue[index].gameObject.transform.localPosition;
            bubble.gameObject.transform.localRotation = bubbleQueue[index].gameObject.transform.localRotation;
            bubble.gameObject.transform.localScale = bubbleQueue[index].gameObject.transform.localScale;
            bubble.gameObject.layer = bubbleQueue[index].gameObject.layer;
            PoolManager.PoolObject(bubbleQueue[index].gameObject);
            bubbleQueue[index] = bubble;
        }

        /// <summary>
        /// Reads bubbleQueue[0] for the placement, so the list must not be empty. It raises the
        /// backing field directly, so BubbleCountChangeEvent is not raised here.
        /// </summary>
        public void InsertBubbleInQueue(IBubble bubble)
        {
            bubble.gameObject.transform.SetParent(bubbleQueue[0].gameObject.transform.parent);
            bubble.gameObject.transform.localPosition = bubbleQueue[0].gameObject.transform.localPosition;
            bubble.gameObject.transform.localRotation = bubbleQueue[0].gameObject.transform.localRotation;
            bubble.gameObject.transform.localScale = bubbleQueue[0].gameObject.transform.localScale;
            bubble.gameObject.layer = bubbleQueue[0].gameObject.layer;
            bubbleQueue.Insert(0, bubble);
            m_bubbleCount++;
            if (BubbleAddedEvent != null)
            {
                BubbleAddedEvent(bubble);
            }
            Reposition();
        }

        public IBubble InsertBubbleInQueue(int bubbleType)
        {
            IBubble bubble = GetBubble(bubbleType);
            Renderer[] renderers = bubble.gameObject.GetComponentsInChildren<Renderer>();
            for (int j = 0; j < renderers.Length; j++)
            {
                renderers[j].sortingLayerName = "BubbleQueueMiddle";
            }
            InsertBubbleInQueue(bubble);
            if (BubbleInsertEvent != null)
            {
                BubbleInsertEvent(bubble);
            }
            return bubble;
        }

        /// <summary>
        /// Creates a bubble only while bubbleCount is greater than the list length or bubbles are
        /// infinite; for example a count of 5 with 2 queued leaves room for 3 more. When the list
        /// already holds two or more, the existing second bubble is moved up instead, nothing is
        /// created, and the result is false.
        /// </summary>
        public bool GenerateNextBubble(bool playNextBubbleSequence)
        {
            bool didSucceed = false;
            if (bubbleCount - bubbleQueue.Count > 0 || isBubbleInfinite)
            {
                BubbleColorMask[] colorsOnBoard = board.GetBubbleColorsOnBoard().Split();
                IBubble bubble;
                bool successfullyCreatedBubble = false;
                // After Dequeue a list of length 0 or 1 needs a new bubble appended; a longer list
                // already has one waiting at index 1.
                if (bubbleQueue.Count <= 1)
                {
                    if (colorsOnBoard.Length == 0)
                    {
                        successfullyCreatedBubble = GenerateNewBubble(board.levelBubbleColors.Split(), out bubble); //make sure at least one bubble has color, otherwise GetRandomColor() will return 0
                    }
                    else
                    {
                        successfullyCreatedBubble = GenerateNewBubble(colorsOnBoard, out bubble);
                    }
                    if (successfullyCreatedBubble)
                    {
                        bubbleQueue.Add(bubble);
                        if (BubbleAddedEvent != null)
                        {
                            BubbleAddedEvent(bubble);
                        }
                    }
                    else
                    {
                        LogIt.Error(this, "Error generating new bubble.");
                    }
                }
                else
                {
                    bubble = bubbleQueue[1];
                    bubble.gameObject.SetActive(true);
                }

                // Whichever bubble was chosen is placed at the first spawn point. This is skipped
                // when creation failed and bubble is null.
                if (bubble != null)
                {
                    bubble.gameObject.transform.parent = firstBubbleSpawnPoint;
                    bubble.gameObject.transform.localPosition = Vector3.zero;
                    bubble.gameObject.transform.localScale = Vector3.one;
                    bubble.gameObject.transform.localRotation = Quaternion.identity;
                }

                didSucceed = successfullyCreatedBubble;
            }

            // Turns on the first two bubbles, which Reposition may have hidden, while leaving any
            // others as they are.
            for (int i = 0; i < 2; i++)
            {
                if (bubbleQueue.Count - 1 >= i)
                {
                    bubbleQueue[i].gameObject.SetActive(true);
                }
            }

            if (playNextBubbleSequence)
            {
                PlayNextBubbleSequence();
            }

            return didSucceed;
        }

        /// <summary>
        /// Returns false without starting anything while an animation runs, so a second request is
        /// dropped rather than queued.
        /// </summary>
        public bool PlayNextBubbleSequence()
        {
            if (!isAnimating)
            {
                StartCoroutine(NextBubbleSequence());
                return true;
            }
            return false;
        }

        IEnumerator NextBubbleSequence()
        {
            isAnimating = true;
            // The front bubble rides the second spawn point and the next one the new-bubble spawn
            // point during the clip, so the animator moves both.
            if (bubbleQueue.Count >= 1 && bubbleQueue[0] != null)
            {
                bubbleQueue[0].gameObject.transform.parent = secondBubbleSpawnPoint;
                bubbleQueue[0].gameObject.transform.localPosition = Vector3.zero;
                bubbleQueue[0].gameObject.transform.localScale = Vector3.one;
            }
            if (bubbleQueue.Count >= 2 && bubbleQueue[1] != null)
            {
                bubbleQueue[1].gameObject.transform.parent = newBubbleSpawnPoint;
                bubbleQueue[1].gameObject.transform.localPosition = Vector3.zero;
                bubbleQueue[1].gameObject.transform.localScale = Vector3.one;
            }
            bubbleQueueAnimator.SetTrigger(newBubbleParameter);
            // Forcing a zero-length update applies the trigger now, so the state read below
            // already belongs to the new clip rather than the finished one.
            bubbleQueueAnimator.Update(0.0f);
            AnimatorStateInfo state = bubbleQueueAnimator.GetCurrentAnimatorStateInfo(0);

            while (state.normalizedTime < 1)
            {
                state = bubbleQueueAnimator.GetCurrentAnimatorStateInfo(0);
                yield return null;
            }
            // The parent setter keeps world transforms, so the bubbles stay where the clip left
            // them when they return to the root.
            if (bubbleQueue.Count >= 1 && bubbleQueue[0] != null)
            {
                bubbleQueue[0].gameObject.transform.parent = bubbleQueueRootTransform;
            }
            if (bubbleQueue.Count >= 2 && bubbleQueue[1] != null)
            {
                bubbleQueue[1].gameObject.transform.parent = bubbleQueueRootTransform;
            }
            isAnimating = false;
            bubbleQueueAnimator.SetTrigger(idleParameter);
        }

        /// <summary>
        /// An empty pool gives false and a null bubble without drawing a color, so bubblesGenerated
        /// and the tracker don't change.
        /// </summary>
        public bool GenerateNewBubble(BubbleColorMask[] colorPool, out IBubble bubble)
        {
            if (colorPool.Length == 0)
            {
                bubble = null;
                return false;
            }
            BubbleColorMask color = GetNextColor(colorPool);
            IBubble newBubble = GetBubble(normalBubbleType);
            newBubble.bubbleColorMask = color;
            newBubble.gameObject.layer = 9;
            bubble = newBubble;
            return true;
        }

        /// <summary>
        /// Every call moves the starting sequence forward one step and updates the repeat and
        /// tracker state, even when the result is used only for a recolor.
        /// </summary>
        private BubbleColorMask GetNextColor(BubbleColorMask[] colorPool)
        {
            BubbleColorMask color;
            var colorPoolHashSet = new HashSet<BubbleColorMask>(colorPool);
            // For example, with startingBubbles {Red, Blue}, the first call returns Red if Red is
            // in the pool. A zero entry or a color missing from the pool falls through to the
            // normal draw.
            if (startingBubbles != null
                && startingBubbles.Length > bubblesGenerated
                && colorPoolHashSet.Contains(startingBubbles[bubblesGenerated])
                && startingBubbles[bubblesGenerated] != (BubbleColorMask)0)
            {
                color = startingBubbles[bubblesGenerated];
            }
            else
            {
                // With a single color there is nothing else to pick, so a repeat is allowed.
                if (colorPool.Length > 1)
                {
                    for (int i = 0; i < colorPool.Length; i++)
                    {
                        // No removal until two colors have been generated.
                        if (!(previousPreviousColorGenerated != null && previousColorGenerated != null)) break;

                        //if these colors are the same, remove it from the pool
                        BubbleColorMask c = colorPool[i];
                        if (c == previousColorGenerated.GetValueOrDefault() && previousColorGenerated != null
                            && c == previousPreviousColorGenerated.GetValueOrDefault() && previousPreviousColorGenerated != null)
                        {
                            colorPoolHashSet.Remove(c);
                            break;
                        }
                    }
                }

                //Create a pool of bubbles outside the refresh interval for trackedBubbles
                List<BubbleColorMask> bubbleColorMasks = new List<BubbleColorMask>();
                foreach (BubbleColorMask bubbleColorMask in colorPoolHashSet)
                {
                    if (!bubbleTracker.ContainsKey(bubbleColorMask))
                    {
                        continue;
                    }
                    // Colors passed over 7 or more draws in a row are picked ahead of the rest. A
                    // color picked through the plain weighted draw below keeps its count.
                    if (bubbleTracker[bubbleColorMask] >= 7)
                    {
                        bubbleColorMasks.Add(bubbleColorMask);
                    }
                }
                //Choose a random color from that pool and reset the refresh interval
                if (bubbleColorMasks.Count > 0)
                {
                    color = GetRandomColor(bubbleColorMasks.ToArray());
                    bubbleTracker[color] = 0;
                }
                else //Otherwise, get a random color from the bubblepool
                {
                    color = GetRandomColor(new List<BubbleColorMask>(colorPoolHashSet).ToArray());
                }
            }

            // Zero comes back when no pool color has a weight, or the pool is empty; the level's
            // full color set is then tried.
            if (color == (BubbleColorMask)0)
            {
                color = GetRandomColor(board.levelBubbleColors.Split());
            }

            //increase the refresh interval on bubbles that weren't chosen
            foreach (BubbleColorMask bubbleColorMask in colorPool)
            {
                if (bubbleColorMask == color)
                {
                    continue;
                }
                if (!bubbleTracker.ContainsKey(bubbleColorMask))
                {
                    bubbleTracker.Add(bubbleColorMask, 0);
                }
                bubbleTracker[bubbleColorMask]++;
            }

            // Moves the repeat history forward one step, so after Red then Red the next ordinary
            // draw leaves out Red.
            previousPreviousColorGenerated = previousColorGenerated;
            previousColorGenerated = color;
            bubblesGenerated++;

            return color;
        }

        /// <summary>
        /// Weighted pick among pool colors that have a weight. Example: Red 1 and Blue 3 give a
        /// total of 4. A roll of 2.5 is not below 1, becomes 1.5 and is below 3, so Blue is picked.
        /// No weighted colors gives a total of 0 and returns 0.
        /// </summary>
        private BubbleColorMask GetRandomColor(BubbleColorMask[] colorPool)
        {
            var colorPoolHashSet = new HashSet<BubbleColorMask>(colorPool);
            BubbleColorMask color = (BubbleColorMask)0;
            List<ColorWeight> colorWeightList = new List<ColorWeight>();
            foreach (KeyValuePair<BubbleColorMask, float> kvp in bubbleWeights)
            {
                BubbleColorMask key = kvp.Key;
                float weight = kvp.Value;
                if (colorPoolHashSet.Contains(key))
                {
                    colorWeightList.Add(new ColorWeight(key, weight));
                }
            }

            float totalWeights = 0;
            for (int i = 0; i < colorWeightList.Count; i++)
            {
                totalWeights += colorWeightList[i].weight;
            }

            float value = UnityEngine.Random.Range(0, totalWeights);
            for (int i = 0; i < colorWeightList.Count; i++)
            {
                if (value < colorWeightList[i].weight)
                {
                    color = colorWeightList[i].color;
                    break;
                }
                else
                {
                    value -= colorWeightList[i].weight;
                }
            }

            return color;
        }

        /// <summary>
        /// Public way to request a swap that ignores the result.
        /// </summary>
        public void SwapGeneric()
        {
            Swap();
        }

        /// <summary>
        /// Refuses when swapping is locked or disabled, when fewer than two bubbles are queued, or
        /// while an animation runs. The event fires when the animation starts, so listeners still
        /// see the old order.
        /// </summary>
        private bool Swap()
        {
            if (swappingLocked || !swappingEnabled)
            {
                return false;
            }

            if (bubbleQueue.Count <= 1)
            {
                return false;
            }

            if (!isAnimating)
            {
                if (swapSfx)
                    AudioManager.instance.PlaySoundEffect(swapSfx);

                StartCoroutine(SwapSequence());
                if (BubbleSwapEvent != null)
                {
                    BubbleSwapEvent();
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// The list entries trade places only after the clip ends, so activeBubble is still the old
        /// front bubble during the animation.
        /// </summary>
        IEnumerator SwapSequence()
        {
            isAnimating = true;
            bubbleQueue[0].gameObject.transform.parent = firstBubbleSpawnPoint;
            bubbleQueue[0].gameObject.transform.localPosition = Vector3.zero;
            bubbleQueue[0].gameObject.transform.localScale = Vector3.one;
            bubbleQueue[1].gameObject.transform.parent = secondBubbleSpawnPoint;
            bubbleQueue[1].gameObject.transform.localPosition = Vector3.zero;
            bubbleQueue[1].gameObject.transform.localScale = Vector3.one;
            bubbleQueueAnimator.SetTrigger(swapParameter);
            AnimatorStateInfo state;
            // Yielding before the first read gives the trigger a frame to start the swap clip, so
            // the loop doesn't end on the idle state.
            do
            {
                yield return null;
                state = bubbleQueueAnimator.GetCurrentAnimatorStateInfo(0);
            }
            while (state.normalizedTime < 1);
            bubbleQueue[0].gameObject.transform.parent = bubbleQueueRootTransform;
            bubbleQueue[1].gameObject.transform.parent = bubbleQueueRootTransform;
            IBubble temp = bubbleQueue[0];
            bubbleQueue[0] = bubbleQueue[1];
            bubbleQueue[1] = temp;
            isAnimating = false;
            bubbleQueueAnimator.SetTrigger(idleParameter);
        }

        /// <summary>
        /// Throws on an empty list. The removed bubble is not pooled, and lowering bubbleCount
        /// raises BubbleCountChangeEvent.
        /// </summary>
        public IBubble Dequeue()
        {
            IBubble ret = bubbleQueue[0];
            bubbleQueue.RemoveAt(0);
            bubbleCount--;
            return ret;
        }

        /// <summary>
        /// Returns every queued bubble to the pool and leaves bubbleCount unchanged.
        /// </summary>
        public void ClearQueue()
        {
            foreach (var b in bubbleQueue)
            {
                PoolManager.PoolObject(b.gameObject);
            }
            bubbleQueue.Clear();
        }

        /// <summary>
        /// Takes an instance of the type's prefab from the pool and sets its board and type. Color
        /// and layer are left to the caller.
        /// </summary>
        private IBubble GetBubble(int bubbleType)
        {
            GameObject go = PoolManager.GetInstance(bubbleDatabase.GetBubblePrefab(bubbleType));
            IBubble bubble = go.GetComponent<IBubble>();
            bubble.board = board;
            bubble.bubbleType = bubbleType;
            return bubble;
        }
    }
}
