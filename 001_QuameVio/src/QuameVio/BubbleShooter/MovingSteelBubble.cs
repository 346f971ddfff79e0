/*
 * A steel bubble that sits on layer 1 above a colored bubble and walks sideways along its row, one
 * cell per turn. At turn start each instance locks the layer-0 bubble under it, and it pops itself
 * when that bubble pops. At turn end, the first instance called in a frame runs one static pass
 * for all of them. That pass caches every moving steel by grid index, decides a move code for
 * each, lifts them all off the board, and then places them again. The static board and dictionary
 * are valid only inside that pass, and both helper checks read them.
 */
using System.Linq;
using System.Linq.Expressions;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace QuameVio.BubbleShooter
{
    // Moving Steel bubble specific behavior
    public class MovingSteelBubble : BaseBubble, IHandleTurnStart, IHandleTurnEnd
    {
        /// <summary>
        /// The layer-0 bubble this steel rests on. It is changed only through the affectedBubble
        /// property, so its lock and its PopEvent subscription are always added and removed
        /// together.
        /// </summary>
        private IBubble m_affectedBubble;

        private const int LAYER = 1;

        [SerializeField]
        private GameObject artPrefab;

        [SerializeField]
        private Transform arrow;

        /// <summary>
        /// Frame number of the last shared update. Because of it, only the first of the many
        /// OnTurnEnd calls in a frame runs UpdateAllMovingSteelBubble.
        /// </summary>
        private static int lastUpdated = -1;

        /// <summary>
        /// Set at the start of UpdateAllMovingSteelBubble and nulled at its end. HasEmptySpot and
        /// HasMovingSteelAtThisGridWithDirection rely on it being filled.
        /// </summary>
        private static IBoard cachedBoard;

        /// <summary>
        /// Keyed by one-dimensional grid index, decoded further down as col = index % colCount and
        /// row = index / colCount, so a cell check is a single ContainsKey.
        /// </summary>
        private static Dictionary<int, MovingSteelBubble> cachedMovingSteelBubbles;

        public enum Direction
        {
            left,
            right
        }
        private Direction m_direction = Direction.right;

        public Animator movingSteelAnimator;

        public override int layer
        {
            get
            {
                return LAYER;
            }
        }

        public override void OnSpawn()
        {
            base.OnSpawn();
            SetArt(artPrefab, artPlacement);
            // Clearing through the property releases any lock and PopEvent handler still held by
            // this pooled object.
            affectedBubble = null;

            // The animator is reset to face left, with pending TurnAround and Move triggers
            // cleared, so a reused instance starts idle.
            movingSteelAnimator = GetComponentInChildren<Animator>();
            movingSteelAnimator.SetBool("IsFacingRight", false);
            movingSteelAnimator.ResetTrigger("TurnAround");
            movingSteelAnimator.ResetTrigger("Move");
            movingSteelAnimator.SetTrigger("Reset");
        }

        public override void OnDespawn()
        {
            affectedBubble = null;
            disableAnimatorOnHide = false;
            base.OnDespawn();
        }

        protected override Dictionary<string, string> KeyAndPropertyNameMapping()
        {
            Dictionary<string, string> KeyAndPropertyNameMapping = base.KeyAndPropertyNameMapping();
            // Adds a "direction" key, mapped to the direction property's name, on top of the base
            // mapping.
            KeyAndPropertyNameMapping.Add("direction", PropertyHelper<MovingSteelBubble>.GetProperty(x => x.direction).Name);
            return KeyAndPropertyNameMapping;
        }

        private IBubble affectedBubble
        {
            get
            {
                return m_affectedBubble;
            }
            // Swapping the target first unsubscribes and unlocks the old bubble, then locks and
            // subscribes to the new one; setting null only releases. Each AddLock is therefore
            // matched by one RemoveLock.
            set
            {
                if (m_affectedBubble != null)
                {
                    m_affectedBubble.PopEvent -= OnAffectedBubblePopped;
                    m_affectedBubble.RemoveLock();
                }
                m_affectedBubble = value;
                if (m_affectedBubble != null)
                {
                    m_affectedBubble.AddLock();
                    m_affectedBubble.PopEvent += OnAffectedBubblePopped;
                }
            }
        }

        public override void Drop()
        {
            base.Drop();
        }

        private void OnAffectedBubblePopped(IBubble bubble)
        {
            // The steel pops together with the bubble under it. It then drops the reference, which
            // also unsubscribes this handler.
            Pop();

            this.affectedBubble = null;
        }

        public Direction direction
        {
            get
            {
                return m_direction;
            }
            set
            {
                m_direction = value;
            }
        }

        public void OnTurnStart()
        {
            // The layer-0 bubble under the steel's cell is read again each turn, because the
            // end-of-turn pass may have moved the steel.
            affectedBubble = board.GetCell(col, row, 0);
        }

        public void OnTurnEnd()
        {
            // Time.frameCount is the same for every instance's call within one frame, so the first
            // caller does the work for all of them.
            if (Time.frameCount != MovingSteelBubble.lastUpdated)
            {
                UpdateAllMovingSteelBubble(board);
                MovingSteelBubble.lastUpdated = Time.frameCount;
            }
        }

        public override void HandleOnScreenEnter()
        {

        }

        public override void HandleOnScreenExit()
        {

        }

        private static void UpdateAllMovingSteelBubble(IBoard board)
        {
            MovingSteelBubble.cachedBoard = board;
            // Go through all moving steel bubble and cache them until the end

            List<IBubble> layerBubbles = board.GetCells(MovingSteelBubble.LAYER);
            // A fresh dictionary is built each pass, so steels that popped since the last turn are
            // not carried over.
            MovingSteelBubble.cachedMovingSteelBubbles = new Dictionary<int, MovingSteelBubble>();

            foreach (IBubble layerBubble in layerBubbles)
            {
                // Layer 1 may hold other bubble kinds; only moving steels are cached.
                if (layerBubble as MovingSteelBubble != null)
                {
                    MovingSteelBubble.cachedMovingSteelBubbles.Add(BaseGrid<IBubble>.GetOneDimensionalIndex(layerBubble.col, layerBubble.row, board.colCount), layerBubble as MovingSteelBubble);
                }
            }

            // Move codes per steel: 1 = step right, 2 = step left, 3 = blocked by a steel two
            // cells away heading toward it (bounce), 0 = turn in place.
            Dictionary<MovingSteelBubble, int> allSteelMovingBubbles = new Dictionary<MovingSteelBubble, int>();

            // It is impossible to move 2 steel bubble toward each other
            // Only move 1, 0 or 2 when they are facing each other
            foreach (KeyValuePair<int, MovingSteelBubble> steelMovingPair in MovingSteelBubble.cachedMovingSteelBubbles)
            {
                MovingSteelBubble movingSteel = steelMovingPair.Value;

                // It is facing right
                if (movingSteel.direction == Direction.right)
                {
                    // The check two columns away catches a steel that would step into the same
                    // middle cell. For example, steels at columns 2 and 4 facing each other both
                    // get code 3, and column 3 stays free.
                    if (HasEmptySpot(movingSteel.col + 1, movingSteel.row))
                    {
                        // See if it can be moved without colliding into a steel
                        if (MovingSteelBubble.HasMovingSteelAtThisGridWithDirection(movingSteel.col + 2, movingSteel.row, Direction.left))
                        {
                            // Found a collision, do not move
                            allSteelMovingBubbles.Add(movingSteel, 3);
                        }
                        else
                        {
                            allSteelMovingBubbles.Add(movingSteel, 1);
                        }
                    }
                    else if (HasEmptySpot(movingSteel.col - 1, movingSteel.row))
                    {
                        // It is facing in the wrong direction, turn around
                        movingSteel.direction = Direction.left;

                        // See if it can be moved without colliding into a steel
                        if (HasMovingSteelAtThisGridWithDirection(movingSteel.col - 2, movingSteel.row, Direction.right))
                        {
                            // Found a collision, do not move
                            allSteelMovingBubbles.Add(movingSteel, 0);
                        }
                        else
                        {
                            allSteelMovingBubbles.Add(movingSteel, 2);
                        }
                    }
                    else
                    {
                        // Found a blocked
                        allSteelMovingBubbles.Add(movingSteel, 0);
                    }
                }
                // It is facing left
                else
                {
                    if (HasEmptySpot(movingSteel.col - 1, movingSteel.row))
                    {
                        // Found an empty spot
                        // See if it can be moved without colliding into a steel
                        if (HasMovingSteelAtThisGridWithDirection(movingSteel.col - 2, movingSteel.row, Direction.right))
                        {
                            // Found a collision, do not move
                            allSteelMovingBubbles.Add(movingSteel, 3);
                        }
                        else
                        {
                            allSteelMovingBubbles.Add(movingSteel, 2);
                        }
                    }
                    else if (HasEmptySpot(movingSteel.col + 1, movingSteel.row))
                    {
                        // It is facing in the wrong direction, turn around
                        movingSteel.direction = Direction.right;

                        // See if it can be moved without colliding into a steel
                        if (HasMovingSteelAtThisGridWithDirection(movingSteel.col + 2, movingSteel.row, Direction.left))
                        {
                            // Found a collision, do not move
                            allSteelMovingBubbles.Add(movingSteel, 0);
                        }
                        else
                        {
                            allSteelMovingBubbles.Add(movingSteel, 1);
                        }
                    }
                    else
                    {
                        // Found a blocked
                        allSteelMovingBubbles.Add(movingSteel, 0);
                    }
                }
            }

            // To handle see saw -><- 
            // Remove all movingsteelbubble from the layer first
            foreach (KeyValuePair<int, MovingSteelBubble> steelMovingPair in MovingSteelBubble.cachedMovingSteelBubbles)
            {
                MovingSteelBubble movingSteel = steelMovingPair.Value;

                // Every steel is removed before any is set again. Otherwise a later RemoveCell at
                // an old position could erase a steel that had just moved into that cell.
                board.RemoveCell(movingSteel.col, movingSteel.row, movingSteel.layer);
            }

            // Do actual moving
            foreach (KeyValuePair<int, MovingSteelBubble> steelMovingPair in MovingSteelBubble.cachedMovingSteelBubbles)
            {
                MovingSteelBubble movingSteel = steelMovingPair.Value;

                // The key is the steel's cell before this pass. For example, with colCount 10,
                // index 23 decodes to column 3, row 2.
                int index = steelMovingPair.Key;
                int col = index % board.colCount;
                int row = index / board.colCount;

                bool moveRight = allSteelMovingBubbles[movingSteel] == 1;
                bool moveLeft = allSteelMovingBubbles[movingSteel] == 2;
                bool doNotMove = allSteelMovingBubbles[movingSteel] == 3;

                // Turn around only (do not move) if value 0
                if (moveRight)
                {
                    movingSteel.direction = Direction.right;
                    board.SetCell(movingSteel.col + 1, movingSteel.row, movingSteel, movingSteel.layer);
                    // The art is placed back on the starting cell before MoveRight, so the Move
                    // coroutine slides it one cell from there.
                    movingSteel.gameObject.transform.localPosition = board.GetLocalPosition(
                        VectorHex.FromColumnRowCoordinates(col, row));
                    movingSteel.MoveRight();
                }
                else if (moveLeft)
                {
                    movingSteel.direction = Direction.left;
                    board.SetCell(movingSteel.col - 1, movingSteel.row, movingSteel, movingSteel.layer);
                    movingSteel.gameObject.transform.localPosition = board.GetLocalPosition(
                        VectorHex.FromColumnRowCoordinates(col, row));
                    movingSteel.MoveLeft();
                }
                else
                {
                    // Codes 0 and 3 both reverse the stored direction here and put the steel back
                    // into its own cell.
                    movingSteel.direction = movingSteel.direction == Direction.right
                        ? Direction.left : Direction.right;
                    board.SetCell(movingSteel.col, movingSteel.row, movingSteel, movingSteel.layer);
                    if (doNotMove)
                    {
                        // Play bounce animation
                        movingSteel.Bounce();
                    }
                    else
                    {
                        movingSteel.Turn();
                    }
                }
            }

            // Cleared so the helper checks cannot read a stale board outside this pass.
            MovingSteelBubble.cachedBoard = null;
            MovingSteelBubble.cachedMovingSteelBubbles = null;
        }

        /// <summary>
        /// True only when the cell holds exactly one bubble, that bubble (from GetCell without a
        /// layer) is a Colored bubble that is not dropped, popped or scheduled to pop, and no
        /// cached steel sits at that index. An empty cell also fails, because its floor bubble is
        /// null.
        /// </summary>
        private static bool HasEmptySpot(int col, int row)
        {
            List<IBubble> bubbles = cachedBoard.GetCells(VectorHex.FromColumnRowCoordinates(col, row));

            // Make sure it is at layer 0
            if (bubbles == null || bubbles.Count > 1)
            {
                return false;
            }

            IBubble floorBubble = MovingSteelBubble.cachedBoard.GetCell(col, row);
            IBubble layerBubble = null;
            int index = BaseGrid<IBubble>.GetOneDimensionalIndex(col, row, cachedBoard.colCount);
            if (cachedMovingSteelBubbles.ContainsKey(index))
            {
                layerBubble = cachedMovingSteelBubbles[index];
            }

            return floorBubble != null && floorBubble.bubbleType == BubbleType.Colored
                && !floorBubble.isDropped && !floorBubble.isPopped && !floorBubble.isScheduledToPop
                && layerBubble == null;
        }

        /// <summary>
        /// Reads the cache only. A cell with no steel, or with a steel facing the other way, gives
        /// false.
        /// </summary>
        private static bool HasMovingSteelAtThisGridWithDirection(int col, int row, Direction direction)
        {
            MovingSteelBubble movingSteel = null;
            int index = BaseGrid<IBubble>.GetOneDimensionalIndex(col, row, cachedBoard.colCount);
            if (cachedMovingSteelBubbles.ContainsKey(index))
            {
                movingSteel = cachedMovingSteelBubbles[index];
            }

            return movingSteel != null && movingSteel.direction == direction;
        }

        public void MoveRight()
        {
            movingSteelAnimator.SetBool("IsFacingRight", true);
            movingSteelAnimator.SetTrigger("Move");

            StartCoroutine(Move(true));
        }

        public void MoveLeft()
        {
            movingSteelAnimator.SetBool("IsFacingRight", false);
            movingSteelAnimator.SetTrigger("Move");

            StartCoroutine(Move(false));
        }

        /// <summary>
        /// Moves the object sideways each frame at a speed that covers one cell diameter over the
        /// length of the animator state reached after the Move trigger. It stops once the animator
        /// leaves that state.
        /// </summary>
        private IEnumerator Move (bool moveRight)
        {
            float? speed = null;
            int? stateHash = null;

            AnimatorStateInfo currentState;
            do
            {
                // wait for start
                yield return null;

                currentState = movingSteelAnimator.GetCurrentAnimatorStateInfo(0);
                if (stateHash == null)
                {
                    // The first state seen is remembered; the loop keeps running while the
                    // animator stays in it.
                    stateHash = currentState.fullPathHash;
                }

                if (speed == null)
                {
                    // Speed is computed once. For example, cellRadius 0.5 and a 0.5 s clip give 2
                    // units per second, covering 1 unit; the value is negative when moving left.
                    speed = (((board.cellRadius * 2f) / currentState.length) * (moveRight ? 1f : -1f));
                }

                gameObject.transform.position += (Vector3.right) * speed.Value * Time.deltaTime;

            }
            while (currentState.fullPathHash == stateHash.Value); // may start on next frame
            // Snaps to the exact board position of Position at the end, so the per-frame steps
            // leave no drift.
            gameObject.transform.localPosition = board.GetLocalPosition(Position);
        }

        public void Turn()
        {
            // Turn and Bounce both set the facing from the already updated direction before firing
            // their trigger.
            movingSteelAnimator.SetBool("IsFacingRight", direction == Direction.right ? true : false);
            movingSteelAnimator.SetTrigger("TurnAround");
        }

        public void Bounce()
        {
            movingSteelAnimator.SetBool("IsFacingRight", direction == Direction.right ? true : false);
            movingSteelAnimator.SetTrigger("Bounce");
        }
    }
}
